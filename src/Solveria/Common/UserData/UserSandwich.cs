/*
 * Represents a Sandwich element with a guid attribute and its layers as repeated Layer children,
 * kept in list order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solveria.Common.UserData
{
    [XmlRoot(ElementName = "Sandwich")]
    public class UserSandwich
    {
        [XmlAttribute("guid")]
        public string Guid { get; set; }
        [XmlElement("Layer")]
        public List<UserLayer> Layers { get; set; }
    }
}
