/*
 * Represents a Layer element whose selected material, thickness and name are attributes and whose
 * candidate materials are repeated Material children.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solveria.Common.UserData
{
    [XmlRoot(ElementName = "Layer")]
    public class UserLayer
    {
        [XmlAttribute("material")]
        public string SelectedMaterial { get; set; }
        /// <summary>
        /// XmlSerializer writes the double in invariant form, so a Thickness of 0.12 becomes
        /// thickness="0.12" whatever the machine's culture.
        /// </summary>
        [XmlAttribute("thickness")]
        public double Thickness { get; set; }
        [XmlElement("Material")]
        public List<UserMaterial> Materials { get; set; }
        [XmlAttribute("Name")]
        public string Name { get; set; }
    }
}
