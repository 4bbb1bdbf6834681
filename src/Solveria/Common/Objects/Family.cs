/*
 * Family entry whose files live under the add-in's RFA directory rather than the Revit one. It
 * carries symbol names and an optional Material that is disposed along with it.
 */
using System.IO;
using System.Xml.Serialization;
using Solveria.Addon;

namespace Solveria.Common.Objects
{
    public class Family : XmlObject
    {
        public string Txt { get; set; }
        public string GetTxt()
        {
            return RevitAddon.Instance.RfaDir + Txt;
        }
        [XmlArrayItem("Symbol")]
        public string[] Symbols { get; set; }
        public Material Material { get; set; }
        public string MaterialParameter { get; set; }
        /// <summary>
        /// Strips every ".rfa" occurrence, so "Door.rfa" yields "Door".
        /// </summary>
        public string GetFamilyName()
        {
            return File.Replace(".rfa", string.Empty);
        }

        public override string GetFile()
        {
            return RevitAddon.Instance.RfaDir + File;
        }
        /// <summary>
        /// Disposes Material first, which deletes that material's own XML file; the base then
        /// deletes this family's XML file.
        /// </summary>
        protected override void DoDispose()
        {
            if (this.Material != null)
            {
                this.Material.Dispose();
                this.Material = null;
            }
            base.DoDispose();
        }
    }

}
