/*
 * Parameter definition stored with a product; Group is written as an XML attribute and every other
 * public property as a child element.
 */
using System.Xml.Serialization;

namespace Solveria.Common.Objects
{
    public class Parameter
    {
        public string Name { get; set; }
        public bool IsIfc { get; set; }
        public bool IsShared { get; set; }
        public string Guid { get; set; }
        public string Value { get; set; }
        public int ParameterType { get; set; }
        public bool IsInstance { get; set; }
        public int Units { get; set; }
        [XmlAttribute]
        public int Group { get; set; }
    }
}
