/*
 * Thermal data attached to a Material: conductivity, density, specific heat and light
 * transmission, with extra values in BuildInParams.
 */
using System.Collections.Generic;

namespace Solveria.Common.Objects
{
    public class ThermalProperties
    {
        public string Name { get; set; }
        public int StructuralBehavior { get; set; }
        public double ThermalConductivity { get; set; }
        public double Density { get; set; }
        public double SpecificHeat { get; set; }
        public bool TransmitsLight { get; set; }
        public List<BuildInParam> BuildInParams { get; set; }
    }
}
