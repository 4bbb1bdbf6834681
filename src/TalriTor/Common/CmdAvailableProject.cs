using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TalriTor.Common
{
    // Enables a command only when the active document is a project (not a family).
    public class CmdAvailableProject : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            UIDocument uidoc = applicationData.ActiveUIDocument;
            return uidoc != null && uidoc.Document != null && !uidoc.Document.IsFamilyDocument;
        }
    }
}
