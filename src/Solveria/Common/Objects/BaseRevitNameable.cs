/*
 * Names an item and the file behind it, resolves that file under the add-in's Revit directory, and
 * deletes it on request.
 */
using System.IO;
using System.Xml.Serialization;
using Solveria.Addon;

namespace Solveria.Common.Objects
{
    public class BaseRevitNameable
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public string File { get; set; }
        public string Placeholder { get; set; }

        [XmlAttribute]
        public int RvtFile { get; set; }
        /// <summary>
        /// Joins the directory and File by plain concatenation, adding no separator.
        /// </summary>
        public virtual string GetFile()
        {
            return RevitAddon.Instance.RvtDir + File;
        }

        /// <summary>
        /// Calls the virtual GetFile, so a subclass deletes from its own directory. A null File
        /// does nothing, and any exception from the delete is swallowed.
        /// </summary>
        public void DeleteFile()
        {
            if (File != null)
            {
                string fileName = GetFile();
                if (System.IO.File.Exists(fileName))
                {
                    try
                    {
                        System.IO.File.Delete(fileName);
                    }
                    catch
                    {

                    }
                }
            }
        }
    }
}
