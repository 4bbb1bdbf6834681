using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace TalriTor.Cadastre.Objects
{
    /// <summary>
    /// XML path parsed from SVG
    /// </summary>
    public class Path
    {
        /// <summary>
        /// Gets or sets the ID of path
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the style.
        /// </summary>
        /// <value>
        /// The style.
        /// </value>
        [XmlAttribute("style")]
        public string Style { get; set; }
        /// <summary>
        /// Gets the coordinate string
        /// </summary>
        [XmlAttribute("d")]
        public string Coords { get; set; }

        /// <summary>
        /// Gets or sets the closed.
        /// </summary>
        /// <value>
        /// The closed.
        /// </value>
        public bool Closed { get; set; }

        /// <summary>
        /// Gets the points of path
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Point> GetPoints()
        {
            if (Coords.TrimEnd().EndsWith("Z", StringComparison.OrdinalIgnoreCase))
                Closed = true;

            // string which will contain the result
            string matchString = string.Empty;

            // path can start with capital M or small m
            Match match = Regex.Match(Coords, @"(M|m)([^(a-z|A-Z)]*)");

            if (match.Success && match.Groups.Count == 3)
                matchString = match.Groups[2].Value;

            var points = matchString.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var p in points)
            {
                var coords = p.Split(',');
                yield return new Point
                {
                    X = double.Parse(coords[0], System.Globalization.CultureInfo.InvariantCulture),
                    Y = double.Parse(coords[1], System.Globalization.CultureInfo.InvariantCulture)
                };
            }
        }

        /// <summary>
        /// Gets the sub paths.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Path> GetSubPaths()
        {
            var paths = Coords.Split('M');
            foreach (var path in paths)
            {
                if (!string.IsNullOrEmpty(path))
                    yield return new Path
                    {
                        Coords = "M" + path,
                        Id = Id,
                        Style =  Style
                    };
            }
        }
    }
}
