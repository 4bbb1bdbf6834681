// Part of the Revit API stand-in: parameter bindings (BindingMap, Binding, InstanceBinding, TypeBinding), the
// project/shared parameter elements they create, and the CategorySet / ElementSet collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class Binding : IDisposable
    {
        /// <summary>
        /// Dispose does nothing in this stub, so a binding can still be used after it is disposed.
        /// Revit's Dispose releases the resources the object holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract partial class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories)
        {
            Categories = categories ?? new CategorySet();
        }

        public CategorySet Categories { get; set; }
    }

    public partial class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories)
        {
        }
    }

    public partial class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories) : base(categories)
        {
        }
    }

    /// <summary>The project's parameter bindings: definition -> binding; bound parameters appear on elements.</summary>
    public partial class BindingMap : IEnumerable, IDisposable
    {
        private readonly Document document;
        private readonly List<Entry> entries = new List<Entry>();

        private sealed class Entry
        {
            internal InternalDefinition Definition;
            internal Binding Binding;
        }

        internal BindingMap(Document document)
        {
            this.document = document;
        }

        internal IEnumerable<KeyValuePair<Definition, Binding>> Entries() =>
            entries.Select(e => new KeyValuePair<Definition, Binding>(e.Definition, e.Binding)).ToList();

        private Entry Find(Definition key)
        {
            if (key == null)
            {
                return null;
            }
            Guid? guid = (key as ExternalDefinition)?.GUID ?? (key as InternalDefinition)?.guid;
            if (guid.HasValue)
            {
                return entries.FirstOrDefault(e => e.Definition.guid == guid);
            }
            return entries.FirstOrDefault(e => !e.Definition.guid.HasValue && e.Definition.Name == key.Name);
        }

        public bool Contains(Definition key) => Find(key) != null;

        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Binding this[Definition key] => get_Item(key);

        public Binding get_Item(Definition key) => Find(key)?.Binding;

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup) =>
            Insert(key, item, ParameterGroupInfo.ToGroupTypeId(parameterGroup));

        public bool Insert(Definition key, Binding item, ForgeTypeId groupTypeId)
        {
            if (key == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("key");
            }
            if (!(item is ElementBinding eb))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The binding is not an instance or type binding.", "item");
            }
            if (Find(key) != null)
            {
                return false;
            }
            foreach (Category c in eb.Categories)
            {
                if (c != null && !c.AllowsBoundParameters)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException(
                        "The category " + c.Name + " does not allow bound parameters.", "item");
                }
            }
            document.EnsureModifiable();
            var def = MakeInternal(key, groupTypeId);
            entries.Add(new Entry { Definition = def, Binding = item });
            document.AddParameterElement(def);
            TouchBoundElements(eb);
            return true;
        }

        public bool Remove(Definition key)
        {
            var e = Find(key);
            if (e == null)
            {
                return false;
            }
            document.EnsureModifiable();
            entries.Remove(e);
            var guid = e.Definition.guid;
            foreach (var el in document.AllElements())
            {
                var removed = el.parameters.RemoveAll(p => p.builtIn == BuiltInParameter.INVALID
                    && (guid.HasValue ? p.guid == guid : p.guid == null && p.name == e.Definition.Name));
                if (removed > 0)
                {
                    el.Touch(ChangeKind.Parameter);
                }
            }
            return true;
        }

        public IEnumerator GetEnumerator() => entries.Select(e => e.Binding).ToList().GetEnumerator();

        public void Dispose()
        {
        }

        private static InternalDefinition MakeInternal(Definition key, ForgeTypeId group)
        {
            Guid? guid = (key as ExternalDefinition)?.GUID ?? (key as InternalDefinition)?.guid;
            return new InternalDefinition(key.Name, BuiltInParameter.INVALID, key.GetDataType(), group ?? GroupTypeId.Data)
            {
                guid = guid
            };
        }

        private void TouchBoundElements(ElementBinding eb)
        {
            if (eb == null)
            {
                return;
            }
            foreach (var el in document.AllElements())
            {
                if (el.categoryId != ElementId.InvalidElementId && eb.Categories.ContainsId(el.categoryId)
                    && (eb is TypeBinding) == (el is ElementType))
                {
                    el.EnsureBoundParameters();
                }
            }
        }

        internal JArray Save()
        {
            var arr = new JArray();
            foreach (var e in entries)
            {
                var eb = e.Binding as ElementBinding;
                arr.Add(new JObject
                {
                    ["name"] = e.Definition.Name,
                    ["guid"] = e.Definition.guid.HasValue ? new JValue(e.Definition.guid.Value.ToString()) : JValue.CreateNull(),
                    ["spec"] = e.Definition.GetDataType().TypeId,
                    ["group"] = e.Definition.GetGroupTypeId().TypeId,
                    ["kind"] = e.Binding is TypeBinding ? "type" : "instance",
                    ["categories"] = new JArray((eb?.Categories.Ids() ?? new List<long>()).Cast<object>().ToArray()),
                    ["visible"] = true
                });
            }
            return arr;
        }

        internal void Load(JArray arr)
        {
            entries.Clear();
            if (arr == null)
            {
                return;
            }
            foreach (var o in arr.OfType<JObject>())
            {
                var def = new InternalDefinition((string)o["name"] ?? "", BuiltInParameter.INVALID,
                    new ForgeTypeId((string)o["spec"] ?? SpecTypeId.String.Text.TypeId),
                    new ForgeTypeId((string)o["group"] ?? GroupTypeId.Data.TypeId));
                var g = (string)o["guid"];
                if (!string.IsNullOrEmpty(g) && Guid.TryParse(g, out var guid))
                {
                    def.guid = guid;
                }
                var set = new CategorySet();
                if (o["categories"] is JArray cats)
                {
                    foreach (var c in cats)
                    {
                        var cat = document.GetCategory(new ElementId((long)c));
                        if (cat != null)
                        {
                            set.Insert(cat);
                        }
                    }
                }
                Binding b = (string)o["kind"] == "type" ? (Binding)new TypeBinding(set) : new InstanceBinding(set);
                entries.Add(new Entry { Definition = def, Binding = b });
            }
        }
    }

    /// <summary>The element behind a project parameter (ParameterElement) or shared parameter (SharedParameterElement).</summary>
    public partial class ParameterElement : Element
    {
        internal Guid? guid;

        internal ParameterElement(Document document) : base(document)
        {
        }

        internal override void OnStateLoaded()
        {
            var g = (string)Data["guid"];
            guid = !string.IsNullOrEmpty(g) && Guid.TryParse(g, out var x) ? x : (Guid?)null;
        }
    }

    public partial class SharedParameterElement : ParameterElement
    {
        internal SharedParameterElement(Document document) : base(document)
        {
        }
    }

    public partial class Document
    {
        /// <summary>Creates the ParameterElement / SharedParameterElement a new binding needs.</summary>
        internal void AddParameterElement(InternalDefinition def)
        {
            if (AllElements().OfType<ParameterElement>().Any(p => def.guid.HasValue ? p.guid == def.guid : p.Name == def.Name))
            {
                return;
            }
            ParameterElement pe = def.guid.HasValue ? new SharedParameterElement(this) : new ParameterElement(this);
            pe.name = def.Name;
            pe.guid = def.guid;
            pe.Data["guid"] = def.guid?.ToString();
            pe.Data["spec"] = def.GetDataType().TypeId;
            pe.Data["group"] = def.GetGroupTypeId().TypeId;
            AddElement(pe);
        }
    }

    public partial class CategorySet : IEnumerable, IDisposable
    {
        private readonly List<Category> items = new List<Category>();

        public CategorySet()
        {
        }

        public bool Insert(Category item)
        {
            if (item == null || Contains(item))
            {
                return false;
            }
            items.Add(item);
            return true;
        }

        public bool Contains(Category item) => item != null && items.Any(c => c.Id == item.Id);

        internal bool ContainsId(ElementId id) => items.Any(c => c.Id == id);

        internal List<long> Ids() => items.Select(c => c.Id.Value).ToList();

        public IEnumerator GetEnumerator() => items.ToList().GetEnumerator();

        public void Dispose()
        {
        }
    }

    public partial class ElementSet : IEnumerable, IDisposable
    {
        private readonly List<Element> items = new List<Element>();

        public ElementSet()
        {
        }

        public IEnumerator GetEnumerator() => items.ToList().GetEnumerator();

        public void Dispose()
        {
        }
    }
}
