namespace TalriTor.Cadastre.Objects
{
    /// <summary>
    /// XML point
    /// </summary>
    public class Point
    {
        /// <summary>
        /// Gets or sets x coordinate value
        /// </summary>
        public double X { get; set; }
        /// <summary>
        /// Gets or sets y coordinate value
        /// </summary>
        public double Y { get; set; }
    }
}
