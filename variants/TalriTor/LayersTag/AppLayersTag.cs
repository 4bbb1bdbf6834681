/*
 * Plugs the layer-tag feature into Revit: it adds a ribbon button that runs CmdLayersTag and keeps
 * a StructureUpdater that reacts to walls, floors, ceilings and roofs. The updater object is
 * created in RegisterApp, but it is registered with Revit only when a non-family document is
 * opened or created, through the two document event handlers. UnregisterApp reverses this by
 * removing the registration, unsubscribing and disposing the updater's id.
 */
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using TalriTor.Common;
using Solveria.Common;
using Solveria;
using Autodesk.Revit.DB.Events;
using System;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace TalriTor.LayersTag {
    public class AppLayersTag : IApp, IDisposable {
        private readonly string btnName = "btnLayers";
        private readonly string btnHelpFile = @"";

        private StructureUpdater structUpdater;
        private PushButton mainButton = null;

        /// <summary>
        /// Only builds the updater from the add-in id and subscribes; registration with Revit waits
        /// for a document event.
        /// </summary>
        public void RegisterApp(UIControlledApplication a) {
            structUpdater = new StructureUpdater(a.ActiveAddInId);
            a.ControlledApplication.DocumentOpened += RegisterStructureUpdater;
            a.ControlledApplication.DocumentCreated += RegisterStructureUpdater;
        }

        public void UnregisterApp(UIControlledApplication a) {
			// Checked first because registration happens only once a non-family document has been
			// opened or created.
			if (UpdaterRegistry.IsUpdaterRegistered(structUpdater.GetUpdaterId()))
				UpdaterRegistry.UnregisterUpdater(structUpdater.GetUpdaterId());

            a.ControlledApplication.DocumentOpened -= RegisterStructureUpdater;
            a.ControlledApplication.DocumentCreated -= RegisterStructureUpdater;
             Dispose();
        }

        /// <summary>
        /// UpdaterRegistry is application-wide, so the first non-family document opened or created
        /// registers the updater and adds its triggers, and later documents take the else branch.
        /// The second argument of RegisterUpdater marks the updater optional, and the else branch
        /// sets the same flag again.
        /// </summary>
        private void RegisterStructureUpdater(object sender, RevitAPIPostDocEventArgs e) {
            Document doc = e.Document;
            if (doc != null && !doc.IsFamilyDocument) {
              

                if (!UpdaterRegistry.IsUpdaterRegistered(structUpdater.GetUpdaterId())) {
                    UpdaterRegistry.RegisterUpdater(structUpdater, true);

                    // Each of the four categories triggers on both element addition and geometry
                    // change, so new elements and reshaped ones reach StructureUpdater.Execute.
                    ElementCategoryFilter walls = new ElementCategoryFilter(BuiltInCategory.OST_Walls);
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), walls, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), walls, Element.GetChangeTypeGeometry());

                    ElementCategoryFilter floors = new ElementCategoryFilter(BuiltInCategory.OST_Floors);
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), floors, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), floors, Element.GetChangeTypeGeometry());

                    ElementCategoryFilter ceilings = new ElementCategoryFilter(BuiltInCategory.OST_Ceilings);
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), ceilings, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), ceilings, Element.GetChangeTypeGeometry());

                    ElementCategoryFilter roofs = new ElementCategoryFilter(BuiltInCategory.OST_Roofs);
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), roofs, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), roofs, Element.GetChangeTypeGeometry());
                }
                else {
                    UpdaterRegistry.SetIsUpdaterOptional(structUpdater.GetUpdaterId(), true);
                }
            }
        }

        /// <summary>
        /// The button runs CmdLayersTag from this assembly and is enabled according to
        /// CmdAvailableProject; it is labelled with btnName until UpdateLocalization replaces its
        /// text.
        /// </summary>
        public void AddCmdButton(RibbonPanel panel) {
            mainButton = panel.AddItem(new PushButtonData(btnName, btnName, System.Reflection.Assembly.GetExecutingAssembly().Location, typeof(CmdLayersTag).FullName)) as PushButton;
            mainButton.LargeImage = Solveria.Common.Utils.ConvertFromImage(TalriTor.Properties.Resources.layersTag);
            mainButton.AvailabilityClassName = typeof(CmdAvailableProject).FullName;

            if (File.Exists(btnHelpFile)) {
                ContextualHelp linkToHelp = new ContextualHelp(ContextualHelpType.ChmFile, btnHelpFile);
                mainButton.SetContextualHelp(linkToHelp);
            }

            UpdateLocalization();
        }

        public void Dispose() {
            if (structUpdater != null) structUpdater.Dispose();
        }

        /// <summary>
        /// Does nothing until AddCmdButton has created the button.
        /// </summary>
        public void UpdateLocalization() {
            if (mainButton != null) {
                mainButton.ItemText = LocalizedStrings.BtnLayerTag;
                mainButton.ToolTip = LocalizedStrings.BtnLayerTagTooltip;
            }
        }
    }
}
