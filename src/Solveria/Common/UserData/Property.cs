/*
 * Stores a name/value pair as the name and value attributes of one element, so both stay strings.
 */
using System.Xml.Serialization;

namespace Solveria.Common.UserData
{
    public class Property
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
