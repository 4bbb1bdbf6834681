/*
 * Abstract base for tool buttons: subclasses supply the ribbon name, title, tooltip, help file and
 * icon, while the command name comes from the runtime type.
 */
using System.Drawing;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;

namespace TalriTor.Tools
{
    /// <summary>
    /// Basic form for commands
    /// </summary>
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public abstract class BaseTool : TalriTor.Catalogues.IButton
    {
        public string CommandName
        {
            get
            {
                // GetType returns the most derived type, so each subclass reports its own full
                // name.
                return this.GetType().FullName;
            }
        }

        public abstract string ButtonName
        {
            get;
        }

        public abstract string ButtonTitle
        {
            get;
        }

        public abstract string ButtonTooltip
        {
            get;
        }

        public abstract string ButtonHelpFile
        {
            get;
        }

        public abstract System.Drawing.Bitmap ButtonIcon
        {
            get;
        }
    }
}
