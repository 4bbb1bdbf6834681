using System;
using System.Runtime.CompilerServices;
using Autodesk.Revit.UI;

namespace bimupdate_revit_pelritor
{
    /// <summary>
    /// Start of the BIM Update add-in: a ribbon panel with the button that checks the families
    /// of the project for new versions (ObjectMonitor).
    /// </summary>
    public class App : IExternalApplication
    {
        private const string PanelName = "BIM Update";

        public Result OnStartup(UIControlledApplication application)
        {
            // The panel is created outside the try, so it stays in the ribbon, empty, when the
            // monitor cannot start.
            RibbonPanel panel = application.CreateRibbonPanel(PanelName);

            try
            {
                StartMonitor(application, panel);
            }
            catch (Exception ex)
            {
                // ObjectMonitor keeps its icons in WPF fields: where WPF is missing (Mono) the class cannot
                // load, and the exception reaches this caller of the method that names it.
                Console.Error.WriteLine("BIM Update: the object monitor cannot start: " + ex.Message);
                // Failed tells Revit the add-in did not start. The exception is only written to
                // the error stream and is not rethrown.
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Creates the monitor (it hooks the document events and keeps itself in ObjectMonitor.Instance)
        /// and its button. Kept apart so that a failure to load ObjectMonitor is caught in OnStartup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartMonitor(UIControlledApplication application, RibbonPanel panel)
        {
            ObjectMonitor monitor = new ObjectMonitor(application);
            monitor.AddButtonToPanel(panel);
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }
}
