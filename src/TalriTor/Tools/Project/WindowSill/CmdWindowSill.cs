using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TalriTor.Tools.Project.WindowSill
{
    /// <summary>
    /// Standard class CmdWindowSill for activate a BT command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdWindowSill : IExternalCommand
    {
        /// <summary>
        /// External command operation.
        /// </summary>
        /// <param name="commandData">Data of external command.</param>
        /// <param name="message">Message.</param>
        /// <param name="elements">Element set,</param>
        /// <returns>Result.</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The command always reports Succeeded and only toggles AppWindowSill for the active
            // document; it opens no transaction here despite the Manual mode.
            AppWindowSill.Toogle(commandData.Application.ActiveUIDocument.Document);
            return Result.Succeeded;
        }
    }
}
