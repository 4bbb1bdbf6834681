// Part of the Revit API stand-in: Autodesk.Revit.DB.Parameter (stored, computed, built-in, shared and project
// parameters), ParameterSet and ParameterMap.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Parameter : IDisposable
    {
        internal Element owner;
        internal BuiltInParameter builtIn = BuiltInParameter.INVALID;
        internal string name;
        internal Guid? guid;
        internal StorageType storage;
        internal object value;
        internal bool hasValue = true;
        internal bool readOnly;
        internal bool computed;
        internal ForgeTypeId spec;
        internal ForgeTypeId group;

        internal Parameter(Element owner, BuiltInParameter bip, StorageType storage)
        {
            this.owner = owner;
            builtIn = bip;
            this.storage = storage;
            value = Normalize(storage, null);
        }

        /// <summary>A parameter whose value comes from the element's data; Set goes to SetComputedParameter.</summary>
        internal static Parameter CreateComputed(Element owner, BuiltInParameter bip, StorageType storage, object value,
            bool readOnly, ForgeTypeId spec = null)
        {
            return new Parameter(owner, bip, storage)
            {
                value = Normalize(storage, value),
                readOnly = readOnly,
                computed = true,
                spec = spec ?? BuiltInParameterInfo.SpecOf(bip, storage)
            };
        }

        public Definition Definition
        {
            get
            {
                if (builtIn != BuiltInParameter.INVALID)
                {
                    return new InternalDefinition(BuiltInParameterInfo.NameOf(builtIn), builtIn,
                        spec ?? BuiltInParameterInfo.SpecOf(builtIn, storage), group ?? BuiltInParameterInfo.GroupOf(builtIn));
                }
                return new InternalDefinition(name ?? "", BuiltInParameter.INVALID, spec ?? SpecTypeId.String.Text,
                    group ?? GroupTypeId.Data) { guid = guid };
            }
        }

        public ElementId Id
        {
            get
            {
                if (builtIn != BuiltInParameter.INVALID)
                {
                    return new ElementId(builtIn);
                }
                var doc = owner?.Document;
                return doc == null ? ElementId.InvalidElementId : doc.GetParameterElementId(name, guid);
            }
        }

        public StorageType StorageType => storage;

        public bool IsReadOnly => readOnly;

        public bool HasValue => hasValue;

        public double AsDouble()
        {
            switch (storage)
            {
                case StorageType.Double:
                    return (double)value;
                case StorageType.Integer:
                    return (int)value;
                default:
                    return 0.0;
            }
        }

        public int AsInteger()
        {
            switch (storage)
            {
                case StorageType.Integer:
                    return (int)value;
                default:
                    return 0;
            }
        }

        public string AsString()
        {
            switch (storage)
            {
                case StorageType.String:
                    return hasValue ? (string)value : null;
                default:
                    return null;
            }
        }

        public ElementId AsElementId()
        {
            switch (storage)
            {
                case StorageType.ElementId:
                    return (ElementId)value;
                default:
                    return ElementId.InvalidElementId;
            }
        }

        public bool Set(double value) => SetValue(StorageType.Double, value);

        public bool Set(int value) => SetValue(StorageType.Integer, value);

        public bool Set(string value) => SetValue(StorageType.String, value);

        public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

        private bool SetValue(StorageType given, object newValue)
        {
            if (readOnly)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
            }
            if (given != storage)
            {
                // As Revit: a value of another storage type is not taken (Set returns false).
                return false;
            }
            object v = newValue;
            if (given == StorageType.String && newValue == null)
            {
                v = "";
            }
            owner?.Document?.EnsureModifiable();
            if (computed)
            {
                if (owner == null || !owner.SetComputedParameter(builtIn, Normalize(storage, v)))
                {
                    return false;
                }
                value = Normalize(storage, v);
                hasValue = true;
                owner.Document?.NoteModified(owner, ChangeKind.Parameter | ChangeKind.Geometry);
                return true;
            }
            value = Normalize(storage, v);
            hasValue = true;
            owner?.Document?.NoteModified(owner, ChangeKind.Parameter);
            return true;
        }

        /// <summary>Converts a raw value (JSON-ish) to the CLR type of a storage type.</summary>
        internal static object Normalize(StorageType storage, object v)
        {
            switch (storage)
            {
                case StorageType.Double:
                    return v == null ? 0.0 : Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case StorageType.Integer:
                    if (v is bool b)
                    {
                        return b ? 1 : 0;
                    }
                    return v == null ? 0 : Convert.ToInt32(v, CultureInfo.InvariantCulture);
                case StorageType.String:
                    return v == null ? "" : Convert.ToString(v, CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    if (v is ElementId id)
                    {
                        return id;
                    }
                    return v == null ? ElementId.InvalidElementId : new ElementId(Convert.ToInt64(v, CultureInfo.InvariantCulture));
                default:
                    return null;
            }
        }

        /// <summary>The storage type a parameter of a spec gets.</summary>
        internal static StorageType StorageOf(ForgeTypeId spec)
        {
            if (spec == null)
            {
                return StorageType.String;
            }
            if (spec == SpecTypeId.String.Text || spec == SpecTypeId.String.Url || spec == SpecTypeId.String.MultilineText)
            {
                return StorageType.String;
            }
            if (spec == SpecTypeId.Int.Integer || spec == SpecTypeId.Boolean.YesNo || spec == SpecTypeId.Int.NumberOfPoles)
            {
                return StorageType.Integer;
            }
            if (spec.TypeId.StartsWith("autodesk.spec.aec.reference", StringComparison.Ordinal)
                || spec.TypeId.StartsWith("autodesk.spec:spec.reference", StringComparison.Ordinal)
                || spec == SpecTypeId.Reference.Material || spec == SpecTypeId.Reference.Image
                || spec == SpecTypeId.Reference.LoadClassification)
            {
                return StorageType.ElementId;
            }
            if (Category.IsBuiltInCategory(spec))
            {
                return StorageType.ElementId;
            }
            return StorageType.Double;
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas in Revit disposing the Parameter releases the
        /// native object it wraps. A Parameter here stays usable after Dispose.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString() => GetType().FullName;
    }

    public partial class ParameterSet : IEnumerable<Parameter>, IDisposable
    {
        private readonly List<Parameter> items = new List<Parameter>();

        public bool Insert(Parameter item)
        {
            if (item == null || items.Contains(item))
            {
                return false;
            }
            items.Add(item);
            return true;
        }

        public IEnumerator<Parameter> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public partial class ParameterMap : IEnumerable, IDisposable
    {
        private readonly Dictionary<string, Parameter> items = new Dictionary<string, Parameter>();
        private readonly List<string> order = new List<string>();

        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Parameter this[string key] => get_Item(key);

        public Parameter get_Item(string key)
        {
            if (key != null && items.TryGetValue(key, out var p))
            {
                return p;
            }
            throw new Autodesk.Revit.Exceptions.ArgumentException("The key \"" + key + "\" is not in the map.");
        }

        public bool Contains(string key) => key != null && items.ContainsKey(key);

        public bool Insert(string key, Parameter item)
        {
            if (key == null || items.ContainsKey(key))
            {
                return false;
            }
            items[key] = item;
            order.Add(key);
            return true;
        }

        public IEnumerator GetEnumerator() => order.Select(k => items[k]).ToList().GetEnumerator();

        public void Dispose()
        {
        }
    }
}
