/*
 * Describes a composition in which only Sandwiches and CalraliaSurface reach the XML. The name,
 * manufacturers, note, sandwich id and user-modified flag live in memory only.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solveria.Common.UserData
{
    public class Composition
    {
        /// <summary>
        /// Each sandwich is written as a repeated Sandwich element directly under the composition,
        /// with no wrapping list element.
        /// </summary>
        [XmlElement("Sandwich")]
        public List<UserSandwich> Sandwiches { get; set; }
        public CalraliaSurface CalraliaSurface { get; set; }
        [XmlIgnore]
        public string Name { get; set; }
        [XmlIgnore]
        public string Manufacturers { get; set; }
        [XmlIgnore]
        public string Note { get; set; }
        [XmlIgnore]
        public int SandwichId { get; set; }
        [XmlIgnore]
        public bool IsModifiedByUser { get; set; }
    }
}
