/*
 * Base for catalogue products. Its descriptive strings and parameter lists are read and written by
 * XmlSerializer. A separately loaded UserData object is released on disposal, before the inherited
 * file cleanup runs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using MelroBex.UserData;

namespace Solveria.Common.Objects
{
    public class BaseProduct : XmlObject, System.IDisposable
    {
        public string Manufacturer { get; set; }
        public string Description { get; set; }
        public string Model { get; set; }
        public string Comments { get; set; }
        public string Cost { get; set; }
        public string Url { get; set; }
        public List<Parameter> Parameters { get; set; }
        public List<BuildInParam> BuildInParams { get; set; }
        /// <summary>
        /// Kept out of XML serialization; XmlParser.DeserializeUserData fills it after the object
        /// has been read.
        /// </summary>
        [XmlIgnore]
        public SolveriaUserData UserData { get; set; }
        protected override void DoDispose()
        {
            if (UserData != null)
            {
                UserData.Dispose();
                UserData = null;
            }
            base.DoDispose();
        }
    }
}
