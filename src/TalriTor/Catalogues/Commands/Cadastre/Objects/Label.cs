using System.Xml.Serialization;
using TalriTor.Catalogues.Commands.Cadastre.Objects.Abstract;

namespace TalriTor.Catalogues.Commands.Cadastre.Objects
{
    // XML text parsed from SVG: &lt;text x="" y="" transform=""&gt;text&lt;/text&gt;
    public class Label : Transformable
    {
        // Gets or sets x coordinate value
        [XmlAttribute("x")]
        public double X { get; set; }

        // Gets or sets y coordinate value
        [XmlAttribute("y")]
        public double Y { get; set; }

        // Gets or sets the text
        [XmlText]
        public string Text { get; set; }
    }
}
