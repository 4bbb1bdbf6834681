using System.Globalization;
using Autodesk.Revit.DB;

namespace Solveria
{
    public static class StringExtentionMethods
    {
        // Converts a string id (the integer value of the element id) to ElementId
        public static ElementId ElementId(this string id)
        {
            // Invariant culture keeps parsing locale-independent; non-numeric or out-of-int-range
            // text throws.
            return new ElementId(int.Parse(id, NumberStyles.Integer, CultureInfo.InvariantCulture));
        }
    }
}
