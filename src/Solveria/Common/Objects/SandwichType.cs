/*
 * XML text codes run one higher than the numeric values, e.g. Floor is "2".
 */
using MelroBex.SolveriaGeometry;
using System.Xml.Serialization;

namespace Solveria.Common.Objects
{
    public enum SandwichType
    {
        [XmlEnum("1")] Wall = 0,
        [XmlEnum("2")] Floor = 1,
        [XmlEnum("3")] Roof = 2,
        [XmlEnum("4")] Ceiling = 3
    }
}
