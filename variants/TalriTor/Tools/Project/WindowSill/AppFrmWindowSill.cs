/*
 * Provides a ribbon toggle that switches window-sill dimension handling on or off and keeps the
 * choice in user settings. RegisterApp creates a shared updater and hooks document opening and
 * creation. The first project document registers the updater with triggers on dimension changes
 * and additions; later documents only mark it optional. The button runs CmdWindowSill, which calls
 * Toogle to flip the setting, swap the icon and optionally reprocess the active floor plan's
 * dimensions. The updater and button are static, and AddCmdButton must run before Toogle because
 * Toogle uses the button.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using TalriTor.Common;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Solveria;
using Solveria.Common;

namespace TalriTor.Tools.Project.WindowSill
{
    public class AppWindowSill : IApp, IDisposable
    {
        readonly string btnName = "btnWindowSill";
        readonly string btnTitle = "Kóta\rotvorů";
        readonly string btnTooltip = "Vypnout/zapnout kótování výšky otvorů a výšky parapetů oken";
        readonly string btnHelpFile = "";

        /// <summary>
        /// Created in RegisterApp and shared by every instance and by the static Toogle.
        /// </summary>
        protected static DimUpdater dimUpdater;
        private static PushButton toogleBtn;

        public void Dispose()
        {
            if(dimUpdater != null)
                dimUpdater.Dispose();
        }

        public void RegisterApp(UIControlledApplication a){
            dimUpdater = new DimUpdater(a.ActiveAddInId);
            a.ControlledApplication.DocumentOpened += RegisterDimUpdater;
            a.ControlledApplication.DocumentCreated += RegisterDimUpdater;
        }

        public static void Toogle(Document doc)
        {
            // Saving persists the new state, and AddCmdButton reads the same setting to choose the
            // icon at startup.
            bool state = !Properties.Settings.Default.WindowSill;
            Properties.Settings.Default.WindowSill = state;
            Properties.Settings.Default.Save();

            if(state)
            {
                toogleBtn.LargeImage =  Utils.ConvertFromImage(Properties.Resources.win_sill_on);
                // The offer to update existing dimensions comes only when switching on, in a
                // project document whose active view is a floor plan.
                if (!doc.IsFamilyDocument && doc.ActiveView.ViewType == ViewType.FloorPlan)
                {
                    DialogResult dialogRes = MessageBox.Show("Přejete si aktualizovat všechny kóty v aktuálním pohledu?", LocalizedStrings.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dialogRes == DialogResult.Yes)
                    {
                        // Collects only the dimensions in the active view, then passes them to the
                        // updater's handler inside one transaction opened here.
                        var dimensions = new FilteredElementCollector(doc, doc.ActiveView.Id).OfCategory(BuiltInCategory.OST_Dimensions).ToElementIds();
                        using (Transaction tx = new Transaction(doc))
                        {
                            tx.Start("SolveRia - Update plan dimensions");
                            dimUpdater.WindowSillHandler.HandleDimension(dimensions, doc);
                            tx.Commit();
                        }
                    }
                }
            }
            else
                toogleBtn.LargeImage =  Utils.ConvertFromImage(Properties.Resources.win_sill_off);
        }

        public void UnregisterApp(UIControlledApplication a)
        {
            // Unregisters only if registered, then unhooks the document events and disposes the
            // shared updater.
            if (UpdaterRegistry.IsUpdaterRegistered(dimUpdater.GetUpdaterId()))
                UpdaterRegistry.UnregisterUpdater(dimUpdater.GetUpdaterId());
            a.ControlledApplication.DocumentOpened -= RegisterDimUpdater;
            a.ControlledApplication.DocumentCreated -= RegisterDimUpdater;
            
            Dispose();
        }

        public void AddCmdButton(RibbonPanel panel)
        {
            // The item text starts as the button name; UpdateLocalization at the end replaces it
            // with the title.
            toogleBtn = panel.AddItem(new PushButtonData(btnName, btnName, Assembly.GetExecutingAssembly().Location, typeof(CmdWindowSill).FullName)) as PushButton;
            if (Properties.Settings.Default.WindowSill)
                toogleBtn.LargeImage =  Utils.ConvertFromImage(Properties.Resources.win_sill_on);
            else
                toogleBtn.LargeImage =  Utils.ConvertFromImage(Properties.Resources.win_sill_off);
            toogleBtn.AvailabilityClassName = typeof(CmdAvailableProject).FullName;

            if (File.Exists(btnHelpFile))
            {
                ContextualHelp ch = new ContextualHelp(ContextualHelpType.ChmFile, btnHelpFile);
                toogleBtn.SetContextualHelp(ch);
            }
            UpdateLocalization();
        }
        
        private void RegisterDimUpdater(object sender, RevitAPIPostDocEventArgs e)
        {
            Document doc = e.Document;
            if (!doc.IsFamilyDocument)
            {
                if (!UpdaterRegistry.IsUpdaterRegistered(dimUpdater.GetUpdaterId()))
                {
                    // Runs once per session, registering the updater as optional. The triggers
                    // fire on any change to, or addition of, an element in the dimensions
                    // category.
                    UpdaterRegistry.RegisterUpdater(dimUpdater, true);
                    ElementCategoryFilter dimensionFilter = new ElementCategoryFilter(BuiltInCategory.OST_Dimensions);
                    UpdaterRegistry.AddTrigger(dimUpdater.GetUpdaterId(), dimensionFilter, Element.GetChangeTypeAny());
                    UpdaterRegistry.AddTrigger(dimUpdater.GetUpdaterId(), dimensionFilter, Element.GetChangeTypeElementAddition());
                }
                else
                {
                    // The updater is already registered from an earlier document, so only its
                    // optional flag is set again.
                    UpdaterRegistry.SetIsUpdaterOptional(dimUpdater.GetUpdaterId(), true);
                }
            }
        }

        public void UpdateLocalization()
        {
            if (toogleBtn != null)
            {
                // Hidden for every language other than "cs", since the title and tooltip are fixed
                // texts.
                toogleBtn.Visible = Solveria.Addon.RevitAddon.Instance.Lang == "cs";
                toogleBtn.ItemText = this.btnTitle;
                toogleBtn.ToolTip = this.btnTooltip;
            }
        }
    }

    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CmdWindowSill : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;
            AppWindowSill.Toogle(doc);
            return Result.Succeeded;
        }
    }
}
