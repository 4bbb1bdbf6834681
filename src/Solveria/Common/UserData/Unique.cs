/*
 * Identifies an entry by its guid, written as a guid child element, and compares entries by that
 * string alone.
 */
using System;
using System.Xml.Serialization;

namespace Solveria.Common.UserData
{
    public class Unique : IEquatable<Unique>
    {
        [XmlElement("guid")]
        public string Guid { get; set; }

        /// <summary>
        /// Two entries are equal when their Guid strings match ordinally, including when both are
        /// null. No other data takes part.
        /// </summary>
        public bool Equals(Unique other)
        {
            return Guid == other.Guid;
        }
    }
}
