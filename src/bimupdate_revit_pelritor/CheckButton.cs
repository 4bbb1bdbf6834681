using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace bimupdate_revit_pelritor
{
    /// <summary>
    /// Command of the "check" button: shows the summary of the family version checks of the active document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CheckButton : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Instance is set when App.OnStartup builds the monitor. CmdAvailable enables this
            // button only while a document is active.
            ObjectMonitor.Instance.ShowSummaryDialog(commandData.Application.ActiveUIDocument.Document);
            return Result.Succeeded;
        }
    }
}
