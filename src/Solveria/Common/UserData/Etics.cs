/*
 * Holds the Etics section: usage category, insulation, the Anchors list and SelectedAnchor, which
 * is stored as a plain integer next to that list.
 */
using System.Collections.Generic;

namespace Solveria.Common.UserData
{
    public class Etics
    {
        public string UsageCategory { get; set; }
        public string Insulation { get; set; }
        public int SelectedAnchor { get; set; }
        public List<Anchor> Anchors { get; set; }
    }
}
