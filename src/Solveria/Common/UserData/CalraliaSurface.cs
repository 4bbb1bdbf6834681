/*
 * Writes a surface as one element whose text is Name and whose guid attribute holds Guid.
 */
using System.Xml.Serialization;

namespace Solveria.Common.UserData
{
    public class CalraliaSurface
    {
        [XmlText]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "guid")]
        public string Guid { get; set; }
    }
}
