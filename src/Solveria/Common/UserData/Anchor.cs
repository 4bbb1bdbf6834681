/*
 * Holds one anchor's settings as plain public properties and turns the integer Schema into a
 * one-letter code through AnchorSchema.
 */
using System.Xml.Serialization;

namespace Solveria.Common.UserData
{
    public class Anchor
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Montage { get; set; }
        public double Rpanel { get; set; }
        public double Rjoint { get; set; }
        public double InSituForce { get; set; }
        public double Nrk { get; set; }
        public int SystemKlasse { get; set; }
        public double EticsDensity { get; set; }
        public int Schema { get; set; }
        /// <summary>
        /// Schema 0, 1 and 2 map to 'T', 'W' and 'P'. Any other value, negatives included, falls
        /// back to 'T', so Schema 7 reads the same as Schema 0. The property has only a getter, so
        /// XmlSerializer leaves it out.
        /// </summary>
        public char AnchorSchema 
        { 
            get
            {
                switch (Schema)
                {
                    case 0:
                        return 'T';
                    case 1:
                        return 'W';
                    case 2:
                        return 'P';
                    default:
                        return 'T';
                }
            } 
        }
        
    }
}
