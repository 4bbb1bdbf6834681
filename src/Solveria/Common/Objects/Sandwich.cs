/*
 * Layered product built from Material layers and a list of Revit files, all of which are released
 * when the sandwich is disposed.
 */
using System.Collections.Generic;
using System.Linq;
using Solveria.Catalogues.Objects;

namespace Solveria.Common.Objects
{
    public class Sandwich : BaseProduct
    {
        public List<Layer> Layers { get; set; }
        public SandwichType SandwichType { get; set; }
        public List<RvtFile> Files { get; set; }
        /// <summary>
        /// Returns the first file with the given Id, or null when none matches.
        /// </summary>
        public RvtFile GetFileById(int id)
        {
            return Files.Where(x => x.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Clears both lists after releasing them, so a repeated call does nothing more. The base
        /// then releases UserData and the XML file.
        /// </summary>
        protected override void DoDispose()
        {
            if (Layers != null)
            {
                foreach (var layer in Layers)
                {
                    if (layer.Material != null)
                        layer.Material.Dispose();
                }
                Layers.Clear();
            }
            if (Files != null)
            {
                foreach (var file in Files)
                {
                    file.DeleteFile();
                }
                Files.Clear();
            }
            base.DoDispose();
        }
    }

}
