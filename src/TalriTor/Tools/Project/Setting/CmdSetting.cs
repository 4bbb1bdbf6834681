/*
 * Entry command that takes the Revit application and active document and shows the settings dialog
 * modally, reporting success once the dialog closes.
 */
using Solveria.Addon;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TalriTor.Tools.Project.Setting
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class CmdSetting : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Document doc = uidoc.Document;
            RevitAddon.SetCurrentThreadCulture();
            // The form gets both the application and the document; ShowDialog blocks until the
            // user closes it, and its result is ignored.
            SettingForm sf = new SettingForm(app, doc);
            sf.ShowDialog();

            return Result.Succeeded;
        }
    }
}
