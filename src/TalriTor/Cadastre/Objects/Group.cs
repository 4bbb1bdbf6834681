/*
 * Maps one SVG g element through XmlSerializer: drawing and text style settings come from its
 * attributes, and its path, text, use and image children are gathered into four lists.
 */
using TalriTor.Catalogues.Commands.Cadastre.Objects;
using TalriTor.Catalogues.Commands.Cadastre.Objects.Abstract;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalriTor.Cadastre.Objects
{
#pragma warning disable 1591
    [System.SerializableAttribute()]
    public class Group : Transformable
    {
        [XmlAttribute("layer")]
        public string Layer { get; set; }
        [XmlAttribute("line-style")]
        public string LineStyle { get; set; }

        /// <summary>
        /// Value-typed attributes such as this int must hold an integer, and when the attribute is
        /// absent the property keeps its default of 0.
        /// </summary>
        [XmlAttribute("ADlineWeight")]
        public int LineWeight { get; set; }
        [XmlAttribute("ADcolor")]
        public string Color { get; set; }


        [XmlAttribute("text-style")]
        public string TextStyle { get; set; }
        /// <summary>
        /// Read as an xs:double, so a value with a unit suffix such as 12pt fails deserialization.
        /// </summary>
        [XmlAttribute("font-size")]
        public double FontSize { get; set; }
        [XmlAttribute("font-name")]
        public string FontName { get; set; }
        [XmlAttribute("is-bold")]
        public bool IsBold { get; set; }
        [XmlAttribute("is-italic")]
        public bool IsItalic { get; set; }

        [XmlAttribute("RApen")]
        public int Pen { get; set; }

        /// <summary>
        /// Each direct path child is appended in document order, and XmlElement on a list means the
        /// children have no wrapper element.
        /// </summary>
        [XmlElement("path")]
        public List<Path> Paths { get; set; }
        [XmlElement("text")]
        public List<Label> Labels { get; set; }
        [XmlElement("use")]
        public List<Use> Uses { get; set; }
        [XmlElement("image")]
        public List<SvgImage> Images { get; set; }
    }
#pragma warning restore 1591
}
