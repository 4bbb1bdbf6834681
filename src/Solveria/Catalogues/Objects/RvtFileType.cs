/*
 * XML writes each value as text one higher than its numeric value.
 */
using System.Xml.Serialization;

namespace Solveria.Catalogues.Objects
{
    public enum RvtFileType
    {
        [XmlEnum("1")] Appearance = 0,
        [XmlEnum("2")] CutFill = 1,
        [XmlEnum("3")] SurfaceFill = 2


    }
   
}
