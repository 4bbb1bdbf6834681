/*
 * Imports catalogue objects (DWG details, materials, layered wall/floor/roof/ceiling types and
 * loadable families) into the active Revit project, and the public Import* and GenerateDetail
 * methods are the entry points. Each entry point follows the same path: it opens a temporary or
 * source Revit document, finds the catalogue item by name (or by its placeholder name), and copies
 * it into the target with ElementTransformUtils. It then fills parameters inside short
 * transactions, closes every opened document in a finally block and deletes the catalogue's
 * temporary files. Layered types are first assembled in a throwaway project document, which
 * receives their materials through ImportMaterial, and are then copied across. The shared
 * ParameterImporter is created on first use and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Diagnostics;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Solveria;
using Solveria.Addon;
using Solveria.Common;
using TalriTor.Common.Failures;
using Solveria.Common.Objects;
using TalriTor.FamilyCatalog;
using Layer = Solveria.Common.Objects.Layer;
using Material = Solveria.Common.Objects.Material;
using Parameter = Autodesk.Revit.DB.Parameter;


namespace TalriTor.Common
{
    /// <summary>
    /// Holds the UI application used to reach the active document and to open or create documents.
    /// It must be disposed so the lazily created parameter importer is released.
    /// </summary>
    public class ElementImporter : IDisposable
    {
        #region Variable Definition
        private UIApplication uiApp;
        private InfoGenerator infoGenerator;
        /// <summary>
        /// Minimum layer thickness in millimetres for non-membrane layers; ImportSandwich raises
        /// thinner layers to this value before converting to internal units.
        /// </summary>
        private double minThickness;
        private Solveria.Common.ParameterImporter paramImporter;

        /// <summary>
        /// Creates the parameter importer on first access and reuses it for the importer's
        /// lifetime, so parameter definitions for several elements share one instance.
        /// </summary>
        private Solveria.Common.ParameterImporter ParameterImporter
        {
            get
            {
                if (paramImporter == null)
                    this.paramImporter = new Solveria.Common.ParameterImporter(uiApp, null);
                return paramImporter;
            }
        }
        #endregion

        #region Constructor
        public ElementImporter(UIApplication uiApp)
        {
            this.uiApp = uiApp;
            this.minThickness = 0.8;
            this.infoGenerator = new InfoGenerator();
        }
        #endregion

        #region Helpers

        #region Import Item from File
        /// <summary>
        /// Makes sure one appearance asset or fill pattern referenced by a layer material exists in
        /// the target document, and writes the target element id back into the catalogue object.
        /// SetMaterialProperties later sees an Id greater than zero and uses it directly instead of
        /// opening the pattern or appearance file again. A null item, or one that belongs to
        /// another source file, is skipped.
        /// </summary>
        private void ImportItemFromFile<T>(Document sourceDoc, Document targetDoc, int fileId, BaseRevitNameable element) where T : Element
        {
            if (element != null)
            {
                // Items are grouped by source file; ImportSandwich calls this once per opened
                // file, so only items whose RvtFile matches that file id are handled in this pass.
                if (element.RvtFile == fileId)
                {
                    // An element that already exists in the target under the catalogue name is
                    // reused as is, and nothing is copied.
                    var existingElement = FindElementByName<T>(targetDoc, element.Name);
                    if (existingElement != null)
                        element.Id = existingElement.Id.IntegerValue;
                    else
                    {
                        // In the source file the element may be stored under a placeholder name,
                        // which is tried before the real name.
                        var elementToTransfer = FindElementByName<T>(sourceDoc, element.Placeholder ?? element.Name);
                        if (elementToTransfer != null)
                        {
                            var newElementId = CopyElement(sourceDoc, targetDoc, elementToTransfer.Id);
                            element.Id = newElementId.IntegerValue;
                            // A copied element that arrived under its placeholder name is renamed
                            // to the catalogue name, so a later lookup by name finds it. The
                            // rename needs its own transaction because CopyElement has already
                            // committed.
                            if (element.Placeholder != null && element.Placeholder != element.Name)
                            {
                                using (Transaction tr = new Transaction(targetDoc))
                                {
                                    tr.Start("SolveRia - rename fill pattern");
                                    targetDoc.GetElement(newElementId).Name = element.Name;
                                    tr.Commit();
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Parameters
        /// <summary>
        /// Writes the product's shared parameters onto the new element in a single transaction. A
        /// missing shared parameter is first bound to the element's category in the project, then
        /// looked up again by GUID. Non-shared entries are ignored.
        /// </summary>
        private void SetParameters(Document targetDoc, BaseProduct product, ElementId newElementId)
        {
            using (Transaction tr = new Transaction(targetDoc))
            {
                tr.Start("SolveRia - Adding Parameters");
                var createdElement = targetDoc.GetElement(newElementId);
                foreach (var param in product.Parameters)
                {
                    if (param.IsShared)
                    {
                        var rvtparam = createdElement.get_Parameter(new Guid(param.Guid));
                        if (rvtparam == null)
                        {
                            // Binding the definition is what makes the GUID lookup below succeed.
                            // If binding fails silently, rvtparam stays null and the value is
                            // skipped.
                            ParameterImporter.AddDefinitionToProject(targetDoc, createdElement.Category, param.Name, param.Guid, string.Empty, ImportCommon.GetForgeParameter(param.ParameterType), param.IsInstance, (BuiltInParameterGroup)param.Group, param.IsIfc);
                            rvtparam = createdElement.get_Parameter(new Guid(param.Guid));
                        }
                        if (rvtparam != null && !rvtparam.IsReadOnly)
                            SetParamValue(rvtparam, param.Value, param.Units);
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Throws when Revit rejects the layer structure, which aborts ImportSandwich before any
        /// type is created. The message lists one line per error and names the material of the
        /// offending layer.
        /// </summary>
        private void ValidateSandwich(Document tempDoc, CompoundStructure structure)
        {
            IDictionary<int, CompoundStructureError> errors;
            IDictionary<int, int> layerIdentifiers;
            if (!structure.IsValid(tempDoc, out errors, out layerIdentifiers))
            {
                var layers = structure.GetLayers();

                StringBuilder errMsg = new StringBuilder();
                foreach (var err in errors)
                {
                    // The error dictionary is keyed by layer index, and that index is used to find
                    // the layer's material, whose name labels the message line.
                    errMsg.AppendLine(string.Format("{0}: {1}", tempDoc.GetElement(layers[err.Key].MaterialId).Name, err.Value.ToString()));
                }
                throw new Exception(errMsg.ToString());
            }
        }

        /// <summary>
        /// Converts a catalogue string value to the parameter's storage type and sets it. The units
        /// argument does not change the conversion: both double branches parse the same way.
        /// Callers must already be inside an open transaction.
        /// </summary>
        private void SetParamValue(Parameter rvtParam, string value, int units)
        {
            switch (rvtParam.StorageType)
            {
                case StorageType.Double:
                    if (units == -1)
                        rvtParam.Set(Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture));
                    else
                        rvtParam.Set(Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture));
                    break;
                case StorageType.String:
                    rvtParam.Set(value);
                    break;
                case StorageType.Integer:
                    // Yes/no words in several languages are mapped to 1/0 case-insensitively. For
                    // example, "Ja" is lowered to "ja" and becomes 1. Any other text must already
                    // be an integer string, or Convert.ToInt32 throws and the whole import fails.
                    switch (value.ToLower())
                    {
                        case "no":
                        case "nein":
                        case "non":
                        case "ne":
                        case "nie":
                            value = "0";
                            break;
                        case "ano":
                        case "yes":
                        case "ja":
                        case "oui":
                        case "si":
                        case "da":
                            value = "1";
                            break;

                    }
                    rvtParam.Set(Convert.ToInt32(value));
                    break;
                case StorageType.ElementId:
                    // ElementId values are expected as the integer id of an element in the target
                    // document.
                    rvtParam.Set(new ElementId(Convert.ToInt32(value)));
                    break;
                case StorageType.None:
                    rvtParam.Set(value);
                    break;
                default:
                    rvtParam.Set(value);
                    break;
            }
        }
        #endregion

        #region Copying elements to another Documents
        /// <summary>
        /// Copies a batch of elements between documents in one target transaction and returns the
        /// ids created in the target, in the order Revit reports them.
        /// </summary>
        private ICollection<ElementId> CopyElements(Document sourceDoc, Document targetDoc, ICollection<ElementId> elements)
        {
            ICollection<ElementId> copiedElements;
            using (Transaction tr = new Transaction(targetDoc))
            {
                tr.Start("SolveRia - Elements transfer");
                CopyPasteOptions copyPasteOptions = new CopyPasteOptions();
                // The duplicate-type-name handler decides what happens when a copied type's name
                // already exists in the target; without it, Revit would show its own prompt during
                // the copy.
                copyPasteOptions.SetDuplicateTypeNamesHandler(new TransferHandler());
                copiedElements = ElementTransformUtils.CopyElements(sourceDoc, elements, targetDoc, null, copyPasteOptions);
                tr.Commit();
            }
            return copiedElements;
        }
        /// <summary>
        /// Single-element form of CopyElements. It returns the first copied id, or
        /// ElementId.InvalidElementId when nothing came back, and callers check against that value.
        /// </summary>
        private ElementId CopyElement(Document sourceDoc, Document targetDoc, ElementId element)
        {
            ElementId newElement = ElementId.InvalidElementId;
            using (Transaction tr = new Transaction(targetDoc))
            {
                tr.Start("SolveRia - Element transfer");
                CopyPasteOptions copyPasteOptions = new CopyPasteOptions();
                copyPasteOptions.SetDuplicateTypeNamesHandler(new TransferHandler());
                // FirstOrDefault on an ElementId collection yields null rather than
                // InvalidElementId when the copy returns nothing, so the initial InvalidElementId
                // is overwritten in that case.
                newElement = ElementTransformUtils.CopyElements(sourceDoc, new List<ElementId> { element }, targetDoc, null, copyPasteOptions).FirstOrDefault();
                tr.Commit();
            }
            return newElement;
        }
        #endregion

        #region Popup forms
        /// <summary>
        /// Shows a Revit task dialog with the message as main instruction and the element name as
        /// content. When success is false, it switches to a warning/error icon and the issue title.
        /// </summary>
        private void ShowInfoDialog(string text, string elementName, bool success = true)
        {
            TaskDialog markDialog = new TaskDialog(LocalizedStrings.Info);
            if (success)
                markDialog.MainInstruction = text;
            else
            {
                markDialog.MainInstruction = text;
                markDialog.MainIcon = (TaskDialogIcon.TaskDialogIconWarning | TaskDialogIcon.TaskDialogIconError);
                markDialog.Title = LocalizedStrings.Issue;
            }
            markDialog.MainContent = elementName;
            markDialog.TitleAutoPrefix = false;
            markDialog.Show();
        }
        #endregion

        #region Error Handling
        private void ShowErrorMsg(string text)
        {
            MessageBox.Show(text, LocalizedStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion

        #endregion

        #region Revit element retrieval methods

        /// <summary>
        /// Scans every element of class T in the document and returns the first whose name matches
        /// exactly (case-sensitive), or null. Every importer step uses this name lookup to decide
        /// between reusing and copying.
        /// </summary>
        private T FindElementByName<T>(Document doc, string name) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> elements = collector.OfClass(typeof(T)).ToElements();
            foreach (Element element in elements)
            {
                if (element.Name == name)
                    return element as T;
            }
            return default(T);
        }

        /// <summary>
        /// Same match as FindElementByName but returns only the id; when nothing matches it returns
        /// null, not InvalidElementId.
        /// </summary>
        private ElementId FindElementIdByName<T>(Document doc, string name) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            Element element = collector.OfClass(typeof(T)).Where(x => x.Name == name).FirstOrDefault();
            if (element != null)
                return element.Id;

            return null;
        }

        /// <summary>
        /// Lazily yields the id of each element of class T whose name is in the given list, so
        /// several elements can match. The collector runs when enumeration starts, not when the
        /// method is called.
        /// </summary>
        private IEnumerable<ElementId> FindElementIdsByNames<T>(Document doc, IEnumerable<string> names) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> elements = collector.OfClass(typeof(T)).ToElements();
            foreach (Element element in elements)
            {
                if (names.Contains(element.Name))
                    yield return element.Id;
            }
        }

        /// <summary>
        /// Returns the family with the given name, but only among families whose category is the
        /// given built-in category, so a same-named family in another category is not returned.
        /// </summary>
        private Autodesk.Revit.DB.Family FindFamilyByName(Document doc, string name, BuiltInCategory category)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            var families = collector.OfClass(typeof(Autodesk.Revit.DB.Family)).Cast<Autodesk.Revit.DB.Family>().Where(f => f.FamilyCategory.Id.IntegerValue == (int)category).ToList();
            foreach (Autodesk.Revit.DB.Family element in families)
            {
                if (element.Name == name)
                    return element;
            }
            return null;
        }

        private IEnumerable<ElementId> FindElementIdsByName<T>(Document doc, IEnumerable<string> names) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> elements = collector.OfClass(typeof(T)).ToElements();
            foreach (Element element in elements)
            {
                if (names.Contains(element.Name))
                    yield return element.Id;
            }
        }

        /// <summary>
        /// Returns the first element of class T in collector order, or null when the document has
        /// none. CreateSandwich relies on the sandwich template holding at least one type of each
        /// kind.
        /// </summary>
        private T FindFirstElement<T>(Document doc) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            return collector.OfClass(typeof(T)).ToElements().FirstOrDefault() as T;
        }

        /// <summary>
        /// Finds a type name not yet used in the target document by appending a counter to the base
        /// name. For example, if "Wall A" and "Wall A 1" exist, index 0 and then 1 both collide,
        /// and the call returns "Wall A 2". The counter is always added to the original name, not
        /// to the previous attempt, and the method recurses until a free name is found.
        /// </summary>
        private string GetUniqueNameForSandwich<T>(Document doc, string name, int index) where T : HostObjAttributes
        {
            string newName = name;
            if (index > 0)
            {
                newName += " " + index;
            }
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            var elementType = typeof(T);
            // Only types of the same kind count as collisions: basic walls, non-foundation floors,
            // ceilings in the ceiling category that carry a layer structure, and roofs that carry
            // one. Curtain walls or foundation slabs with the same name are ignored.
            if (elementType == typeof(WallType))
            {
                if (collector.OfClass(typeof(T)).Cast<WallType>().Where(x => x.Kind == WallKind.Basic && x.Name == newName).Count() > 0)
                {
                    return GetUniqueNameForSandwich<T>(doc, name, index + 1);
                }
            }
            if (elementType == typeof(FloorType))
            {
                if (collector.OfClass(typeof(T)).Cast<FloorType>().Where(x => x.IsFoundationSlab == false && x.Name == newName).Count() > 0)
                {
                    return GetUniqueNameForSandwich<T>(doc, name, index + 1);
                }
            }
            if (elementType == typeof(CeilingType))
            {
                if (collector.OfClass(typeof(T)).Cast<CeilingType>().Where(x => x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Ceilings && x.GetCompoundStructure() != null && x.Name == newName).Count() > 0)
                {
                    return GetUniqueNameForSandwich<T>(doc, name, index + 1);
                }
            }
            if (elementType == typeof(RoofType))
            {
                if (collector.OfClass(typeof(T)).Cast<RoofType>().Where(x => x.GetCompoundStructure() != null && x.Name == newName).Count() > 0)
                {
                    return GetUniqueNameForSandwich<T>(doc, name, index + 1);
                }
            }
            return newName;
        }

        /// <summary>
        /// Id form of FindFirstElement. An empty document yields null from FirstOrDefault.
        /// </summary>
        private ElementId FindFirstElementId<T>(Document doc) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            return collector.OfClass(typeof(T)).ToElementIds().FirstOrDefault();
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Releases the parameter importer only if it was ever created through the lazy property.
        /// </summary>
        public void Dispose()
        {
            if (paramImporter != null)
                this.paramImporter.Dispose();
        }
        #endregion

        #region Detail
        /// <summary>
        /// Builds a detail-component family from a DWG file and loads it into the active project.
        /// The DWG is imported into a new family created from the configured template, saved as a
        /// temporary .rfa, then loaded. The first type is filled with catalogue metadata, and the
        /// user is asked to place it. Errors are shown in a task dialog, and all temporary files
        /// are removed on every path.
        /// </summary>
        public void GenerateDetail(UIApplication uiApp, Solveria.Catalogues.Objects.Detail detail)
        {
            // The temporary family file is named after the detail so that, when loading fails
            // because the family already exists, the same name can be used to find it in the
            // project.
            var newFamilyFile = RevitAddon.Instance.RvtDir + detail.GetName() + ".rfa";

            Document uiDoc = uiApp.ActiveUIDocument.Document;
            Document detailDoc = null;

            ProgressForm progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportDetail}... {detail.Name}", 2);
            try
            {
                string detailTemplate = Solveria.Common.Settings.DetailTemplate;
                // The template path comes from the shared settings; a missing file stops the
                // import before any document is created.
                if (!System.IO.File.Exists(detailTemplate)) throw new Exception(LocalizedStrings.ErrFamilyTemplateNotFound);
                detailDoc = uiApp.Application.NewFamilyDocument(detailTemplate);
                progress.Increment(1);

                // The DWG is placed at the origin, read as millimetres and imported in black and
                // white.
                DWGImportOptions dwg = new DWGImportOptions();
                dwg.Placement = ImportPlacement.Origin;
                dwg.Unit = ImportUnit.Millimeter;
                dwg.ColorMode = ImportColorMode.BlackAndWhite;
                // The import goes into the family's first floor plan view. A template without a
                // floor plan yields null here, and the view argument is then null.
                Autodesk.Revit.DB.View floorView = new FilteredElementCollector(detailDoc).OfClass(typeof(Autodesk.Revit.DB.View)).Cast<Autodesk.Revit.DB.View>().Where(x => x.ViewType == ViewType.FloorPlan).FirstOrDefault();

                progress.Increment(1);
                using (Transaction tr = new Transaction(detailDoc))
                {
                    tr.Start("SolveRia - Import detail");
                    FailureHandlingOptions failureHandlingOptions = tr.GetFailureHandlingOptions();
                    // The failures preprocessor handles warnings Revit raises while importing the
                    // DWG, so they do not stop the transaction commit.
                    failureHandlingOptions.SetFailuresPreprocessor(new DetailFailure());
                    tr.SetFailureHandlingOptions(failureHandlingOptions);

                    ElementId elId;
                    detailDoc.Import(detail.GetFile(), dwg, floorView, out elId);
                    tr.Commit();
                }
                // The family document must be saved to disk, because LoadFamily below takes a file
                // path rather than a document.
                detailDoc.SaveAs(newFamilyFile);
                progress.Increment(1);
                detailDoc.Close(false);
                // Nulling the reference keeps the finally block from closing the already closed
                // family document a second time.
                detailDoc = null;
                progress.Increment(1);

                FamilySymbol symbol = null;
                using (Transaction tx = new Transaction(uiDoc))
                {
                    tx.Start("SolveRia - Load Family");
                    Autodesk.Revit.DB.Family fam;
                    var loadOptions = new DetailLoadOption(progress);
                    // LoadFamily returns false when the family could not be loaded, for example
                    // when it already exists and the load options decline to overwrite. The
                    // existing family is then located by name among detail components.
                    var loaded = uiDoc.LoadFamily(newFamilyFile, loadOptions, out fam);
                    if (!loaded)
                    {
                        fam = FindFamilyByName(uiDoc, detail.GetName(), BuiltInCategory.OST_DetailComponents);
                    }

                    if (fam != null)
                    {
                        // Only the first type of the family is used; the loop exists just to take
                        // one id from the set.
                        foreach (var fId in fam.GetFamilySymbolIds())
                        {
                            symbol = uiDoc.GetElement(fId) as FamilySymbol;
                            break;
                        }

                        if (symbol != null)
                        {
                            if (detail.Manufacturer != null)
                                symbol.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(detail.Manufacturer);
                            if (detail.Url != null)
                                symbol.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(detail.Url);
                            if (detail.Description != null)
                                symbol.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(detail.Description);
                            if (detail.Comments != null)
                                symbol.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(detail.Comments);
                            if (detail.Model != null)
                                symbol.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(detail.Model);
                            if (!string.IsNullOrEmpty(detail.Cost))
                                symbol.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(detail.Cost);
                        }
                    }

                    tx.Commit();
                }

                progress.Increment(1);
                if (symbol != null)
                {
                    if (progress != null) progress.CloseForm();
                    var viewType = uiDoc.ActiveView.ViewType;
                    // Placement is skipped in 3D and schedule views and an info dialog is shown
                    // instead. Any exception from the placement prompt, including a cancel by the
                    // user, is swallowed.
                    if (viewType != ViewType.ThreeD && viewType != ViewType.Schedule)
                    {
                        try
                        {
                            uiApp.ActiveUIDocument.PromptForFamilyInstancePlacement(symbol);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                    else
                    {
                        ShowInfoDialog(LocalizedStrings.MsgCreatedDetail, detail.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                if (progress != null) progress.CloseForm();
                TaskDialog.Show(LocalizedStrings.Error, ex.Message);
            }
            finally
            {
                // Runs after success and failure alike: it closes the progress form, closes a
                // family document left open by an exception, deletes the detail's downloaded files
                // and removes the temporary .rfa, ignoring failures of that last delete.
                if (progress != null) progress.CloseForm();
                if (detailDoc != null) detailDoc.Close(false);
                if (detail != null)
                {
                    detail.DeleteXmlFile();
                    detail.DeleteFile();
                }
                try
                {
                    System.IO.File.Delete(newFamilyFile);
                }
                catch
                { }
            }
        }

        #endregion
        #region Palette
        /// <summary>
        /// Imports a palette material (colour and descriptive data only) by copying it from its
        /// source project file. If a material with that name already exists, the user is asked
        /// whether to update its palette properties instead. The source document is always closed
        /// without saving, and the catalogue's files are deleted before the catalogue window is
        /// shown again.
        /// </summary>
        public void ImportPalette(Material material)
        {
            ProgressForm progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportMaterial}... {material.Name}", 1);
            Document materialDoc = null;
            Document uiDoc = uiApp.ActiveUIDocument.Document;
            // The existing-material check runs before the try block, so a failure here is not
            // caught by this method.
            Autodesk.Revit.DB.Material rvtMat = FindElementByName<Autodesk.Revit.DB.Material>(uiDoc, material.Name);
            try
            {
                if (rvtMat == null)
                {
                    string matFile = material.GetFile();
                    if (!File.Exists(matFile))
                        throw new Exception(string.Format("{0}:\n {1}", LocalizedStrings.ErrProjectNotFound, matFile));

                    materialDoc = uiApp.Application.OpenDocumentFile(matFile);
                    // The material is looked up in the source file under its placeholder name when
                    // one is set.
                    Autodesk.Revit.DB.Material newMaterial = FindElementByName<Autodesk.Revit.DB.Material>(materialDoc, material.Placeholder ?? material.Name);
                    if (newMaterial == null)
                        throw new Exception(string.Format("{0}:\n {1}", LocalizedStrings.ErrMaterialNotFound, material.Name));

                    progress.Increment(1);
                    ElementId copiedMaterialId;
                    // With a placeholder, the material and its appearance asset are renamed and
                    // given palette properties inside the source document before copying. They
                    // therefore arrive in the project under the real name, and the source is later
                    // closed without saving these edits.
                    if (material.Placeholder != null)
                    {
                        using (Transaction tr = new Transaction(materialDoc))
                        {
                            tr.Start("SolveRia - material rename");
                            newMaterial.Name = material.Name;
                            var appearance = materialDoc.GetElement(newMaterial.AppearanceAssetId) as AppearanceAssetElement;
                            if (appearance != null)
                                appearance.Name = material.Name;
                            SetMaterialPaletteProperties(material, newMaterial);
                            tr.Commit();
                        }
                    }
                    // Without a placeholder, the material is copied unchanged and
                    // SetMaterialPaletteProperties is not applied to it.
                    copiedMaterialId = CopyElement(materialDoc, uiDoc, newMaterial.Id);                    

                    if (progress != null)
                        progress.CloseForm();
                    
                    // The success dialog appears only when the copy produced a valid id.
                    if (copiedMaterialId != ElementId.InvalidElementId)
                        ShowInfoDialog(LocalizedStrings.MsgCreatedMaterial, material.Name);
                }
                else
                {
                    if (progress != null)
                        progress.CloseForm();

                    // Updating an existing material changes only its palette properties in the
                    // project. Appearance and patterns stay as they are.
                    TaskDialog msg = new TaskDialog(LocalizedStrings.Question);
                    msg.MainInstruction = string.Format(LocalizedStrings.MsgMaterialExists, material.Name);
                    msg.TitleAutoPrefix = false;
                    msg.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                    TaskDialogResult result = msg.Show();
                    if (result == TaskDialogResult.Yes)
                    {
                        using (Transaction tr = new Transaction(uiDoc))
                        {
                            tr.Start("SolveRia - material parameters");
                            SetMaterialPaletteProperties(material, rvtMat);
                            tr.Commit();
                        }
                        ShowInfoDialog(LocalizedStrings.MsgUpdatedMaterial, material.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorMsg(ex.Message);
            }
            finally
            {
                // Closing without saving discards the placeholder renames made in the source file.
                if (materialDoc != null)
                    materialDoc.Close(false);
                if (progress != null)
                    progress.CloseForm();

                material.DeleteXmlFile();
                material.DeleteFile();
                App.mainApp.ShowCatalogue();
            }
        }

        /// <summary>
        /// Writes the non-empty descriptive fields, the class (used for both category and class)
        /// and the colour onto a material. Empty strings leave the existing values. The caller must
        /// have a transaction open on the material's document.
        /// </summary>
        private void SetMaterialPaletteProperties(Material material, Autodesk.Revit.DB.Material colorMat)
        {
            if (!string.IsNullOrEmpty(material.Manufacturer))
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(material.Manufacturer);
            if (!string.IsNullOrEmpty(material.Url))
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(material.Url);
            if (!string.IsNullOrEmpty(material.Description))
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(material.Description);
            if (!string.IsNullOrEmpty(material.Class))
            {
                colorMat.MaterialCategory = material.Class;
                colorMat.MaterialClass = material.Class;
            }
            if (material.Color != null)
                colorMat.Color = material.Color.GetRvtColor();
        }
        #endregion

        #region Material
        /// <summary>
        /// Creates a material from a catalogue definition, or reuses one with the same name, and
        /// returns its id or InvalidElementId. When called with a sandwich document, it works
        /// silently in that document: no progress, no dialogs, no shared parameters and no file
        /// cleanup, and an existing material is returned unchanged. When called on its own, it
        /// targets the active project, and an existing material is updated only after the user
        /// confirms.
        /// </summary>
        public ElementId ImportMaterial(Material material, Document sandwichDoc = null)
        {
            Document targetDoc = null;
            if (sandwichDoc == null)
                targetDoc = uiApp.ActiveUIDocument.Document;
            else
                targetDoc = sandwichDoc;

            Document appearanceDoc = null;
            Document cutFillDoc = null;
            Document surfaceFillDoc = null;
            ProgressForm progress = null;
            // A progress form is shown only in standalone use, so every later progress call checks
            // for null.
            if (sandwichDoc == null)
                progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportMaterial}... {material.Name}", 3);
            Autodesk.Revit.DB.Material rvtMat = FindElementByName<Autodesk.Revit.DB.Material>(targetDoc, material.Name);

            if (progress != null)
                progress.Increment(1);
            try
            {
                if (rvtMat == null)
                {
                    ElementId newMaterialId = ElementId.InvalidElementId;
                    // The material is created empty in its own transaction. SetMaterialProperties
                    // then fills it in several further transactions, because its helpers open
                    // their own.
                    using (Transaction tr = new Transaction(targetDoc))
                    {
                        tr.Start("SolveRia - create material");
                        newMaterialId = Autodesk.Revit.DB.Material.Create(targetDoc, material.Name);
                        tr.Commit();
                    }
                    if (progress != null)
                        progress.Increment(1);
                    rvtMat = targetDoc.GetElement(newMaterialId) as Autodesk.Revit.DB.Material;

                    // The ref documents receive any pattern or appearance source files opened
                    // during setup, so the finally block can close them even when setup throws
                    // partway.
                    SetMaterialProperties(material, rvtMat, targetDoc, ref appearanceDoc, ref cutFillDoc, ref surfaceFillDoc, sandwichDoc);
                    if (progress != null)
                        progress.Increment(1);
                    if (!string.IsNullOrEmpty(material.Guid))
                    {
                        infoGenerator.AddInfo(rvtMat, material.Guid, targetDoc, "material");
                    }

                    #region BIM360 Custom Properties: UserDataJSON
                    // The user data is written after all other properties, and only for newly
                    // created materials; an updated existing material does not get it rewritten.
                    var bim360Properties = new UserDataStorage(targetDoc);
                    if (material.UserData != null)
                    {
                        bim360Properties.WriteData(rvtMat, material.UserData.ToString());
                    }
                    #endregion

                    if (progress != null)
                        progress.CloseForm();
                    if (rvtMat != null && sandwichDoc == null)
                    {
                        ShowInfoDialog(LocalizedStrings.MsgCreatedMaterial, material.Name);
                    }
                }
                else
                {
                    // In the sandwich case, an existing material in the throwaway document is
                    // simply reused, which happens when two layers share a material.
                    if (sandwichDoc == null)
                    {
                        if (progress != null)
                            progress.CloseForm();
                        TaskDialog msg = new TaskDialog(LocalizedStrings.Question);
                        msg.MainInstruction = LocalizedStrings.Get("MsgMaterialExists", material.Name);
                        msg.TitleAutoPrefix = false;
                        msg.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                        TaskDialogResult result = msg.Show();
                        if (result == TaskDialogResult.Yes)
                        {
                            SetMaterialProperties(material, rvtMat, targetDoc, ref appearanceDoc, ref cutFillDoc, ref surfaceFillDoc, sandwichDoc);
                            ShowInfoDialog(LocalizedStrings.MsgUpdatedMaterial, material.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (progress != null)
                    progress.CloseForm();
                ShowErrorMsg(ex.Message);
            }
            finally
            {
                if (progress != null)
                    progress.CloseForm();

                if (appearanceDoc != null)
                    appearanceDoc.Close(false);

                if (cutFillDoc != null)
                    cutFillDoc.Close(false);

                // The surface pattern document is closed only when there is no cut pattern or the
                // two patterns come from different files. When both come from the same file, it is
                // treated as the document already closed through cutFillDoc just above.
                if (surfaceFillDoc != null && (material.CutPattern == null || material.SurfacePattern.File != material.CutPattern.File))
                    surfaceFillDoc.Close(false);

                // Catalogue files are cleaned up only in standalone use. For layers, the sandwich
                // object owns them and ImportSandwich disposes it.
                if (sandwichDoc == null)
                {
                    material.ClearMess();
                    material.DeleteXmlFile();
                }
            }
            // rvtMat is still null when creation threw before it was assigned, giving
            // InvalidElementId to the caller.
            return rvtMat != null ? rvtMat.Id : ElementId.InvalidElementId;
        }

        /// <summary>
        /// Resolves the appearance, cut pattern, surface pattern and thermal/structural assets
        /// first, each of which may open a source file or create elements in its own transaction.
        /// It then applies them all to the material in one final transaction. An Id greater than
        /// zero on an appearance or pattern means ImportItemFromFile has already placed it in the
        /// target, and the id is used directly.
        /// </summary>
        private void SetMaterialProperties(Material material, Autodesk.Revit.DB.Material importedMaterial, Document targetDoc, ref Document appearanceDoc, ref Document cutFillDoc, ref Document surfaceFillDoc, Document sandwichDoc = null)
        {
            ElementId appearanceAssetId = ElementId.InvalidElementId;
            if (material.Appearance != null)
            {
                if (material.Appearance.Id > 0)
                    appearanceAssetId = new ElementId(material.Appearance.Id);
                else
                    appearanceAssetId = GetRenderAppearance(targetDoc, ref appearanceDoc, material.Appearance);
            }

            ElementId cutFillId = ElementId.InvalidElementId;
            if (material.CutPattern != null)
            {
                if (material.CutPattern.Id > 0)
                    cutFillId = new ElementId(material.CutPattern.Id);
                else
                    cutFillId = GetFillPattern(targetDoc, ref cutFillDoc, material.CutPattern);
            }

            ElementId surfaceFillId = ElementId.InvalidElementId;
            if (material.SurfacePattern != null)
            {
                if (material.SurfacePattern.Id > 0)
                    surfaceFillId = new ElementId(material.SurfacePattern.Id);
                else
                    surfaceFillId = GetFillPattern(targetDoc, ref surfaceFillDoc, material.SurfacePattern);
            }

            // Thermal and structural assets are reused by name if the target already has them,
            // otherwise created from the catalogue values.
            PropertySetElement thermalProperties = material.ThermalProperties != null ? GetThermalProperties(targetDoc, material.ThermalProperties, material) : null;

            PropertySetElement structuralProperties = material.StructuralProperties != null ? GetStructuralProperties(targetDoc, material.StructuralProperties, material) : null;

            #region BIM360 Custom Properties: SolveRia User Data
            if (material.UserData != null)
            {
                // The property-set collection is disposable, so it is released as soon as the
                // properties have been written.
                using (MelroBex.UserData.SolveriaPropertySets psets = material.UserData.GetPropertySets())
                {
                    if (psets.Count() > 0)
                    {
                        ImportPsetProperties(targetDoc, importedMaterial, psets, true);
                    }
                }
            }
            #endregion

            // Shared catalogue parameters are added only in standalone imports, not to materials
            // built inside the sandwich document.
            if (sandwichDoc == null && material.Parameters.Count > 0)
            {
                SetParameters(targetDoc, material, importedMaterial.Id);
            }

            // Only valid ids are assigned, so a missing appearance or pattern leaves the
            // material's current setting in place.
            using (Transaction tr = new Transaction(targetDoc))
            {
                tr.Start("SolveRia - setting up material parameters");
                if (appearanceAssetId != ElementId.InvalidElementId)
                    importedMaterial.AppearanceAssetId = appearanceAssetId;
                if (cutFillId != ElementId.InvalidElementId)
                    importedMaterial.CutForegroundPatternId = cutFillId;
                if (surfaceFillId != ElementId.InvalidElementId)
                    importedMaterial.SurfaceForegroundPatternId = surfaceFillId;
                if (thermalProperties != null)
                    importedMaterial.SetMaterialAspectByPropertySet(MaterialAspect.Thermal, thermalProperties.Id);
                if (structuralProperties != null)
                    importedMaterial.SetMaterialAspectByPropertySet(MaterialAspect.Structural, structuralProperties.Id);
                SetMaterialParameters(material, importedMaterial);
                if (material.BuildInParams != null)
                    SetBuildInParameters(importedMaterial, material.BuildInParams);

                tr.Commit();
            }
        }

        /// <summary>
        /// Writes property-set values onto an element in one transaction. A value goes first to a
        /// built-in parameter when RvtParam names one. It then goes to a shared parameter
        /// identified by the entry's GUID, which is bound to the element's category on the fly when
        /// missing. An entry already written to a built-in parameter stops there unless
        /// RvtCreateParam asks for the shared parameter as well.
        /// </summary>
        public void ImportPsetProperties(Document targetDoc, Element importedElement, MelroBex.UserData.SolveriaPropertySets psets, bool isInstance)
        {
            ForgeTypeId forgeParamType = SpecTypeId.String.Text;
            BuiltInParameterGroup builtInParamGroup = BuiltInParameterGroup.PG_DATA;
            using (Transaction tr = new Transaction(targetDoc))
            {
                tr.Start("SolveRia - Adding Pset Properties");
                foreach (var pset in psets)
                {
                    foreach (var param in pset)
                    {
                        bool setValue = false;
                        if (!string.IsNullOrEmpty(param.RvtParam))
                        {
                            // The name must parse and also be a defined member, so numeric strings
                            // outside the enumeration are rejected.
                            bool isBuiltIn = Enum.TryParse<BuiltInParameter>(param.RvtParam, out BuiltInParameter builtInParam) && Enum.IsDefined(typeof(BuiltInParameter), builtInParam);
                            if (isBuiltIn)
                            {
                                Parameter rvtParam = importedElement.get_Parameter(builtInParam);
                                if (rvtParam != null)
                                {
                                    SetParamValue(rvtParam, param.Value, -2);
                                    setValue = true;
                                }
                            }
                        }

                        // A built-in write counts only when the element has that parameter;
                        // otherwise the entry falls through to shared-parameter handling.
                        if (setValue && param.RvtCreateParam == false)
                        {
                            continue;
                        }

                        // Each entry's own instance flag replaces the caller's argument for this
                        // and all later entries.
                        isInstance = param.IsInstance;

                        // The group and data type are carried across loop iterations. An entry
                        // with an unparseable group or type reuses the last valid one, starting
                        // from the data group and text.
                        bool succGroup = Enum.TryParse<BuiltInParameterGroup>(param.RvtParamGroup, out BuiltInParameterGroup paramGroup) && Enum.IsDefined(typeof(BuiltInParameterGroup), paramGroup);
                        if (succGroup)
                        {
                            builtInParamGroup = paramGroup;
                        }

                        bool succType = Int32.TryParse(param.RvtParameterType, out int paramType);
                        if (succType)
                        {
                            forgeParamType = ImportCommon.GetForgeParameter(paramType);
                        }

                        // The GUID must be a valid GUID string, or the constructor throws and the
                        // whole transaction is abandoned.
                        var rvtparam = importedElement.get_Parameter(new Guid(param.Guid));
                        System.Diagnostics.Trace.WriteLine(param.Name);
                        if (rvtparam == null)
                        {
                            string name = param.Name;
                            if (!name.StartsWith(" "))
                                name = " " + param.Name;

                            string desc = param.Description;
                            if (param.Description == null)
                                desc = string.Empty;

                            // The definition is bound under param.Name; the space-prefixed name
                            // and description computed just above are only partly used, since the
                            // description is passed and the prefixed name is not.
                            ParameterImporter.AddDefinitionToProject(targetDoc, importedElement.Category, param.Name, param.Guid, desc, forgeParamType, isInstance, builtInParamGroup, false);
                            rvtparam = importedElement.get_Parameter(new Guid(param.Guid));
                        }
                        if (rvtparam != null && !rvtparam.IsReadOnly)
                        {
                            SetParamValue(rvtparam, param.Value, -2);
                        }
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Collects product properties from a remote product service as a list of shared instance
        /// parameters. It logs in to obtain a token, reads the product's uses and then its
        /// categories. Each measure of each property becomes one text-typed parameter in the
        /// model-properties group.
        /// </summary>
        private List<Solveria.Common.Objects.Parameter> GetGoBimParams()
        {
            var url = "https://api.gobim.com";
            string token = null;
            using (var wc = new System.Net.WebClient() { Encoding = Encoding.UTF8 })
            {
                wc.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json");
                // the GoBim account is read from the core's config (keys gobim_username, gobim_password)
                var config = new MelroBex.Config();
                token = wc.UploadString(url + "/accounts/login", "POST", Newtonsoft.Json.JsonConvert.SerializeObject(new { username = config.GetProperty("gobim_username"), password = config.GetProperty("gobim_password") }));
                // The login response is a JSON string, so the surrounding quotes are stripped to
                // get the bare token.
                token = token.Trim(new char[] { '\"' });
            }
            var kbsParams = new List<Solveria.Common.Objects.Parameter>();
            if (!string.IsNullOrEmpty(token))
            {
                var language = "en";
                var id = "13845152";

                string urlUses = $"https://api.gobim.com/products/getuses?id={id}&language={language}";
                dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject(GetResponse(urlUses, token));

                string uses = string.Empty;
                // The use ids are joined into a comma-separated list; for example, ids 4 and 7
                // give "4,7".
                foreach (var use in result)
                {
                    uses += use.Id + ",";
                }
                uses = uses.TrimEnd(',');

                string urlProduct = $"{url}/Products/GetProduct/{id}";
                dynamic res = Newtonsoft.Json.JsonConvert.DeserializeObject(GetResponse(urlProduct, token));

                foreach (var category in res.Categories)
                {
                    foreach (var param in category.Properties)
                    {
                        foreach (var measure in param.Measures)
                        {
                            var newParam = new Solveria.Common.Objects.Parameter();
                            newParam.Name = measure.Description;
                            newParam.Value = measure.Value;
                            newParam.IsShared = true;
                            newParam.IsInstance = true;
                            newParam.Group = (int)BuiltInParameterGroup.PG_ADSK_MODEL_PROPERTIES;
                            // A fresh random GUID is generated for every parameter, so the same
                            // property gets a different GUID on each call.
                            newParam.Guid = Guid.NewGuid().ToString();
                            newParam.IsIfc = false;
                            newParam.ParameterType = 1;
                            newParam.Units = -1;
                            kbsParams.Add(newParam);
                        }
                    }
                }
                
            }
            // Measures with the same description collapse to the first one, in the order the
            // service returned them.
            return kbsParams.GroupBy(x => x.Name).Select(g => g.First()).ToList();
        }

        /// <summary>
        /// Performs an authenticated GET request, sending the token in a custom "Token" header, and
        /// returns the body as a UTF-8 string.
        /// </summary>
        private string GetResponse(string url, string token)
        {
            using (var wc = new System.Net.WebClient() { Encoding = Encoding.UTF8 })
            {
                wc.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json");
                wc.Headers.Add("Token", token);
                return wc.DownloadString(url);
            }
        }

        /// <summary>
        /// Returns the id of a fill pattern in the target, reusing one with the same name or
        /// copying it from its source project file. The opened source document is handed back
        /// through fillDoc so that the caller closes it. A missing file or a missing pattern in
        /// that file throws.
        /// </summary>
        private ElementId GetFillPattern(Document targetDoc, ref Document fillDoc, BaseRevitNameable pattern)
        {
            var fillPattern = FindElementByName<FillPatternElement>(targetDoc, pattern.Name);
            if (fillPattern == null)
            {
                string patternFile = pattern.GetFile();
                if (!File.Exists(patternFile))
                    throw new Exception(string.Format("{0}:\n {1}", LocalizedStrings.ErrProjectNotFound, patternFile));
                fillDoc = uiApp.Application.OpenDocumentFile(patternFile);
                fillPattern = FindElementByName<FillPatternElement>(fillDoc, pattern.Placeholder ?? pattern.Name);
                if (fillPattern == null)
                    throw new Exception(string.Format("{0}:\n {1}", LocalizedStrings.ErrFillNotFound, pattern.Name));

                ICollection<ElementId> elements = new List<ElementId> { fillPattern.Id };
                ICollection<ElementId> newElements = CopyElements(fillDoc, targetDoc, elements);
                var newId = newElements.FirstOrDefault();
                // A pattern stored under a placeholder is renamed after copying so that later name
                // lookups find it in the target.
                if (newId != ElementId.InvalidElementId && pattern.Placeholder != null && pattern.Placeholder != pattern.Name)
                {
                    using (Transaction tr = new Transaction(targetDoc))
                    {
                        tr.Start("SolveRia - rename fill pattern");
                        targetDoc.GetElement(newId).Name = pattern.Name;
                        tr.Commit();
                    }
                }
                // If the copy returned nothing, this is null or InvalidElementId, and
                // SetMaterialProperties then leaves the pattern unset.
                return newId;
            }
            else
            {
                return fillPattern.Id;
            }
        }

        /// <summary>
        /// Same reuse-or-copy logic as GetFillPattern, but for render appearance assets, which are
        /// looked up by name with the asset-specific API.
        /// </summary>
        private ElementId GetRenderAppearance(Document targetDoc, ref Document appearanceDoc, BaseRevitNameable appearance)
        {
            AppearanceAssetElement appearanceAsset = AppearanceAssetElement.GetAppearanceAssetElementByName(targetDoc, appearance.Name);
            if (appearanceAsset == null)
            {
                // An appearance without a source file cannot be copied and yields
                // InvalidElementId, so the material keeps its default appearance.
                if (appearance.File != null)
                {
                    string appFile = appearance.GetFile();
                    if (!File.Exists(appFile))
                        throw new Exception(string.Format("{0}:\n {1}", LocalizedStrings.ErrProjectNotFound, appFile));
                    appearanceDoc = uiApp.Application.OpenDocumentFile(appFile);
                    appearanceAsset = AppearanceAssetElement.GetAppearanceAssetElementByName(appearanceDoc, appearance.Placeholder ?? appearance.Name);
                    if (appearanceAsset == null)
                        throw new Exception(string.Format("{0}:\n {1}", LocalizedStrings.ErrMaterialNotFound, appearance.Name));

                    ICollection<ElementId> elements = new List<ElementId> { appearanceAsset.Id };
                    ICollection<ElementId> newElements = CopyElements(appearanceDoc, targetDoc, elements);
                    var newId = newElements.FirstOrDefault();
                    if (newId != ElementId.InvalidElementId && appearance.Placeholder != null && appearance.Placeholder != appearance.Name)
                    {
                        using (Transaction tr = new Transaction(targetDoc))
                        {
                            tr.Start("SolveRia - rename fill pattern");
                            targetDoc.GetElement(newId).Name = appearance.Name;
                            tr.Commit();
                        }
                    }
                    return newId;
                }
                else
                {
                    return ElementId.InvalidElementId;
                }
            }
            else
            {
                return appearanceAsset.Id;
            }
        }

        /// <summary>
        /// Reuses a property set with the thermal asset's name, or creates a solid thermal asset
        /// from the catalogue values. The new property set also receives the material's
        /// description, manufacturer and URL, plus any extra built-in parameters.
        /// </summary>
        private PropertySetElement GetThermalProperties(Document targetDoc, Solveria.Common.Objects.ThermalProperties thermalProperties, Material material)
        {
            PropertySetElement thermalPropSet = FindElementByName<PropertySetElement>(targetDoc, thermalProperties.Name);
            if (thermalPropSet == null)
            {
                ThermalAsset thermalProps = new ThermalAsset(thermalProperties.Name, ThermalMaterialType.Solid);
                thermalProps.Behavior = (StructuralBehavior)thermalProperties.StructuralBehavior;
                // Zero is treated as "not given": the asset keeps its default, and non-zero values
                // are converted from SI units to Revit internal units.
                if (thermalProperties.ThermalConductivity != 0)
                    thermalProps.ThermalConductivity = UnitUtils.ConvertToInternalUnits(thermalProperties.ThermalConductivity, UnitTypeId.WattsPerMeterKelvin);
                if (thermalProperties.Density != 0)
                    thermalProps.Density = UnitUtils.ConvertToInternalUnits(thermalProperties.Density, UnitTypeId.KilogramsPerCubicMeter);
                if (thermalProperties.SpecificHeat != 0)
                    thermalProps.SpecificHeat = UnitUtils.ConvertToInternalUnits(thermalProperties.SpecificHeat, UnitTypeId.JoulesPerKilogramDegreeCelsius);
                thermalProps.TransmitsLight = thermalProperties.TransmitsLight;

                using (Transaction tr = new Transaction(targetDoc))
                {
                    tr.Start("SolveRia - setting up material thermal properties");
                    thermalPropSet = PropertySetElement.Create(targetDoc, thermalProps);
                    thermalPropSet.get_Parameter(BuiltInParameter.PROPERTY_DESCRIPTION_PARAM).Set(material.Description);
                    thermalPropSet.get_Parameter(BuiltInParameter.PROPERTY_MANUFACTURER_PARAM).Set(material.Manufacturer);
                    thermalPropSet.get_Parameter(BuiltInParameter.PROPERTY_URL_PARAM).Set(material.Url);
                    if (thermalProperties.BuildInParams != null)
                        SetBuildInParameters(thermalPropSet, thermalProperties.BuildInParams);
                    tr.Commit();
                }
            }
            return thermalPropSet;
        }

        private PropertySetElement GetStructuralProperties(Document targetDoc, StructuralProperties structuralProperties, Material material)
        {
            PropertySetElement structPropSet = FindElementByName<PropertySetElement>(targetDoc, structuralProperties.Name);
            if (structPropSet == null)
            {
                // An asset class of zero falls back to the basic class; any other number is cast
                // directly to the enumeration.
                StructuralAsset strucProps = new StructuralAsset(structuralProperties.Name, structuralProperties.StructuralAssetClass != 0 ? (StructuralAssetClass)structuralProperties.StructuralAssetClass : StructuralAssetClass.Basic);
                strucProps.Behavior = (StructuralBehavior)structuralProperties.Behavior;
                if (structuralProperties.Density != 0)
                    strucProps.Density = UnitUtils.ConvertToInternalUnits(structuralProperties.Density, UnitTypeId.KilogramsPerCubicMeter);

                using (Transaction tr = new Transaction(targetDoc))
                {
                    // Only density among the physical values is taken from the catalogue;
                    // behaviour and class are cast from stored integers.
                    tr.Start("SolveRia - setting up material thermal properties");
                    structPropSet = PropertySetElement.Create(targetDoc, strucProps);
                    structPropSet.get_Parameter(BuiltInParameter.PROPERTY_DESCRIPTION_PARAM).Set(material.Description);
                    structPropSet.get_Parameter(BuiltInParameter.PROPERTY_MANUFACTURER_PARAM).Set(material.Manufacturer);
                    structPropSet.get_Parameter(BuiltInParameter.PROPERTY_URL_PARAM).Set(material.Url);
                    if (structuralProperties.BuildInParams != null)
                        SetBuildInParameters(structPropSet, structuralProperties.BuildInParams);
                    tr.Commit();
                }
            }
            return structPropSet;
        }

        /// <summary>
        /// Sets built-in parameters listed by their enumeration value. Parameters the element does
        /// not have are skipped. The caller must hold an open transaction.
        /// </summary>
        private void SetBuildInParameters(Element element, IEnumerable<BuildInParam> buildInParams)
        {
            foreach (var param in buildInParams)
            {
                Parameter rvtParam = element.get_Parameter((BuiltInParameter)param.Definition);
                if (rvtParam != null)
                {
                    // A unit code other than -1 means the value is a number in that unit. It is
                    // parsed with the invariant culture (a dot decimal) and converted to internal
                    // units; otherwise the raw string is set.
                    if (param.Unit != -1)
                        rvtParam.Set(UnitUtils.ConvertToInternalUnits(double.Parse(param.Value, CultureInfo.InvariantCulture), ImportCommon.GetForgeUnits(param.Unit)));
                    else
                        rvtParam.Set(param.Value);
                }
            }
        }

        /// <summary>
        /// Applies name, class, transparency, colours and descriptive built-in parameters inside
        /// the caller's transaction. Missing pattern colours fall back to the add-in's configured
        /// default cut and surface colours.
        /// </summary>
        private void SetMaterialParameters(Material material, Autodesk.Revit.DB.Material importedMat)
        {
            importedMat.Name = material.Name;
            if (!string.IsNullOrEmpty(material.Class))
            {
                importedMat.MaterialCategory = material.Class;
                importedMat.MaterialClass = material.Class;
            }
            importedMat.Transparency = material.Transparency;
            if (material.Color != null)
                importedMat.Color = material.Color.GetRvtColor();
            if (material.CutPatternColor == null)
                importedMat.CutForegroundPatternColor = GetRvtColor(TalriTor.Properties.Settings.Default.FillCutColor);
            else
                importedMat.CutForegroundPatternColor = material.CutPatternColor.GetRvtColor();
            if (material.SurfacePatternColor == null)
                importedMat.SurfaceForegroundPatternColor = GetRvtColor(TalriTor.Properties.Settings.Default.FillSurfaceColor);
            else
                importedMat.SurfaceForegroundPatternColor = material.SurfacePatternColor.GetRvtColor();

            #region Type Parameters
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(material.Description);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(material.Comments);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(material.Manufacturer);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(material.Model);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(material.Url);
            if (!string.IsNullOrEmpty(material.Cost))
                importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(material.Cost);
            #endregion
        }

        /// <summary>
        /// Drops the alpha channel, since the Revit colour holds only red, green and blue.
        /// </summary>
        private Autodesk.Revit.DB.Color GetRvtColor(System.Drawing.Color winColor)
        {
            return new Autodesk.Revit.DB.Color(winColor.R, winColor.G, winColor.B);
        }

        /// <summary>
        /// Copies the descriptive built-in parameters and the colour from one material to another,
        /// reading each value as a string.
        /// </summary>
        private void UpdateMaterialParameters(Autodesk.Revit.DB.Material existingMat, Autodesk.Revit.DB.Material importedMat)
        {
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).AsString());
            existingMat.Color = importedMat.Color;
        }
        #endregion

        #region Sandwich
        /// <summary>
        /// Builds a layered wall, floor, roof or ceiling type and copies it into the active
        /// project. A throwaway project is created from the sandwich template, layer appearances
        /// and patterns are preloaded from their source files, and each layer's material is created
        /// there. The layers are assembled into a validated layer structure, a template type is
        /// duplicated with that structure, and the result is copied over. Shared parameters, user
        /// data and info are then attached to the copied type.
        /// </summary>
        public void ImportSandwich(Sandwich sandwich)
        {
            // The progress range covers one step for preloading files, one per layer and one for
            // creating the type.
            ProgressForm progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleGenerateSandwich}... {sandwich.Name}", sandwich.Layers.Count + 2);
            Document uiDoc = uiApp.ActiveUIDocument.Document;
            Document sandwichDoc = null;
            try
            {
                sandwichDoc = uiApp.Application.NewProjectDocument(Solveria.Common.Settings.RvtSandwich);
                foreach (var file in sandwich.Files)
                {
                    Document fileDoc = uiApp.Application.OpenDocumentFile(file.GetFile());
                    // Every file is opened once, and each layer's items are checked against it.
                    // ImportItemFromFile only acts on items that belong to the currently open
                    // file.
                    foreach (var layer in sandwich.Layers)
                    {
                        ImportItemFromFile<AppearanceAssetElement>(fileDoc, sandwichDoc, file.Id, layer.Material.Appearance);
                        ImportItemFromFile<FillPatternElement>(fileDoc, sandwichDoc, file.Id, layer.Material.CutPattern);
                        ImportItemFromFile<FillPatternElement>(fileDoc, sandwichDoc, file.Id, layer.Material.SurfacePattern);
                    }
                    fileDoc.Close(false);
                }
                progress.Increment(1);

                // Layers are sorted by their Order value, which becomes the exterior-to-interior
                // order of the structure.
                var layers = sandwich.Layers.OrderBy(x => x.Order).ToList();
                var rvtLayers = new List<CompoundStructureLayer>();
                foreach (var layer in layers)
                {
                    ElementId materialId = ImportMaterial(layer.Material, sandwichDoc);
                    // Priority 0 marks a membrane layer with zero width. Other layers are at least
                    // minThickness. For example, a 0.5 mm layer becomes 0.8 mm, which is then
                    // converted from millimetres to internal units. The priority number is cast
                    // directly to the layer function.
                    double width = layer.Priority == 0 ? 0 : UnitUtils.ConvertToInternalUnits(Math.Max(layer.Width, minThickness), UnitTypeId.Millimeters);
                    rvtLayers.Add(new CompoundStructureLayer(width, layer.Priority == 0 ? MaterialFunctionAssignment.Membrane : (MaterialFunctionAssignment)layer.Priority, materialId));
                    progress.Increment(1);
                }
                CompoundStructure structure = CompoundStructure.CreateSimpleCompoundStructure(rvtLayers);
                // Shell layer counts come from the first and last core layer. For example, with
                // five layers and the core at indices 1 to 3, the structure has 1 exterior and 5 -
                // 1 - 3 = 1 interior shell layer. Without any core layer, the defaults are kept.
                int firstCore = layers.FindIndex(x => x.IsCore), lastCore = layers.FindLastIndex(x => x.IsCore);
                if (firstCore >= 0)
                {
                    structure.SetNumberOfShellLayers(ShellLayerType.Exterior, firstCore);
                    structure.SetNumberOfShellLayers(ShellLayerType.Interior, layers.Count - 1 - lastCore);
                }
                for (int i = 0; i < layers.Count; i++)
                    structure.SetParticipatesInWrapping(i, layers[i].IsWrapping);
                // Validation runs before any type is created, so an invalid structure throws, and
                // neither document gets a new type.
                ValidateSandwich(sandwichDoc, structure);

                ElementId newId;
                // Any sandwich type other than floor, roof or ceiling is built as a wall type.
                switch (sandwich.SandwichType)
                {
                    case SandwichType.Floor: newId = CreateSandwich<FloorType>(sandwichDoc, uiDoc, sandwich, structure); break;
                    case SandwichType.Roof: newId = CreateSandwich<RoofType>(sandwichDoc, uiDoc, sandwich, structure); break;
                    case SandwichType.Ceiling: newId = CreateSandwich<CeilingType>(sandwichDoc, uiDoc, sandwich, structure); break;
                    default: newId = CreateSandwich<WallType>(sandwichDoc, uiDoc, sandwich, structure); break;
                }
                progress.Increment(1);

                Element newSandwich = uiDoc.GetElement(newId);
                if (sandwich.Parameters.Count > 0)
                    SetParameters(uiDoc, sandwich, newId);
                // The user data is stored on the type, and its property sets are written as
                // type-level parameters.
                if (sandwich.UserData != null)
                {
                    new UserDataStorage(uiDoc).WriteData(newSandwich, sandwich.UserData.ToString());
                    using (MelroBex.UserData.SolveriaPropertySets psets = sandwich.UserData.GetPropertySets())
                    {
                        if (psets.Count() > 0)
                            ImportPsetProperties(uiDoc, newSandwich, psets, false);
                    }
                }
                if (!string.IsNullOrEmpty(sandwich.Guid))
                    infoGenerator.AddInfo(newSandwich, sandwich.Guid, uiDoc, "sandwich");

                progress.CloseForm();
                ShowInfoDialog(LocalizedStrings.MsgCreatedSandwich, newSandwich.Name);
            }
            catch (Exception ex)
            {
                progress.CloseForm();
                ShowErrorMsg(string.Format("{0}:\n {1}", LocalizedStrings.ErrSandwichNotImported, ex.Message));
            }
            finally
            {
                // The template project holds the preloaded materials and the source type and is
                // closed without saving. The sandwich object is disposed on every path.
                progress.CloseForm();
                if (sandwichDoc != null)
                    sandwichDoc.Close(false);
                sandwich.Dispose();
            }
        }

        /// <summary>
        /// Duplicates the first type of kind T found in the sandwich template, names it uniquely
        /// against the target project, gives it the layer structure and metadata, then copies it to
        /// the target. The returned id is that of the copy in the target.
        /// </summary>
        private ElementId CreateSandwich<T>(Document sandwichDoc, Document targetDoc, Sandwich sandwich, CompoundStructure structure) where T : HostObjAttributes
        {
            T newSandwich;
            using (Transaction tr = new Transaction(sandwichDoc))
            {
                tr.Start("SolveRia - create sandwich");
                // The name is checked against the target document, not the template, because the
                // type will live in the target and its name must not collide there.
                newSandwich = FindFirstElement<T>(sandwichDoc).Duplicate(GetUniqueNameForSandwich<T>(targetDoc, sandwich.Name, 0)) as T;
                newSandwich.SetCompoundStructure(structure);
                SetSandwichParameters(sandwich, newSandwich);
                tr.Commit();
            }
            return CopyElement(sandwichDoc, targetDoc, newSandwich.Id);
        }

        /// <summary>
        /// Writes the descriptive built-in parameters of the type; cost is written only when not
        /// empty. The caller must hold a transaction on the type's document.
        /// </summary>
        private void SetSandwichParameters<T>(Sandwich sandwich, T newSandwich) where T : HostObjAttributes
        {
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(sandwich.Description);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).Set(sandwich.Comments);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(sandwich.Manufacturer);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(sandwich.Model);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(sandwich.Url);
            if (!string.IsNullOrEmpty(sandwich.Cost))
                newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(sandwich.Cost);
        }
        #endregion

        #region Family
        /// <summary>
        /// Loads a catalogue family into the active project and optionally copies a material from a
        /// project file into it, assigning that material to a named type parameter. After the load,
        /// it lets the user keep only some types from a type catalogue, removes unused types that
        /// were not chosen, and offers placement. The family's files are deleted whether or not
        /// loading succeeds.
        /// </summary>
        public void ImportFamily(Solveria.Common.Objects.Family family)
        {
            ProgressForm progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportFamily}... {family.Name}", 3);
            Document uiDoc = uiApp.ActiveUIDocument.Document;
            Document materialDoc = null;
            Autodesk.Revit.DB.Family revitFamily = null;
            try
            {
                progress.Increment(1);

                using (Transaction tx = new Transaction(uiDoc))
                {
                    tx.Start("SolveRia - family importer");
                    FamilyLoadOption flo = new FamilyLoadOption();
                    // When the family is already in the project, the out family can come back
                    // null, so it is then looked up by its family name.
                    uiDoc.LoadFamily(family.GetFile(), flo, out revitFamily);
                    if (revitFamily == null)
                    {
                        revitFamily = FindElementByName<Autodesk.Revit.DB.Family>(uiDoc, family.GetFamilyName());
                    }
                    progress.Increment(1);
                    // The material is copied inside the same transaction as the family load, so
                    // the load and material assignment commit or roll back together.
                    if (family.Material != null && revitFamily != null)
                    {
                        if (!File.Exists(family.Material.GetFile()))
                            throw new Exception(string.Format("{0}:\n {1}", LocalizedStrings.ErrProjectNotFound, family.Material.GetFile()));
                        materialDoc = uiApp.Application.OpenDocumentFile(family.Material.GetFile());
                        Autodesk.Revit.DB.Material mat;
                        mat = FindElementByName<Autodesk.Revit.DB.Material>(materialDoc, family.Material.Name);
                        if (mat != null)
                        {
                            CopyPasteOptions copyPasteOptions = new CopyPasteOptions();
                            copyPasteOptions.SetDuplicateTypeNamesHandler(new TransferHandler());
                            var copiedMat = ElementTransformUtils.CopyElements(materialDoc, new ElementId[] { mat.Id }, uiDoc, null, copyPasteOptions);
                            if (!string.IsNullOrEmpty(family.MaterialParameter) && copiedMat.Count > 0)
                            {
                                foreach (ElementId symbolId in revitFamily.GetFamilySymbolIds())
                                {
                                    FamilySymbol familySymbol = uiDoc.GetElement(symbolId) as FamilySymbol;
                                    Parameter materialParameter = familySymbol.LookupParameter(family.MaterialParameter);
                                    if (materialParameter != null)
                                    {
                                        // The first copied material id is assigned to the named
                                        // parameter on every type of the family that has it.
                                        materialParameter.Set(copiedMat.FirstOrDefault());
                                    }
                                }
                            }
                        }
                    }
                    
                    tx.Commit();
                }
                progress.Increment(1);
            }
            catch (Exception ex)
            {
                // After any error, the family is treated as not imported, so the steps after the
                // try block are skipped.
                revitFamily = null;
                ShowErrorMsg(ex.Message);
            }
            finally
            {
                if (materialDoc != null)
                    materialDoc.Close(false);
                if (progress != null)
                    progress.CloseForm();
                family.DeleteXmlFile();
            }

            if (revitFamily != null)
            {
                if (!string.IsNullOrEmpty(family.Guid))
                {
                    infoGenerator.AddInfo(revitFamily, family.Guid, uiDoc, "object");
                }

                List<string> types = new List<string>();
                IEnumerable<FamilySymbol> symbols = GetSymbols(revitFamily, uiDoc);

                #region Insert Single
                // With an explicit list of types, those names are kept as selected, and no prompt
                // or deletion happens.
                if (family.Symbols != null)
                {
                    foreach (string sym in family.Symbols)
                    {
                        types.Add(sym);
                    }
                }
                else if (family.Txt != null)
                {
                    // With a type catalogue, the user picks types in a form; cancelling leaves the
                    // selection empty.
                    TypeForm form = new TypeForm(family.GetTxt(), symbols);
                    var result = form.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        if (form.SelectedSymbols != null && form.SelectedSymbols.Count() > 0)
                        {
                            foreach (var sym in form.SelectedSymbols)
                            {
                                types.Add(sym.Name);
                            }
                        }
                    }
                    #region Deleting the unselected families
                    // Types that were not chosen are deleted only when no instance uses them, so
                    // types already placed in the project are kept.
                    try
                    {
                        using (Transaction tr = new Transaction(uiDoc))
                        {
                            tr.Start("SolveRia - deleting unselected types");
                            foreach (var type in symbols)
                            {
                                if (HasNoInstances(type, uiDoc) && !types.Contains(type.Name))
                                {
                                    uiDoc.Delete(type.Id);
                                }
                            }
                            tr.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowErrorMsg(ex.Message);
                    }
                    #endregion
                }
                #endregion

                // Placement is offered only when the types were not given explicitly, and the
                // first type of the family is used.
                if (family.Symbols == null)
                {
                    PromptForFamily(symbols.FirstOrDefault(), family.Name);
                }

                CleanTypeCatalogMess();
            }
        }

        /// <summary>
        /// Depending on the ObjectInsert setting, this either starts placing the type (ignoring any
        /// failure) or shows a created message and reopens the catalogue.
        /// </summary>
        private void PromptForFamily(FamilySymbol symbol, string familyName)
        {
            if (TalriTor.Properties.Settings.Default.ObjectInsert)
            {
                if (symbol != null)
                {
                    try
                    {
                        uiApp.ActiveUIDocument.PostRequestForElementTypePlacement(symbol);
                    }
                    catch
                    { }
                }
            }
            else
            {
                ShowInfoDialog(LocalizedStrings.MsgCreatedFamily, familyName);
                App.mainApp.ShowCatalogue();
            }
        }

        /// <summary>
        /// Lazily resolves each type id of the family to its type element in the given document.
        /// </summary>
        private IEnumerable<FamilySymbol> GetSymbols(Autodesk.Revit.DB.Family family, Document doc)
        {
            var elIds = family.GetFamilySymbolIds();
            foreach (var id in elIds)
            {
                yield return doc.GetElement(id) as FamilySymbol;
            }
        }

        /// <summary>
        /// Counts placed instances whose family and type names both match; name matching means a
        /// same-named type in another family with the same family name also counts.
        /// </summary>
        private bool HasNoInstances(FamilySymbol symbol, Document doc)
        {
            var instances = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x => x.Symbol.Family.Name == symbol.Family.Name && x.Symbol.Name == symbol.Name);
            return instances == null || instances.Count() == 0;
        }

        /// <summary>
        /// Deletes files in the family download directory whose names end in neither .rfa nor .txt,
        /// leaving families and type catalogues in place. Files that cannot be deleted are skipped
        /// silently.
        /// </summary>
        private void CleanTypeCatalogMess()
        {
            var messy = Directory.EnumerateFiles(RevitAddon.Instance.RfaDir).Where(x => !x.EndsWith(".rfa") && !x.EndsWith(".txt"));
            foreach (var mess in messy)
            {
                try
                {
                    File.Delete(mess);
                }
                catch
                { }
            }
        }
        #endregion
    }
}
