/*
 * Represents a Material element that carries its guid as an attribute and the material name as the
 * element's text content.
 */
using System.Xml.Serialization;

namespace Solveria.Common.UserData
{
    [XmlRoot(ElementName = "Material")]
    public class UserMaterial
    {
        [XmlAttribute("guid")]
        public string Guid { get; set; }
        [XmlText]
        public string Name { get; set; }
    }
}
