using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Solveria.Addon;

namespace TalriTor.SetPrinter {
    /// <summary>
    /// Print setup command: opens the print form of the active document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdSetPrinter : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            // Set before the form is created so the form is built under that culture.
            RevitAddon.SetCurrentThreadCulture();

            PrintForm form = new PrintForm(doc);
            try {
                form.ShowDialog();
            }
            catch (ObjectDisposedException) {
                // without sheet sets or print settings the form warns, then closes and disposes itself while loading
            }
            finally {
                // A form shown with ShowDialog is not disposed when it closes, so it is disposed
                // here. Disposing a form that already disposed itself does nothing.
                form.Dispose();
            }

            return Result.Succeeded;
        }
    }
}
