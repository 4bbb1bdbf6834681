/*
 * Groups the Etics, Composition and Condensation sections that SolveRiaUserData writes under its
 * CustomProperties element.
 */
namespace Solveria.Common.UserData
{
    public class CustomProperties
    {
        public Etics Etics { get; set; }
        public Composition Composition { get; set; }
        public Condensation Condensation { get; set; }
    }
}
