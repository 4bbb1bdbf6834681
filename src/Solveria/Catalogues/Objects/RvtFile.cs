/*
 * Describes a file entry stored as XML attributes, resolves it to a path under the add-in's RVT
 * directory, and deletes that file on request.
 */
using System.IO;
using System.Xml.Serialization;
using Solveria.Addon;

namespace Solveria.Catalogues.Objects
{
    public class RvtFile
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public RvtFileType Type { get; set; }

        // Methods
        public string GetFile()
        {
            // The two parts are joined by plain concatenation, with no separator inserted between
            // directory and Name.
            return RevitAddon.Instance.RvtDir + this.Name;
        }
        public void DeleteFile()
        {
            if (this.Name != null)
            {
                string filepath = GetFile();
                if (File.Exists(filepath))
                {
                    try
                    {
                        File.Delete(filepath);
                    }
                    catch { }
                }
            }
        }
    }
}
