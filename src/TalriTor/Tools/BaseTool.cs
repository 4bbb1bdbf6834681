/*
 * Abstract base for ribbon tools that are both a button description and a Revit external command.
 * Manual transaction mode means subclasses open their own transactions.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TalriTor.Common;
using TalriTor.Catalogues;
using System.Drawing;

namespace TalriTor.Tools
{
    /// <summary>
    /// ExternalCommand entry point - generate command method for all classes inherit from this class
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public abstract class BaseTool: IButton, IExternalCommand
    {
        public string CommandName
        {
            get {
                // GetType returns the concrete subclass, so each derived tool reports its own full
                // class name.
                return this.GetType().FullName;
            }
        }

        public abstract string ButtonName { get; }
        public abstract string ButtonTitle { get; }
        public abstract string ButtonTooltip { get; }
        public abstract string ButtonHelpFile { get; }
        public abstract Bitmap ButtonIcon { get; }

        public abstract Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
}
