/*
 * Adds a GUID and an XML file name to a named item and ties that file's lifetime to the object.
 * Disposing, either explicitly or through the finalizer, deletes the file.
 */
using System.IO;
using Solveria.Addon;

namespace Solveria.Common.Objects
{
    public class XmlObject : BaseRevitNameable, System.IDisposable
    {
        public string Guid { get; set; }
        public string Xml { get; set; }

        public string GetXmlFile()
        {
            return RevitAddon.Instance.RvtDir + Xml;
        }

        public void DeleteXmlFile()
        {
            if (Xml != null)
            {
                string fileName = RevitAddon.Instance.RvtDir + Xml;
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
        /// <summary>
        /// Runs the whole DoDispose chain, including subclass overrides, when the object is
        /// collected without Dispose having been called.
        /// </summary>
        ~XmlObject()
        {
            DoDispose();
        }

        public void Dispose()
        {
            DoDispose();
            // Stops the finalizer from running DoDispose a second time.
            System.GC.SuppressFinalize(this);
        }
        protected virtual void DoDispose()
        {
            DeleteXmlFile();
        }

    }
}
