// Part of the Revit API stand-in: Autodesk.Revit.DB.Reference and ReferenceArray (a reference to an element or to one
// named piece of its geometry, e.g. a face of a wall solid).
using System;

namespace Autodesk.Revit.DB
{
    public partial class Reference : IDisposable
    {
        public Reference(Element element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            ElementId = element.Id;
            ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_NONE;
        }

        internal Reference(ElementId id, string geometryKey, XYZ globalPoint)
        {
            ElementId = id;
            GeometryKey = geometryKey;
            GlobalPoint = globalPoint;
            ElementReferenceType = geometryKey == null ? ElementReferenceType.REFERENCE_TYPE_NONE : ElementReferenceType.REFERENCE_TYPE_SURFACE;
        }

        public ElementId ElementId { get; }

        /// <summary>The point picked on the element (set for references from PickObject).</summary>
        public XYZ GlobalPoint { get; internal set; }

        public ElementReferenceType ElementReferenceType { get; internal set; }

        /// <summary>Name of the geometry object inside the element (a face key), null for the element itself.</summary>
        internal string GeometryKey { get; }

        internal static Reference ForGeometry(Element owner, string key) => new Reference(owner.Id, key, null);

        public void Dispose()
        {
        }
    }

    public partial class ReferenceArray : APIObjectArray<Reference>
    {
        public ReferenceArray()
        {
        }
    }

    public enum ElementReferenceType
    {
        REFERENCE_TYPE_NONE = 0,
        REFERENCE_TYPE_SURFACE = 2,
    }
}
