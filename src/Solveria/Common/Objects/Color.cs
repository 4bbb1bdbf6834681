/*
 * Byte RGB channels, 0 to 255 each, converted into a Revit DB color by GetRvtColor.
 */
namespace Solveria.Common.Objects
{
    public class Color
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public Autodesk.Revit.DB.Color GetRvtColor()
        {
            return new Autodesk.Revit.DB.Color(R, G, B);
        }
    }

}
