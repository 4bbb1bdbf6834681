/*
 * Serves as the root of the user data, with a version attribute, the custom sections and a
 * Properties element whose children are Unique entries. It suits WriteToXml's generic methods.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solveria.Common.UserData
{
    public class SolveRiaUserData
    {
        [XmlAttribute("version")]
        public string Version { get; set; }
        public CustomProperties CustomProperties { get; set; }
        public List<Unique> Properties { get; set; }
    }
}
