using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace bimupdate_revit_pelritor
{
    /// <summary>
    /// Enables the check button when a document is open.
    /// </summary>
    public class CmdAvailable : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Without an active UI document there is no Document to pass to the summary dialog.
            return applicationData.ActiveUIDocument != null;
        }
    }
}
