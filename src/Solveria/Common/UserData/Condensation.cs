/*
 * Carries the condensation inputs: city, room and construction values together with the integer
 * indexes of those selections. Every property is public and read-write, so XmlSerializer writes
 * each one as a child element.
 */
namespace Solveria.Common.UserData
{
    public class Condensation
    {
        public int CityIndex { get; set; }
        public string CityName { get; set; }
        public double CityTe { get; set; }
        public double CityFie { get; set; }
        public double RoomTi { get; set; }
        public double RoomSurchargeTi { get; set; }
        public double RoomFii { get; set; }
        public double RoomSurchargeFii { get; set; }
        public int HumidityClass { get; set; }
        public double ConstructionRsi { get; set; }
        public double ConstructionRse { get; set; }
        public int BuildingIndex { get; set; }
        public int RoomIndex { get; set; }
        public int ConstructionTypeIndex { get; set; }
    }
}
