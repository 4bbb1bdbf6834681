using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using TalriTor.Cadastre.Objects;

namespace TalriTor.Catalogues.Commands.Cadastre.Objects.Abstract
{
    // SVG element with a transform attribute, e.g. transform="translate(10 20) rotate(30) scale(2 2)".
    // Only translate, rotate and scale are read; numbers are separated by spaces or commas.
    public abstract class Transformable
    {
        // Gets or sets the transform attribute.
        [XmlAttribute("transform")]
        public string Transform { get; set; }

        // Gets the translation, or null if the transform has none.
        public Point GetTranslation()
        {
            double[] values = GetValues("translate");
            if (values == null || values.Length == 0)
                return null;

            return new Point
            {
                X = values[0],
                Y = values.Length > 1 ? values[1] : 0
            };
        }

        // Gets the rotation in radians (the SVG angle is in degrees), 0 if the transform has none.
        public double GetRotation()
        {
            double[] values = GetValues("rotate");
            if (values == null || values.Length == 0)
                return 0;

            return values[0] * Math.PI / 180.0;
        }

        // Gets the scale, or null if the transform has none; a single value scales both axes.
        public Point GetScale()
        {
            double[] values = GetValues("scale");
            if (values == null || values.Length == 0)
                return null;

            return new Point
            {
                X = values[0],
                Y = values.Length > 1 ? values[1] : values[0]
            };
        }

        // Gets the position of the element: its translation, the origin if it has none.
        public Point GetPosition()
        {
            Point translation = GetTranslation();
            if (translation == null)
                return new Point { X = 0, Y = 0 };

            return translation;
        }

        // Gets the numbers of the first transform function of the given name, or null.
        private double[] GetValues(string function)
        {
            if (string.IsNullOrEmpty(Transform))
                return null;

            Match match = Regex.Match(Transform, @"\b" + function + @"\s*\(([^)]*)\)");
            if (!match.Success)
                return null;

            List<double> values = new List<double>();
            foreach (string part in match.Groups[1].Value.Split(new char[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                values.Add(double.Parse(part, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            return values.ToArray();
        }
    }
}
