/*
 * Root of a deserialized SVG drawing in the SVG namespace, holding its groups and size; GetOrigin
 * turns the origin attribute into a Point.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalriTor.Cadastre.Objects
{
#pragma warning disable 1591
    [XmlRoot("svg", Namespace = "http://www.w3.org/2000/svg", IsNullable = false)]
    public class Svg
    {
        [XmlElement("g")]
        public List<Group> Groups { get; set; }

        [XmlAttribute("width")]
        public double Width { get; set; }
        [XmlAttribute("height")]
        public double Height { get; set; }

        [XmlAttribute("origin")]
        public string Origin { get; set; }

        public Point GetOrigin()
        {
            // Splits on single spaces, so "12.5 -3" gives (12.5, -3), while a doubled space yields
            // three parts and falls back; a null Origin throws.
            string[] parts = Origin.Split(' ');
            if (parts.Length == 2)
            {
                double x = double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
                double y = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
                return new Point
                {
                    X = x,
                    Y = y
                };
            }

            // Any other part count, such as a lone number, means origin (0, 0).
            return new Point { X = 0, Y = 0 };
        }
    }

#pragma warning restore 1591
}
