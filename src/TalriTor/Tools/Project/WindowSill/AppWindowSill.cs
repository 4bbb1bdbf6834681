/*
 * Keeps a saved on/off setting, shows its state as the icon of a ribbon button, and connects a
 * dimension updater to Revit's updater registry. The static dimUpdater and toogleBtn are shared by
 * every instance and by the static Toogle. RegisterApp must therefore run before Toogle or
 * UnregisterApp, and AddCmdButton must run before Toogle. Registration with the registry waits for
 * the first project document that is opened or created. UnregisterApp removes the registration and
 * disposes the updater.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using TalriTor.Common;
using System.IO;

namespace TalriTor.Tools.Project.WindowSill
{
    /// <summary>
    /// Standard class AppWindowSill for app functionality.
    /// </summary>
    public class AppWindowSill : TalriTor.Common.IApp, IDisposable
    {
        /// <summary>
        /// Updater for dimension.
        /// </summary>
        protected static DimUpdater dimUpdater;

        /// <summary>
        /// Button name.
        /// </summary>
        private readonly string btnName = "btnWindowSill";

        /// <summary>
        /// Button title.
        /// </summary>
        private readonly string btnTitle = string.Format("Kóta{0}otvorů", "\r");

        /// <summary>
        /// Button tooltip.
        /// </summary>
        private readonly string btnTooltip = "Vypnout/zapnout kótování výšky otvorů a výšky parapetů oken";

        /// <summary>
        /// Path to help file.
        /// </summary>
        private readonly string btnHelpFile = "";

        /// <summary>
        /// Standard button.
        /// </summary>
        private static PushButton toogleBtn;

        /// <summary>
        /// Dispose class.
        /// </summary>
        public void Dispose()
        {
            // dimUpdater is created only in RegisterApp, so Dispose can be called before it
            // exists; because the field is static, this disposes the updater shared by all
            // instances.
            if (dimUpdater != null)
            {
                dimUpdater.Dispose();
            }               
        }

        /// <summary>
        /// Appends the button into the panel.
        /// </summary>
        /// <param name="a">Panel.</param>
        public void RegisterApp(UIControlledApplication a)
        {
            // The updater is built from this add-in's id and stored in the static field; it is
            // registered later, in RegisterDimUpdater, once a project document opens or is
            // created.
            dimUpdater = new DimUpdater(a.ActiveAddInId);
            a.ControlledApplication.DocumentOpened += this.RegisterDimUpdater;
            a.ControlledApplication.DocumentCreated += this.RegisterDimUpdater;
        }

        /// <summary>
        /// Change icon of button.
        /// </summary>
        /// <param name="doc">Document.</param>
        public static void Toogle(Document doc)
        {
            // Flips the stored flag and saves it at once, so the new state survives a restart and
            // AddCmdButton picks the matching icon next time.
            bool state = !Properties.Settings.Default.WindowSill;
            Properties.Settings.Default.WindowSill = state;
            Properties.Settings.Default.Save();

            if (state)
            {
                toogleBtn.LargeImage = Solveria.Common.Utils.ConvertFromImage(Properties.Resources.win_sill_on);

                // The && chain short-circuits, so the Yes/No question appears only for a project
                // document whose active view is a floor plan; in any other case only the icon
                // changes.
                if (!doc.IsFamilyDocument && 
                    doc.ActiveView.ViewType == ViewType.FloorPlan && 
                    System.Windows.Forms.MessageBox.Show("Přejete si aktualizovat všechny kóty v aktuálním pohledu?", Solveria.LocalizedStrings.Question, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    // Passing the view id limits the collector to dimensions in the active view.
                    var elementIds = new FilteredElementCollector(doc, doc.ActiveView.Id)
                        .OfCategory(BuiltInCategory.OST_Dimensions)
                        .ToElementIds();

                    // The command uses manual transaction mode, so HandleDimension's changes need
                    // this transaction to be opened and committed here.
                    using (Transaction tr = new Transaction(doc))
                    {
                        tr.Start("SolveRia - Update plan dimensions");
                        dimUpdater.WindowSillHandler.HandleDimension(elementIds, doc);
                        tr.Commit();
                    }
                }

            }
            else
            {
                toogleBtn.LargeImage = Solveria.Common.Utils.ConvertFromImage(Properties.Resources.win_sill_off);
            }                                     
        }

        /// <summary>
        /// Deactivating.
        /// </summary>
        /// <param name="a">Panel.</param>
        public void UnregisterApp(UIControlledApplication a)
        {
            // The updater is registered only after a project document has opened, so it may not be
            // in the registry yet; the check skips unregistering an id that was never added.
            if (UpdaterRegistry.IsUpdaterRegistered(dimUpdater.GetUpdaterId()))
            {
                UpdaterRegistry.UnregisterUpdater(dimUpdater.GetUpdaterId());
            }


            a.ControlledApplication.DocumentOpened -= this.RegisterDimUpdater;
            a.ControlledApplication.DocumentCreated -= this.RegisterDimUpdater;

            Dispose();
        }


        /// <summary>
        /// Registration a new dimensional updater + custom dimensions.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">DocumentOpenedEvent.</param>
        private void RegisterDimUpdater(object sender, RevitAPIPostDocEventArgs e)
        {
            // Family documents are skipped, so neither registration nor the optional flag is
            // applied for them.
            if (!e.Document.IsFamilyDocument)
            {
                // The registry is application-wide, so only the first project document registers
                // the updater and adds its triggers; every later document reaches the else branch.
                if (!UpdaterRegistry.IsUpdaterRegistered(dimUpdater.GetUpdaterId()))
                {
                    // The true argument registers the updater as optional, so a document it
                    // touched can be opened without this add-in present.
                    UpdaterRegistry.RegisterUpdater(dimUpdater, true);

                    // Both triggers watch only the dimensions category: the first for any change,
                    // the second for newly added elements.
                    ElementCategoryFilter categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Dimensions);
                    UpdaterRegistry.AddTrigger(
                        dimUpdater.GetUpdaterId(),
                        categoryFilter,
                        Element.GetChangeTypeAny());

                    // should be to trigger correctly updates in case of new elements added
                    UpdaterRegistry.AddTrigger(
                        dimUpdater.GetUpdaterId(),
                        categoryFilter,
                        Element.GetChangeTypeElementAddition());
                }
                else
                {
                    // For an updater that is already registered, the optional flag is set again
                    // instead of registering twice.
                    UpdaterRegistry.SetIsUpdaterOptional(dimUpdater.GetUpdaterId(), true);
                }
            }
        }

        /// <summary>
        /// Appends the button into the panel.
        /// </summary>
        /// <param name="panel"></param>
        public void AddCmdButton(RibbonPanel panel)
        {
            // btnName also serves as the first label until UpdateLocalization replaces it;
            // clicking runs CmdWindowSill, which calls Toogle, and Toogle later changes the icon
            // through this static field.
            toogleBtn = panel.AddItem(
                            new PushButtonData(
                            btnName,
                            btnName,
                            System.Reflection.Assembly.GetExecutingAssembly().Location,
                            typeof(CmdWindowSill).FullName)) as PushButton;

            // The starting icon follows the saved flag, so it matches the state left by the last
            // Toogle.
            if (Properties.Settings.Default.WindowSill)
            {
                toogleBtn.LargeImage = Solveria.Common.Utils.ConvertFromImage(Properties.Resources.win_sill_on);
            }
            else
            {
                toogleBtn.LargeImage = Solveria.Common.Utils.ConvertFromImage(Properties.Resources.win_sill_off);
            }
           

            toogleBtn.AvailabilityClassName = typeof(CmdAvailableProject).FullName;
            // Contextual help is attached only when the CHM path exists on disk.
            if (System.IO.File.Exists(btnHelpFile))
            {
                ContextualHelp ctxHelp = new ContextualHelp(ContextualHelpType.ChmFile, btnHelpFile);
                toogleBtn.SetContextualHelp(ctxHelp);
            }          
            UpdateLocalization();
        }

        /// <summary>
        /// Updates buttons states when localization changes.
        /// </summary>
        public void UpdateLocalization()
        {         
            if (toogleBtn != null)
            {
                // The button is shown only when the add-in language is "cs"; its title and tooltip
                // are fixed strings, and the title has a carriage return between its two words.
                toogleBtn.Visible = Solveria.Addon.RevitAddon.Instance.Lang == "cs";
                toogleBtn.ItemText = btnTitle;
                toogleBtn.ToolTip = btnTooltip;
            }
        }
    }
}
