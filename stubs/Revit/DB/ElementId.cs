// Part of the Revit API stand-in: Autodesk.Revit.DB.ElementId (an integer id with value equality).
using System;

namespace Autodesk.Revit.DB
{
    public partial class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        private readonly long value;

        public ElementId(int id)
        {
            value = id;
        }

        public ElementId(long id)
        {
            value = id;
        }

        public ElementId(BuiltInCategory category)
        {
            value = (long)category;
        }

        public ElementId(BuiltInParameter parameter)
        {
            value = (long)parameter;
        }

        public static ElementId InvalidElementId => new ElementId(-1);

        public int IntegerValue => (int)value;

        public long Value => value;

        public bool Equals(ElementId other) => !ReferenceEquals(other, null) && other.value == value;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public int CompareTo(ElementId other) => other == null ? 1 : value.CompareTo(other.value);

        public static bool operator ==(ElementId a, ElementId b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            return a.value == b.value;
        }

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }
}
