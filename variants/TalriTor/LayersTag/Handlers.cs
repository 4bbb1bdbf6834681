/*
 * Holds the pick filter used by CmdLayersTag and the updater that AppLayersTag registers.
 * StructureFilter lets only walls, floors, roofs, roof types and CeilingAndFloor elements be
 * picked; StructureUpdater receives the ids Revit reports after matching changes and passes each
 * element to a TagHandler.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI.Selection;
using TalriTor.LayersTag;
using Solveria.Common;
using System;

namespace TalriTor.LayersTag {
    class StructureFilter : ISelectionFilter {
        public bool AllowElement(Element elem) {
            if (elem is Autodesk.Revit.DB.Wall) return true;
            if (elem is Autodesk.Revit.DB.Floor) return true;
            if (elem is Autodesk.Revit.DB.RoofType) return true;
            if (elem is Autodesk.Revit.DB.RoofBase) return true;
            if (elem is Autodesk.Revit.DB.CeilingAndFloor) return true;
            return false;
        }
        public bool AllowReference(Reference reference, XYZ position) {
            return false;
        }
    }

    /// <summary>
    /// Updates layer tags of added and modified structures.
    /// </summary>
    class StructureUpdater : IUpdater, IDisposable {

		private AddInId id;
        private UpdaterId updaterId;

        TagHandler tagHandler;

        public StructureUpdater(AddInId id) {
            this.id = id;
            // The fixed GUID gives the updater the same id in every session, which the registry
            // checks and triggers are keyed on.
            this.updaterId = new UpdaterId(id, new Guid("B4E873DD-EBD1-48B5-BB8E-FBF342F10051"));
            this.tagHandler = new TagHandler();
        }

        /// <summary>
        /// Added elements are handled before modified ones, each in its own try, so one failing
        /// element shows an error dialog and the loop goes on with the rest. Ids whose element no
        /// longer resolves are skipped, as are family documents.
        /// </summary>
        public void Execute(UpdaterData data) { 
            Document doc = data.GetDocument();

            if (!doc.IsFamilyDocument) {

                foreach (ElementId id in data.GetAddedElementIds()) {
                    try {
                        Element el = doc.GetElement(id);
                        if (el != null) tagHandler.UpdateTag(doc, el);
                    }
                    catch (System.Exception e) {
                        Autodesk.Revit.UI.TaskDialog.Show(LocalizedStrings.Error, e.Message);
                    } 
                }

                foreach (ElementId id in data.GetModifiedElementIds()) {
                    try {
                        Element el = doc.GetElement(id);
                        if (el != null) tagHandler.UpdateTag(doc, el);
                    }
                    catch (System.Exception e) {
                        Autodesk.Revit.UI.TaskDialog.Show(LocalizedStrings.Error, e.Message);
                    }
                }
            }
        }

        public string GetAdditionalInformation() {
            return "Structure Updater";
        }

        public ChangePriority GetChangePriority() {
            return ChangePriority.StructuralFraming;
        }

        public UpdaterId GetUpdaterId() {
            return this.updaterId;
        }

        public string GetUpdaterName() {
            return "Structure Updater";
        }

        /// <summary>
        /// Disposes only the UpdaterId; AppLayersTag reaches this through its own Dispose.
        /// </summary>
        public void Dispose() {
            this.updaterId.Dispose();
        }
    }
}
