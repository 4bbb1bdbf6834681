// Part of the Revit API stand-in: FilteredElementCollector and the element filters (class, multiclass, category,
// element type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class ElementFilter : IDisposable
    {
        protected ElementFilter(bool inverted)
        {
            Inverted = inverted;
        }

        public bool Inverted { get; }

        /// <summary>The test itself, before inversion.</summary>
        internal abstract bool Test(Element element);

        /// <summary>
        /// A null element gives false in this stub, unlike Revit, which throws
        /// ArgumentNullException for a null argument.
        /// </summary>
        public bool PassesFilter(Element element) => element != null && Test(element) != Inverted;

        /// <summary>
        /// Does nothing in this stub; in Revit, Dispose releases the filter's native object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract partial class ElementQuickFilter : ElementFilter
    {
        protected ElementQuickFilter(bool inverted) : base(inverted)
        {
        }
    }

    public partial class ElementClassFilter : ElementQuickFilter
    {
        public ElementClassFilter(Type type) : this(type, false)
        {
        }

        public ElementClassFilter(Type type, bool inverted) : base(inverted)
        {
            if (type == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("type");
            }
            if (!typeof(Element).IsAssignableFrom(type))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(
                    "The type " + type.FullName + " is not a subclass of Element.", "type");
            }
            ElementClass = type;
        }

        public Type ElementClass { get; }

        internal override bool Test(Element element) => ElementClass.IsInstanceOfType(element);
    }

    public partial class ElementMulticlassFilter : ElementQuickFilter
    {
        private readonly List<Type> types;

        public ElementMulticlassFilter(IList<Type> typeList) : this(typeList, false)
        {
        }

        public ElementMulticlassFilter(IList<Type> typeList, bool inverted) : base(inverted)
        {
            if (typeList == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("typeList");
            }
            // The list is copied without checking its types, so a type that does not derive from
            // Element is accepted and simply never matches; Revit throws ArgumentException for
            // such a type.
            types = typeList.ToList();
        }

        internal override bool Test(Element element) => types.Any(t => t.IsInstanceOfType(element));
    }

    public partial class ElementCategoryFilter : ElementQuickFilter
    {
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false)
        {
        }

        public ElementCategoryFilter(ElementId categoryId, bool inverted) : base(inverted)
        {
            CategoryId = categoryId ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("categoryId");
        }

        public ElementId CategoryId { get; }

        internal override bool Test(Element element) => element.categoryId == CategoryId;
    }

    public partial class ElementIsElementTypeFilter : ElementQuickFilter
    {
        public ElementIsElementTypeFilter() : base(false)
        {
        }

        public ElementIsElementTypeFilter(bool inverted) : base(inverted)
        {
        }

        internal override bool Test(Element element) => element is ElementType;
    }

    public partial class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document document;
        private readonly List<ElementFilter> filters = new List<ElementFilter>();
        private readonly ElementId viewId;

        public FilteredElementCollector(Document document)
        {
            this.document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
        }

        /// <summary>Elements visible in a view: the view's own elements and the model elements it shows.</summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            if (viewId == null || !(document.GetElement(viewId) is View))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view of the document.", "viewId");
            }
            this.viewId = viewId;
        }

        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));

        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));

        public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter());

        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            if (filter == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("filter");
            }
            filters.Add(filter);
            return this;
        }

        private IEnumerable<Element> Collect()
        {
            var view = viewId == null ? null : document.GetElement(viewId) as View;
            foreach (var e in document.AllElements())
            {
                if (view != null && !IsInView(e, view))
                {
                    continue;
                }
                var ok = true;
                foreach (var f in filters)
                {
                    if (!f.PassesFilter(e))
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    yield return e;
                }
            }
        }

        /// <summary>A view shows its own elements and the view-independent, non-type elements of other kinds.</summary>
        private static bool IsInView(Element e, View view)
        {
            if (e.OwnerViewId == view.Id)
            {
                return true;
            }
            if (e.OwnerViewId != ElementId.InvalidElementId || e is ElementType || e is View || e == view)
            {
                return false;
            }
            if (e.categoryId == ElementId.InvalidElementId)
            {
                return false;
            }
            return view.ShowsElement(e);
        }

        /// <summary>
        /// With no filter added, this stub returns every element of the document (or of the view);
        /// Revit throws InvalidOperationException when a collector is read before any filter has
        /// been applied.
        /// </summary>
        public IList<Element> ToElements() => Collect().ToList();

        public ICollection<ElementId> ToElementIds() => Collect().Select(e => e.Id).ToList();

        public IEnumerator<Element> GetEnumerator() => ToElements().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public partial class View
    {
        /// <summary>Whether a model element shows in this view (category not hidden); H4 may refine in its View part
        /// through ShowsElementHook.</summary>
        internal bool ShowsElement(Element e)
        {
            if (ShowsElementHook != null)
            {
                return ShowsElementHook(this, e);
            }
            return true;
        }

        /// <summary>Set by H4 (View) to answer category visibility and level ranges.</summary>
        internal static Func<View, Element, bool> ShowsElementHook;
    }
}
