/*
 * Structural data attached to a Material and serialized with it; extra values go in BuildInParams.
 */
using System.Collections.Generic;

namespace Solveria.Common.Objects
{
    public class StructuralProperties
    {
        public string Name { get; set; }
        public int StructuralAssetClass { get; set; }
        public int Behavior { get; set; }
        public double Density { get; set; }
        public List<BuildInParam> BuildInParams { get; set; }
    }

}
