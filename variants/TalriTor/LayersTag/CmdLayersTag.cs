/*
 * Places a layer tag on a wall, floor, ceiling or roof the user picks. Before the pick, the
 * command binds the "Layers" shared parameters to those four categories and loads the tag family
 * when it is absent; after tagging, it writes back the default multi-category tag type read at the
 * start. Its manual transaction mode means it opens its own transactions.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Solveria;
using Solveria.Common;

namespace TalriTor.LayersTag {
    [Transaction(TransactionMode.Manual)]
    public class CmdLayersTag : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            var uiapp = commandData.Application;
            var uidoc = uiapp.ActiveUIDocument;
            var app = uiapp.Application;
            var doc = uidoc.Document;
            
            // Read before any change; InvalidElementId here means nothing is written back later.
            var defaultMultiTagTypeId = doc.GetDefaultFamilyTypeId(new ElementId(BuiltInCategory.OST_MultiCategoryTags));
            // Both steps run before the pick, so their changes stay in the document even if the
            // user then cancels.
            AddParam(doc);
            LoadTagFamily(doc, Settings.LayerTagFamily);

            Reference compoundStructureRef;
            try {
                var selection = uidoc.Selection;
                // StructureFilter limits what can be picked; cancelling the pick, or any other
                // exception here, ends the command as Cancelled.
                compoundStructureRef = selection.PickObject(ObjectType.Element, new StructureFilter(), LocalizedStrings.PromptSelectCompoundStructure);
            }
            catch (Exception) {
                return Result.Cancelled;
            }

            TagHandler tagHandler = new TagHandler();
            IndependentTag tag = tagHandler.CreateIndependentTag(doc, compoundStructureRef, compoundStructureRef.GlobalPoint);

            try {
                if (defaultMultiTagTypeId != ElementId.InvalidElementId ) {
                    // A failure here is only shown in a message box; the command still returns
                    // Succeeded.
                    using (Transaction trans = new Transaction(doc)) {
                        trans.Start("BT - set default multi tag family");
                        doc.SetDefaultFamilyTypeId(new ElementId(BuiltInCategory.OST_MultiCategoryTags), defaultMultiTagTypeId);
                        trans.Commit();
                    }
                }

            }catch (Exception ex) {
                
                System.Windows.Forms.MessageBox.Show(ex.Message);
                
            }


            return Result.Succeeded;
        }

     

        /// <summary>
        /// The loaded family is renamed to Settings.RealLayerTagFamilyName, the name the lookup
        /// searches for, so a later run finds it and returns early without loading the file again.
        /// A missing file only shows an error dialog; family documents are skipped entirely.
        /// </summary>
        void LoadTagFamily(Document doc, string familyName) {
            Family loadedFamilyTag = null;
            if (!doc.IsFamilyDocument) {
                Element e = new FilteredElementCollector(doc).OfClass(typeof(Family)).Where(x => x.Name == Settings.RealLayerTagFamilyName).FirstOrDefault();
                if (e != null) {
                    return;
                }

                if (File.Exists(familyName)) {
                    using (Transaction t = new Transaction(doc)) {
                        t.Start("SolveRia - Loading layers tag family");
                        doc.LoadFamily(familyName, out loadedFamilyTag);
                        if (loadedFamilyTag != null) loadedFamilyTag.Name = Settings.RealLayerTagFamilyName;
                        t.Commit();
                    }
                }
                else {
                    Utils.ShowRevitDialog(LocalizedStrings.Error, LocalizedStrings.LayerTagNotFound, familyName);
                }
            }
        }

        /// <summary>
        /// Temporarily points the application at Settings.SharedParamTxt and binds every definition
        /// of its "Layers" group as a type parameter, under the text group, to walls, floors,
        /// ceilings and roofs. The previous shared parameter file name is restored on both paths:
        /// before commit and in the catch.
        /// </summary>
        void AddParam(Document doc) {
            Autodesk.Revit.ApplicationServices.Application app = doc.Application;

            string oldSharedParam = app.SharedParametersFilename.Clone() as string;

            try {
                string sharedParam = Settings.SharedParamTxt;

                using (Transaction trans = new Transaction(doc)) {
                    trans.Start("SolveRia - Adding wall layer parameters");

                    app.SharedParametersFilename = sharedParam;

                    DefinitionFile myDefinitionFile = app.OpenSharedParameterFile();

                    if (myDefinitionFile == null) {
                        // Throwing inside the using block leaves the transaction uncommitted, so
                        // disposing it rolls back any bindings already inserted; the catch then
                        // restores the file name and shows the message.
                        throw new Exception(LocalizedStrings.ErrTxtParamNotFound);
                    }

                    var catWall = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls);
                    var catFloors = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Floors);
                    var catCeilings = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Ceilings);
                    var catRoofs = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Roofs);

                    CategorySet catSet = app.Create.NewCategorySet();
                    catSet.Insert(catWall);
                    catSet.Insert(catFloors);
                    catSet.Insert(catCeilings);
                    catSet.Insert(catRoofs);

                    Binding binding = app.Create.NewTypeBinding(catSet);

                    BindingMap map = new UIApplication(app).ActiveUIDocument.Document.ParameterBindings;
                    // First throws if the file has no group named "Layers", which lands in the
                    // same catch.
                    var definitions = myDefinitionFile.Groups.First(g => g.Name == "Layers").Definitions;
                    foreach (Definition def in definitions) {
                        if (!(def is ExternalDefinition definition)) {
                            throw new Exception(LocalizedStrings.ErrParamNotFound);
                        }

                        map.Insert(definition, binding, BuiltInParameterGroup.PG_TEXT);
                    }

                    app.SharedParametersFilename = oldSharedParam;


                    trans.Commit();
                }
            }
            catch (Exception ex) {
                app.SharedParametersFilename = oldSharedParam;
                TaskDialog.Show(LocalizedStrings.Error, ex.Message);
            }
        }
    }
}
