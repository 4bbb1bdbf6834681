/*
 * Brings catalog items into the active Revit project: materials built from their appearance,
 * fill-pattern, thermal and structural parts, material palettes, loadable families, and detail
 * components made from DWG drawings. Each import opens its source project or template as a
 * separate document. It copies or creates elements in the target inside short transactions, sets
 * built-in and shared parameters, and then closes the source documents and deletes the downloaded
 * files in a finally block. Helper lookups find elements by exact name, and a placeholder name
 * lets an element stored under one name in a source file arrive under the catalog name in the
 * target. ImportPalette, ImportMaterial, ImportFamily and GenerateDetail catch their errors and
 * show them to the user rather than throw. Dispose releases the lazily created parameter importer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.ApplicationServices;
using System.Globalization;
using Solveria.Common;
using Solveria.Common.Extensions;
using Solveria.Common.Objects;
using Solveria.Catalogues.Objects;
using TalriTor.Common.CollectorFilters;
using TalriTor.Common.Exceptions;
using TalriTor.Common.Failures;

namespace TalriTor.Common
{
    /// <summary>
    /// One instance is bound to a single UIApplication, and every import that is not handed a
    /// document works on that application's active document at call time.
    /// </summary>
    public class ElementImporter : IDisposable
    {
        #region Members
        private UIApplication uiApp;
        /// <summary>
        /// Records catalog GUIDs on imported materials and families through AddInfo.
        /// </summary>
        private InfoGenerator infoGenerator;
        private double minThickness;
        /// <summary>
        /// Backing field for the lazy ParameterImporter property; it stays null until a shared
        /// parameter definition must be bound, and Dispose releases it only if it was created.
        /// </summary>
        private Solveria.Common.ParameterImporter paramImporter;

        private Solveria.Common.ParameterImporter ParameterImporter
        {
            get
            {
                // Created on first access, so the importer is only built when a shared parameter
                // actually has to be added to the project.
                if (paramImporter == null)
                {
                    paramImporter = new Solveria.Common.ParameterImporter(uiApp);
                }
                return paramImporter;
            }
        }
        #endregion

        #region Constructor
        public ElementImporter(UIApplication uiApp)
        {
            this.uiApp = uiApp;
            minThickness = 0.8;
            infoGenerator = new InfoGenerator();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Resolves a catalog item's element id in the target, but only for items whose RvtFile
        /// equals fileId, so items belonging to other source files are left untouched. An element
        /// already named element.Name in the target is reused. Otherwise the source element named
        /// Placeholder, or Name when there is no placeholder, is copied in and renamed in the
        /// target when the two names differ. The result is written back to element.Id; when neither
        /// lookup finds anything, element.Id keeps its previous value.
        /// </summary>
        private void ImportItemFromFile<T>(Document sourceDoc, Document targetDoc, int fileId, BaseRevitNameable element) where T : Element
        {
            if (element != null && element.RvtFile == fileId)
            {
                T elem = FindElementByName<T>(targetDoc, element.Name);
                if (elem != null)
                {
                    element.Id = elem.Id.IntegerValue;
                }
                else
                {
                    Element sourceElement = FindElementByName<T>(sourceDoc, element.Placeholder ?? element.Name);
                    if (sourceElement != null)
                    {
                        Autodesk.Revit.DB.ElementId newId = CopyElement(sourceDoc, targetDoc, sourceElement.Id);
                        element.Id = newId.IntegerValue;
                        if (element.Placeholder != null && element.Placeholder != element.Name)
                        {
                            using (Transaction tr = new Transaction(targetDoc))
                            {
                                tr.Start("SolveRia - rename fill pattern");
                                targetDoc.GetElement(newId).Name = element.Name;
                                tr.Commit();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies only the shared entries of product.Parameters; non-shared ones are ignored. Each
        /// parameter is looked up by GUID. When it is absent, its definition is bound to the
        /// element's category and the lookup is repeated, so a binding that does not take effect
        /// leaves the value unset. Read-only parameters are skipped. This method opens its own
        /// transaction, so it must not be called while another transaction on targetDoc is open.
        /// </summary>
        private void SetParameters(Document targetDoc, BaseProduct product, ElementId newElementId)
        {
            using (Transaction tr = new Transaction(targetDoc))
            {
                tr.Start("SolveRia - Adding Parameters");
                Element element = targetDoc.GetElement(newElementId);
                foreach (Solveria.Common.Objects.Parameter param in product.Parameters)
                {
                    if (param.IsShared)
                    {
                        Autodesk.Revit.DB.Parameter existingParam = element.get_Parameter(new Guid(param.Guid));
                        if (existingParam == null)
                        {
                            // Binding the definition changes the element's parameter set, so the
                            // parameter has to be fetched again by GUID afterwards.
                            ParameterImporter.AddDefinitionToProject(targetDoc, element.Category, param.Name, param.Guid, string.Empty, param.ParameterType, param.IsInstance, (BuiltInParameterGroup)param.Group, param.IsIfc);
                            existingParam = element.get_Parameter(new Guid(param.Guid));
                        }

                        if (existingParam != null && !existingParam.IsReadOnly)
                        {
                            SetParamValue(existingParam, param.Value, param.Units);
                        }
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Throws when the compound structure is not valid in tempDoc. The message has one line per
        /// reported error, giving the name of the material of the layer at the error's index
        /// followed by the error kind. A valid structure returns without side effects.
        /// </summary>
        private void ValidateSandwich(Document tempDoc, CompoundStructure structure)
        {
            IDictionary<int, CompoundStructureError> structureErrors;
            IDictionary<int, int> subelementErrors;
            if (!structure.IsValid(tempDoc, out structureErrors, out subelementErrors))
            {
                IList<CompoundStructureLayer> layers = structure.GetLayers();
                StringBuilder sbError = new StringBuilder();
                foreach (KeyValuePair<int, CompoundStructureError> pair in structureErrors)
                {
                    sbError.AppendLine(string.Format("{0}: {1}", tempDoc.GetElement(layers[pair.Key].MaterialId).Name, pair.Value.ToString()));
                }
                throw new Exception(sbError.ToString());
            }
        }

        /// <summary>
        /// Writes a text value into a parameter according to its storage type. Doubles accept a
        /// comma as decimal separator because every comma becomes a dot before invariant parsing,
        /// so "2,5" gives 2.5; a value with both separators such as "1,234.5" turns into "1.234.5"
        /// and does not parse. Integers accept yes/no words in several languages compared
        /// lower-case: "Ja" becomes 1 and "Nein" becomes 0, while other non-numeric text makes
        /// Convert.ToInt32 throw. ElementId values are read as integer ids. Must run inside an open
        /// transaction.
        /// </summary>
        private void SetParamValue(Autodesk.Revit.DB.Parameter rvtParam, string value, int units)
        {
            switch (rvtParam.StorageType)
            {
                case StorageType.Double:
                    if (units != -1)
                    {
                        rvtParam.Set(Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        rvtParam.Set(Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture));
                    }
                    break;
                case StorageType.String:
                    rvtParam.Set(value);
                    break;

                case StorageType.Integer:
                    switch (value.ToLower())
                    {
                        case "ano":
                        case "yes":
                        case "ja":
                        case "oui":
                        case "si":
                        case "da":
                            value = "1";
                            break;
                        case "ne":
                        case "no":
                        case "nein":
                        case "non":
                        case "nie":
                            value = "0";
                            break;
                    }
                    rvtParam.Set(Convert.ToInt32(value));
                    break;
                case StorageType.ElementId:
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

        /// <summary>
        /// Copies the given ids from sourceDoc into targetDoc in one transaction with no transform,
        /// and returns the ids of the new elements in the target. TransferHandler decides how a
        /// copied type whose name already exists in the target is handled.
        /// </summary>
        private ICollection<ElementId> CopyElements(Document sourceDoc, Document targetDoc, ICollection<ElementId> elements)
        {
            ICollection<ElementId> ids;
            using (Transaction tran = new Transaction(targetDoc))
            {
                tran.Start("SolveRia - Elements transfer");
                CopyPasteOptions copyPasteOptions = new CopyPasteOptions();
                copyPasteOptions.SetDuplicateTypeNamesHandler(new TransferHandler());
                ids = ElementTransformUtils.CopyElements(sourceDoc, elements, targetDoc, null, copyPasteOptions);
                tran.Commit();
            }
            return ids;
        }

        /// <summary>
        /// Single-element form of CopyElements that returns the first id of the copy result.
        /// </summary>
        private Autodesk.Revit.DB.ElementId CopyElement(Document sourceDoc, Document targetDoc, Autodesk.Revit.DB.ElementId element)
        {
            Autodesk.Revit.DB.ElementId newElementId = Autodesk.Revit.DB.ElementId.InvalidElementId;
            using (Transaction tran = new Transaction(targetDoc))
            {
                tran.Start("SolveRia - Element transfer");
                CopyPasteOptions copyPasteOptions = new CopyPasteOptions();
                copyPasteOptions.SetDuplicateTypeNamesHandler(new TransferHandler());
                newElementId = ElementTransformUtils.CopyElements(sourceDoc, new Autodesk.Revit.DB.ElementId[] { element }, targetDoc, null, copyPasteOptions).FirstOrDefault();
                tran.Commit();
            }
            return newElementId;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Imports a material's palette data. If the active document has no material of that name,
        /// the material is taken from the catalog's project file by Placeholder or Name. When a
        /// placeholder is set, it is renamed together with its appearance asset and given palette
        /// properties inside the source document, and it is then copied into the target. If a
        /// material of that name already exists, the user is asked whether to overwrite its palette
        /// properties in place. In every case the source document is closed without saving, the
        /// downloaded files are deleted and the catalogue is shown again.
        /// </summary>
        public void ImportPalette(Solveria.Common.Objects.Material material)
        {
            ProgressForm progress = App.mainApp.GetProgress(string.Format("{0}... {1}", Solveria.LocalizedStrings.TitleImportMaterial, material.Name), 1);
            Document rfpDoc = null;
            Document targetDoc = this.uiApp.ActiveUIDocument.Document;
            // This name lookup decides between the import branch and the update branch below.
            Autodesk.Revit.DB.Material colorMat = FindElementByName<Autodesk.Revit.DB.Material>(targetDoc, material.Name);
            try
            {
                if (colorMat == null)
                {
                    string matPath = material.GetFile();
                    if (!File.Exists(matPath))
                    {
                        throw new Exception(string.Format("{0}:\n {1}", Solveria.LocalizedStrings.ErrProjectNotFound, matPath));
                    }
                    // The source is opened as a separate document, and the finally block closes it
                    // whether or not the import succeeded.
                    rfpDoc = uiApp.Application.OpenDocumentFile(matPath);
                    Autodesk.Revit.DB.Material label = FindElementByName<Autodesk.Revit.DB.Material>(rfpDoc, material.Placeholder ?? material.Name);
                    if (label == null)
                    {
                        throw new Exception(string.Format("{0}:\n {1}", Solveria.LocalizedStrings.ErrMaterialNotFound, material.Name));
                    }
                    else
                    {
                        progress.Increment(1);
                        if (material.Placeholder != null)
                        {
                            // The rename happens in the source document, which is closed without
                            // saving, so the file on disk stays unchanged and only the copy
                            // brought into the target carries the catalog name.
                            using (Transaction tr = new Transaction(rfpDoc))
                            {
                                tr.Start("SolveRia - material rename");
                                label.Name = material.Name;
                                Autodesk.Revit.DB.AppearanceAssetElement appearanceAsset = rfpDoc.GetElement(label.AppearanceAssetId) as Autodesk.Revit.DB.AppearanceAssetElement;
                                if (appearanceAsset != null)
                                {
                                    appearanceAsset.Name = material.Name;
                                }
                                SetMaterialPaletteProperties(material, label);
                                tr.Commit();
                            }
                        }
                        // The copy starts only after the source transaction has committed;
                        // CopyElement opens its own transaction on the target.
                        Autodesk.Revit.DB.ElementId newLabelId = CopyElement(rfpDoc, targetDoc, label.Id);
                        if (progress != null)
                        {
                            progress.CloseForm();
                        }
                        if (newLabelId != ElementId.InvalidElementId)
                        {
                            ShowInfoDialog(Solveria.LocalizedStrings.MsgCreatedMaterial, material.Name, true);
                        }
                    }
                }
                else
                {
                    if (progress != null)
                    {
                        progress.CloseForm();
                    }
                    // An existing material is never replaced. Yes only rewrites the palette fields
                    // the catalog provides, and No leaves the material as it is.
                    TaskDialog taskDialog = new TaskDialog(Solveria.LocalizedStrings.Question)
                    {
                        MainInstruction = string.Format(Solveria.LocalizedStrings.MsgMaterialExists, material.Name),
                        TitleAutoPrefix = false,
                        CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No
                    };
                    if (taskDialog.Show() == TaskDialogResult.Yes)
                    {
                        using (Transaction tr = new Transaction(targetDoc))
                        {
                            tr.Start("SolveRia - material parameters");
                            SetMaterialPaletteProperties(material, colorMat);
                            tr.Commit();
                        }
                        ShowInfoDialog(Solveria.LocalizedStrings.MsgUpdatedMaterial, material.Name, true);
                    }
                }
            }
            catch (Exception exc)
            {
                ShowErrorMsg(exc.Message);
            }
            finally
            {
                if (rfpDoc != null)
                {
                    rfpDoc.Close(false);
                }
                // CloseForm is also called in both branches above, so on a normal run it is called
                // more than once.
                if (progress != null)
                {
                    progress.CloseForm();
                }
                // Deleting the downloaded material files and reopening the catalogue run even
                // after an error.
                material.DeleteXmlFile();
                material.DeleteFile();
                App.mainApp.ShowCatalogue();
            }
        }

        /// <summary>
        /// Copies only the palette fields the catalog provides: empty strings and a null color
        /// leave the material's current values untouched, and Class sets both the material category
        /// and the material class. Must run inside an open transaction on the material's document.
        /// </summary>
        void SetMaterialPaletteProperties(Solveria.Common.Objects.Material material, Autodesk.Revit.DB.Material colorMat)
        {
            if (!string.IsNullOrEmpty(material.Manufacturer))
            {
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(material.Manufacturer);
            }
            if (!string.IsNullOrEmpty(material.Url))
            {
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(material.Url);
            }
            if (!string.IsNullOrEmpty(material.Description))
            {
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(material.Description);
            }
            if (!string.IsNullOrEmpty(material.Class))
            {
                colorMat.MaterialCategory = material.Class;
                colorMat.MaterialClass = material.Class;
            }
            if (material.Color != null)
            {
                colorMat.Color = material.Color.GetRvtColor();
            }
        }

        /// <summary>
        /// Creates, rather than copies, a material named material.Name and builds it from its
        /// parts, returning its id or InvalidElementId. When sandwichDoc is given, the material
        /// goes into that document and the call runs silently: no progress form, no dialogs, no
        /// catalog Parameters and no ClearMess, and an existing material of that name is returned
        /// unchanged. Otherwise the active document is used, and an existing material is updated
        /// only after the user confirms. Errors are shown, not thrown, so a material created before
        /// a failure is still returned with its properties partly applied.
        /// </summary>
        public Autodesk.Revit.DB.ElementId ImportMaterial(Solveria.Common.Objects.Material material, Document sandwichDoc = null)
        {
            Document targetDoc = null;
            if (sandwichDoc == null)
            {
                targetDoc = uiApp.ActiveUIDocument.Document;
            }
            else
            {
                targetDoc = sandwichDoc;
            }
            Document rfpDoc = null;
            Document appearanceDoc = null;
            Document cutPatternDoc = null;
            ProgressForm progress = null;
            if (sandwichDoc == null)
            {
                progress = App.mainApp.GetProgress(string.Format("{0}... {1}", Solveria.LocalizedStrings.TitleImportMaterial, material.Name), 3);
            }
            Autodesk.Revit.DB.Material importedMat = FindElementByName<Autodesk.Revit.DB.Material>(targetDoc, material.Name);
            if (progress != null)
            {
                progress.Increment(1);
            }
            try
            {
                if (importedMat == null)
                {
                    // Creation commits on its own because the following steps open their own
                    // transactions and could not run inside this one.
                    ElementId materialId = ElementId.InvalidElementId;
                    using (Transaction tr = new Transaction(targetDoc))
                    {
                        tr.Start("SolveRia - create material");
                        materialId = Autodesk.Revit.DB.Material.Create(targetDoc, material.Name);
                        tr.Commit();
                    }
                    if (progress != null)
                    {
                        progress.Increment(1);
                    }

                    importedMat = targetDoc.GetElement(materialId) as Autodesk.Revit.DB.Material;
                    // The three ref documents are filled by position: rfpDoc receives the document
                    // opened for the appearance asset, appearanceDoc the one for the cut pattern,
                    // and cutPatternDoc the one for the surface pattern. Each stays null when
                    // nothing had to be opened for it.
                    SetMaterialProperties(material, importedMat, targetDoc, ref rfpDoc, ref appearanceDoc, ref cutPatternDoc, sandwichDoc);
                    if (progress != null)
                    {
                        progress.Increment(1);
                    }

                    if (!string.IsNullOrEmpty(material.Guid))
                    {
                        infoGenerator.AddInfo(importedMat, material.Guid, targetDoc, "material");
                    }
                    // A UserDataStorage is created for every new material, but data is written
                    // only when the catalog item carries user data.
                    var uds = new UserDataStorage(targetDoc);
                    if (material.UserData != null)
                    {
                        uds.WriteData(importedMat, material.UserData.ToString());
                    }
                    if (progress != null)
                    {
                        progress.CloseForm();
                    }
                    if (importedMat != null && sandwichDoc == null)
                    {
                        ShowInfoDialog(Solveria.LocalizedStrings.MsgCreatedMaterial, material.Name, true);
                    }
                }
                else
                {
                    // In sandwich mode an existing material is returned without asking and without
                    // any change.
                    if (sandwichDoc == null)
                    {
                        if (progress != null)
                        {
                            progress.CloseForm();
                        }
                        TaskDialog taskDialog = new TaskDialog(Solveria.LocalizedStrings.Question)
                        {
                            MainInstruction = Solveria.LocalizedStrings.Get("MsgMaterialExists", material.Name),
                            TitleAutoPrefix = false,
                            CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No
                        };
                        if (taskDialog.Show() == TaskDialogResult.Yes)
                        {
                            SetMaterialProperties(material, importedMat, targetDoc, ref rfpDoc, ref appearanceDoc, ref cutPatternDoc, sandwichDoc);
                            ShowInfoDialog(Solveria.LocalizedStrings.MsgUpdatedMaterial, material.Name, true);
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                if (progress != null)
                {
                    progress.CloseForm();
                }
                ShowErrorMsg(exc.Message);
            }
            finally
            {
                if (progress != null)
                {
                    progress.CloseForm();
                }
                if (rfpDoc != null)
                {
                    rfpDoc.Close(false);
                }
                if (appearanceDoc != null)
                {
                    appearanceDoc.Close(false);
                }
                // The surface-pattern document held in cutPatternDoc is closed here only when a
                // cut pattern exists and its file differs from the surface pattern's file.
                if (cutPatternDoc != null && material.CutPattern != null && material.SurfacePattern.File != material.CutPattern.File)
                {
                    cutPatternDoc.Close(false);
                }
                if (sandwichDoc == null)
                {
                    material.ClearMess();
                }
            }
            return importedMat != null ? importedMat.Id : ElementId.InvalidElementId;
        }

        /// <summary>
        /// Resolves the appearance asset, the cut and surface patterns and the thermal and
        /// structural property sets, then assigns them together with the plain material fields in
        /// one final transaction. A part whose Id is positive is taken as an id already valid in
        /// targetDoc and used as it is. Any other part is found by name or copied from its own
        /// file, and a document opened for that is handed back through the ref parameters for the
        /// caller to close. Resolution must finish first, because the copies, property-set
        /// creation, pset import and SetParameters each commit their own transactions.
        /// </summary>
        void SetMaterialProperties(Solveria.Common.Objects.Material material, Autodesk.Revit.DB.Material importedMaterial, Document targetDoc, ref Document appearanceDoc, ref Document cutFillDoc, ref Document surfaceFillDoc, Document sandwichDoc = null)
        {
            ElementId appearanceId = ElementId.InvalidElementId;
            if (material.Appearance != null)
            {
                if (material.Appearance.Id > 0)
                {
                    appearanceId = new ElementId(material.Appearance.Id);
                }
                else
                {
                    appearanceId = GetRenderAppearance(targetDoc, ref appearanceDoc, material.Appearance);
                }
            }

            ElementId cutPatternId = ElementId.InvalidElementId;
            if (material.CutPattern != null)
            {
                if (material.CutPattern.Id > 0)
                {
                    cutPatternId = new ElementId(material.CutPattern.Id);
                }
                else
                {
                    cutPatternId = GetFillPattern(targetDoc, ref cutFillDoc, material.CutPattern);
                }
            }

            ElementId surfacePatternId = ElementId.InvalidElementId;
            if (material.SurfacePattern != null)
            {
                if (material.SurfacePattern.Id > 0)
                {
                    surfacePatternId = new ElementId(material.SurfacePattern.Id);
                }
                else
                {
                    surfacePatternId = GetFillPattern(targetDoc, ref surfaceFillDoc, material.SurfacePattern);
                }
            }

            // A property set is reused by name when the target already has one, so two materials
            // naming the same asset share that property set.
            PropertySetElement thermalProperty = (material.ThermalProperties != null) ? GetThermalProperties(targetDoc, material.ThermalProperties, material) : null;
            PropertySetElement structuralProperty = (material.StructuralProperties != null) ? GetStructuralProperties(targetDoc, material.StructuralProperties, material) : null;
            // The property-set collection is disposable and is released after the import; an empty
            // collection skips the import transaction entirely.
            if (material.UserData != null)
            {
                using (var psets = material.UserData.GetPropertySets())
                {
                    if (psets.Count() > 0)
                    {
                        ImportPsetProperties(targetDoc, importedMaterial, psets, true);
                    }
                }
            }
            if (sandwichDoc == null && material.Parameters.Count > 0)
            {
                SetParameters(targetDoc, material, importedMaterial.Id);
            }

            using (Transaction tr = new Transaction(targetDoc))
            {
                tr.Start("SolveRia - setting up material parameters");
                // An invalid id leaves the material's current asset or pattern in place, which
                // matters when an existing material is being updated.
                if (appearanceId != ElementId.InvalidElementId)
                {
                    importedMaterial.AppearanceAssetId = appearanceId;
                }
                if (cutPatternId != ElementId.InvalidElementId)
                {
                    importedMaterial.CutForegroundPatternId = cutPatternId;
                }
                if (surfacePatternId != ElementId.InvalidElementId)
                {
                    importedMaterial.SurfaceForegroundPatternId = surfacePatternId;
                }
                if (thermalProperty != null)
                {
                    importedMaterial.SetMaterialAspectByPropertySet((MaterialAspect)1, thermalProperty.Id);
                }
                if (structuralProperty != null)
                {
                    importedMaterial.SetMaterialAspectByPropertySet((MaterialAspect)0, structuralProperty.Id);
                }
                // Plain fields and built-in parameters are written inside this same transaction
                // because SetMaterialParameters and SetBuildInParameters do not open their own.
                SetMaterialParameters(material, importedMaterial);
                if (material.BuildInParams != null)
                {
                    SetBuildInParameters(importedMaterial, material.BuildInParams);
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Writes each property of each property set to importedElement. A property that names a
        /// defined BuiltInParameter the element has is written there. Otherwise, or when
        /// RvtCreateParam is set, a shared parameter with the property's GUID is bound if missing
        /// and written unless read-only. Group and type start as data and text, and a successfully
        /// parsed group or type is kept for later properties whose own values do not parse, so
        /// property order affects where later ones land. isInstance is overwritten by each
        /// property's own flag. Everything runs in one transaction.
        /// </summary>
        public void ImportPsetProperties(Document targetDoc, Element importedElement, MelroBex.UserData.SolveriaPropertySets psets, bool isInstance)
        {
            int paramType = (int)ParameterType.Text;
            BuiltInParameterGroup paramGroup = BuiltInParameterGroup.PG_DATA;

            using (Transaction tr = new Transaction(targetDoc))
            {
                tr.Start("SolveRia - Adding Pset Properties");
                foreach (var pset in psets)
                {
                    foreach (var xmlProp in pset)
                    {
                        bool imported = false;
                        if (!string.IsNullOrWhiteSpace(xmlProp.RvtParam))
                        {
                            BuiltInParameter bip;
                            // TryParse also accepts numeric strings, so IsDefined is needed to
                            // reject numbers that are not enum members.
                            if (Enum.TryParse<BuiltInParameter>(xmlProp.RvtParam, out bip)
                                && Enum.IsDefined(typeof(BuiltInParameter), bip))
                            {
                                Autodesk.Revit.DB.Parameter p = importedElement.get_Parameter(bip);
                                if (p != null)
                                {
                                    SetParamValue(p, xmlProp.Value, -2);
                                    imported = true;
                                }
                            }
                        }

                        // With RvtCreateParam a property can be written both to its built-in
                        // parameter and to a shared one.
                        if (!imported || xmlProp.RvtCreateParam)
                        {
                            isInstance = xmlProp.IsInstance;
                            BuiltInParameterGroup _paramGroup;
                            ParameterType _paramType;
                            if (Enum.TryParse<BuiltInParameterGroup>(xmlProp.RvtParamGroup, out _paramGroup)
                                && Enum.IsDefined(typeof(BuiltInParameterGroup), _paramGroup))
                            {
                                paramGroup = _paramGroup;
                            }
                            if (Enum.TryParse<ParameterType>(xmlProp.RvtParameterType, out _paramType)
                                && Enum.IsDefined(typeof(ParameterType), _paramType))
                            {
                                paramType = (int)_paramType;
                            }
                            // A Guid string that is not a valid GUID makes this throw, and leaving
                            // the using block without Commit rolls back every property written so
                            // far.
                            Autodesk.Revit.DB.Parameter p = importedElement.get_Parameter(new Guid(xmlProp.Guid));

                            Trace.WriteLine(xmlProp.Name);
                            if (p == null)
                            {
                                string desc = xmlProp.Description;
                                if (xmlProp.Description == null)
                                {
                                    desc = string.Empty;
                                }
                                ParameterImporter.AddDefinitionToProject(targetDoc, importedElement.Category, xmlProp.Name, xmlProp.Guid, desc, paramType, isInstance, paramGroup);
                                p = importedElement.get_Parameter(new Guid(xmlProp.Guid));
                            }
                            if (p != null && !p.IsReadOnly)
                            {
                                SetParamValue(p, xmlProp.Value, -2);
                            }
                        }

                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Logs in to the remote product service with the account from configuration, then reads
        /// one product's categories, properties and measures. Every measure becomes a shared
        /// instance text parameter in the IFC group with Units -1. Each call generates fresh GUIDs,
        /// so repeated calls never give the same GUID to the same measure. When the login yields an
        /// empty token the result is empty, and network or JSON errors propagate to the caller.
        /// </summary>
        List<Solveria.Common.Objects.Parameter> GetGoBimParams()
        {
            string api = "https://api.gobim.com";
            string token = null;
            using (WebClient wc = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                // the GoBim account is read from the core's config (keys gobim_username, gobim_password)
                MelroBex.Config config = new MelroBex.Config();
                string result = wc.UploadString(api + "/accounts/login", "POST", Newtonsoft.Json.JsonConvert.SerializeObject(new { username = config.GetProperty("gobim_username"), password = config.GetProperty("gobim_password") }));

                // The login response body is a JSON string, so its surrounding quotes are trimmed
                // to leave the raw token.
                token = result.Trim('"');
            }
            List<Solveria.Common.Objects.Parameter> parameters = new List<Solveria.Common.Objects.Parameter>();
            if (!string.IsNullOrEmpty(token))
            {
                string lang = "en";
                string code = "13845152";

                string usesUrl = string.Format("https://api.gobim.com/products/getuses?id={0}&language={1}", code, lang);
                dynamic usesJson = Newtonsoft.Json.JsonConvert.DeserializeObject(GetResponse(usesUrl, token));
                string uses = string.Empty;

                // Use ids are joined into a comma list; for example, ids 4 and 9 give "4,9" once
                // the trailing comma is trimmed.
                foreach (var use in usesJson)
                {
                    uses += use.Id + ",";
                }
                uses = uses.TrimEnd(',');

                string url = api + "/Products/GetProduct/" + code;
                dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject(GetResponse(url, token));

                var categories = data.Categories;
                foreach (var cat in categories)
                {
                    var properties = cat.Properties;
                    foreach (var property in properties)
                    {
                        foreach(var measure in property.Measures)
                        parameters.Add(new Solveria.Common.Objects.Parameter
                        {
                            Name = measure.Description,
                            Value = measure.Value,
                            IsShared = true,
                            IsInstance = true,
                            Group = (int)BuiltInParameterGroup.PG_IFC,
                            Guid = Guid.NewGuid().ToString(),
                            IsIfc = false,
                            ParameterType = (int)ParameterType.Text,
                            Units = -1
                        });
                    }
                }
            }

            // GroupBy keeps groups in first-seen order, so when several measures share a
            // description, only the first one is kept.
            return parameters.GroupBy(x => x.Name).Select(g => g.First()).ToList();
        }

        /// <summary>
        /// Performs a GET that authenticates with the token in a Token header and returns the body
        /// as UTF-8 text; HTTP errors surface as WebException.
        /// </summary>
        string GetResponse(string url, string token)
        {
            using (WebClient wc = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                wc.Headers.Add("Token", token);
                return wc.DownloadString(url);
            }
        }

        /// <summary>
        /// Returns the id of the fill pattern named pattern.Name in targetDoc, copying it in when
        /// absent; the match is by name alone. The source is the pattern's own file, searched for
        /// Placeholder or Name. The opened document is handed back through fillDoc so the caller
        /// can close it once the material is finished. Throws when the file is missing or does not
        /// hold the pattern, and a copy whose name differs from the catalog name is renamed
        /// afterwards in a separate transaction.
        /// </summary>
        ElementId GetFillPattern(Document targetDoc, ref Document fillDoc, BaseRevitNameable pattern)
        {
            FillPatternElement fillPattern = FindElementByName<FillPatternElement>(targetDoc, pattern.Name);
            if (fillPattern == null)
            {
                string rfpPath = pattern.GetFile();
                if (!File.Exists(rfpPath))
                {
                    throw new Exception(string.Format("{0}:\n {1}", Solveria.LocalizedStrings.ErrProjectNotFound, rfpPath));
                }
                fillDoc = uiApp.Application.OpenDocumentFile(rfpPath);
                fillPattern = FindElementByName<FillPatternElement>(fillDoc, pattern.Placeholder ?? pattern.Name);
                if (fillPattern == null)
                {
                    throw new Exception(string.Format("{0}:\n {1}", Solveria.LocalizedStrings.ErrFillNotFound, pattern.Name));
                }
                ICollection<ElementId> ids = new List<ElementId> { fillPattern.Id };
                ElementId newFillPatternId = CopyElements(fillDoc, targetDoc, ids).FirstOrDefault();
                if (newFillPatternId != ElementId.InvalidElementId && pattern.Placeholder != null && pattern.Placeholder != pattern.Name)
                {
                    using (Transaction tr = new Transaction(targetDoc))
                    {
                        tr.Start("SolveRia - rename fill pattern");
                        targetDoc.GetElement(newFillPatternId).Name = pattern.Name;
                        tr.Commit();
                    }
                }
                return newFillPatternId;
            }
            else
            {
                return fillPattern.Id;
            }
        }

        /// <summary>
        /// Follows the same flow as GetFillPattern, for render appearance assets found through the
        /// appearance-asset name lookup. An appearance without a File that the target does not
        /// already have yields InvalidElementId, so the material keeps its current appearance
        /// instead of failing.
        /// </summary>
        ElementId GetRenderAppearance(Document targetDoc, ref Document appearanceDoc, BaseRevitNameable appearance)
        {
            AppearanceAssetElement appearanceAsset = AppearanceAssetElement.GetAppearanceAssetElementByName(targetDoc, appearance.Name);
            if (appearanceAsset == null)
            {
                if (appearance.File != null)
                {
                    string rfpPath = appearance.GetFile();
                    if (!File.Exists(rfpPath))
                    {
                        throw new Exception(string.Format("{0}:\n {1}", Solveria.LocalizedStrings.ErrProjectNotFound, rfpPath));
                    }
                    appearanceDoc = uiApp.Application.OpenDocumentFile(rfpPath);
                    appearanceAsset = AppearanceAssetElement.GetAppearanceAssetElementByName(appearanceDoc, appearance.Placeholder ?? appearance.Name);
                    if (appearanceAsset == null)
                    {
                        throw new Exception(string.Format("{0}:\n {1}", Solveria.LocalizedStrings.ErrMaterialNotFound, appearance.Name));
                    }
                    ICollection<ElementId> ids = new List<ElementId> { appearanceAsset.Id };
                    ElementId newAppearanceId = CopyElements(appearanceDoc, targetDoc, ids).FirstOrDefault();
                    if (newAppearanceId != ElementId.InvalidElementId && appearance.Placeholder != null && appearance.Placeholder != appearance.Name)
                    {
                        using (Transaction tr = new Transaction(targetDoc))
                        {
                            tr.Start("SolveRia - rename fill pattern");
                            targetDoc.GetElement(newAppearanceId).Name = appearance.Name;
                            tr.Commit();
                        }
                    }
                    return newAppearanceId;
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
        /// Returns the property set with the thermal asset's name, or creates a solid thermal asset
        /// and a property set for it. Conductivity, density and specific heat of zero are skipped
        /// and keep the asset's defaults; other values are converted from the catalog's display
        /// units to Revit's internal units. The asset is built outside the transaction because only
        /// PropertySetElement.Create changes the document. The new set takes the material's
        /// description, manufacturer and URL.
        /// </summary>
        PropertySetElement GetThermalProperties(Document targetDoc, Solveria.Common.Objects.ThermalProperties thermalProperties, Solveria.Common.Objects.Material material)
        {
            PropertySetElement thermalProperty = FindElementByName<PropertySetElement>(targetDoc, thermalProperties.Name);
            if (thermalProperty == null)
            {
                ThermalAsset thermalAsset = new ThermalAsset(thermalProperties.Name, ThermalMaterialType.Solid);
                thermalAsset.Behavior = (StructuralBehavior)thermalProperties.StructuralBehavior;
                if (thermalProperties.ThermalConductivity != 0)
                {
                    thermalAsset.ThermalConductivity = UnitUtils.ConvertToInternalUnits(thermalProperties.ThermalConductivity, (DisplayUnitType)226);
                }
                if (thermalProperties.Density != 0)
                {
                    thermalAsset.Density = UnitUtils.ConvertToInternalUnits(thermalProperties.Density, DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER);
                }
                if (thermalProperties.SpecificHeat != 0)
                {
                    thermalAsset.SpecificHeat = UnitUtils.ConvertToInternalUnits(thermalProperties.SpecificHeat, (DisplayUnitType)237);
                }
                thermalAsset.TransmitsLight = thermalProperties.TransmitsLight;

                using (Transaction tr = new Transaction(targetDoc))
                {
                    tr.Start("SolveRia - setting up material thermal properties");
                    thermalProperty = PropertySetElement.Create(targetDoc, thermalAsset);
                    thermalProperty.get_Parameter(BuiltInParameter.PROPERTY_DESCRIPTION_PARAM).Set(material.Description);
                    thermalProperty.get_Parameter(BuiltInParameter.PROPERTY_MANUFACTURER_PARAM).Set(material.Manufacturer);
                    thermalProperty.get_Parameter(BuiltInParameter.PROPERTY_URL_PARAM).Set(material.Url);
                    if (thermalProperties.BuildInParams != null)
                    {
                        SetBuildInParameters(thermalProperty, thermalProperties.BuildInParams);
                    }
                    tr.Commit();
                }
            }
            return thermalProperty;
        }

        /// <summary>
        /// Structural counterpart of GetThermalProperties. A catalog asset class of 0 is sent as
        /// class 1, and any other value is cast directly. Density is the only value converted and
        /// set, and only when it is nonzero.
        /// </summary>
        PropertySetElement GetStructuralProperties(Document targetDoc, StructuralProperties structuralProperties, Solveria.Common.Objects.Material material)
        {
            PropertySetElement structuralProperty = FindElementByName<PropertySetElement>(targetDoc, structuralProperties.Name);
            if (structuralProperty == null)
            {
                StructuralAsset structuralAsset = new StructuralAsset(structuralProperties.Name, (StructuralAssetClass)((structuralProperties.StructuralAssetClass == 0) ? 1 : structuralProperties.StructuralAssetClass));
                structuralAsset.Behavior = (StructuralBehavior)structuralProperties.Behavior;
                if (structuralProperties.Density != 0)
                {
                    structuralAsset.Density = UnitUtils.ConvertToInternalUnits(structuralProperties.Density, DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER);
                }

                using (Transaction tr = new Transaction(targetDoc))
                {
                    tr.Start("SolveRia - setting up material thermal properties");
                    structuralProperty = PropertySetElement.Create(targetDoc, structuralAsset);
                    structuralProperty.get_Parameter(BuiltInParameter.PROPERTY_DESCRIPTION_PARAM).Set(material.Description);
                    structuralProperty.get_Parameter(BuiltInParameter.PROPERTY_MANUFACTURER_PARAM).Set(material.Manufacturer);
                    structuralProperty.get_Parameter(BuiltInParameter.PROPERTY_URL_PARAM).Set(material.Url);
                    if (structuralProperties.BuildInParams != null)
                    {
                        SetBuildInParameters(structuralProperty, structuralProperties.BuildInParams);
                    }
                    tr.Commit();
                }
            }
            return structuralProperty;
        }

        /// <summary>
        /// Sets the built-in parameters listed by the catalog and skips any the element lacks;
        /// Definition is cast straight to BuiltInParameter. A Unit of -1 writes the value as text.
        /// Any other Unit is taken as a display unit type: the value is parsed with invariant
        /// culture, with no comma replacement, and converted to internal units. For example, 250
        /// with the millimeter unit becomes about 0.82 feet. Callers must hold an open transaction.
        /// </summary>
        private void SetBuildInParameters(Element element, IEnumerable<BuildInParam> buildInParams)
        {
            foreach (BuildInParam param in buildInParams)
            {
                Autodesk.Revit.DB.Parameter p = element.get_Parameter((BuiltInParameter)param.Definition);
                if (p != null)
                {
                    if (param.Unit != -1)
                    {
                        p.Set(UnitUtils.ConvertToInternalUnits(double.Parse(param.Value, CultureInfo.InvariantCulture), (DisplayUnitType)param.Unit));
                    }
                    else
                    {
                        p.Set(param.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the material's name, class, transparency, colors and identity parameters, and
        /// must run in an open transaction. Pattern colors fall back to the colors stored in the
        /// add-in settings when the catalog gives none, so both pattern colors are always set,
        /// while a null main color leaves the current color. Cost is skipped when empty; the other
        /// text parameters are always written, null values included.
        /// </summary>
        void SetMaterialParameters(Solveria.Common.Objects.Material material, Autodesk.Revit.DB.Material importedMat)
        {
            importedMat.Name = material.Name;
            if (!string.IsNullOrEmpty(material.Class))
            {
                importedMat.MaterialCategory = material.Class;
                importedMat.MaterialClass = material.Class;
            }
            importedMat.Transparency = material.Transparency;
            if (material.Color != null)
            {
                importedMat.Color = material.Color.GetRvtColor();
            }
            if (material.CutPatternColor == null)
            {
                importedMat.CutForegroundPatternColor = GetRvtColor(Properties.Settings.Default.FillCutColor);
            }
            else
            {
                importedMat.CutForegroundPatternColor = material.CutPatternColor.GetRvtColor();
            }
            if (material.SurfacePatternColor == null)
            {
                importedMat.SurfaceForegroundPatternColor = GetRvtColor(Properties.Settings.Default.FillSurfaceColor);
            }
            else
            {
                importedMat.SurfaceForegroundPatternColor = material.SurfacePatternColor.GetRvtColor();
            }

            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(material.Description);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(material.Comments);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(material.Manufacturer);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(material.Model);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(material.Url);
            if (!string.IsNullOrEmpty(material.Cost))
            {
                importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(material.Cost);
            }
        }

        /// <summary>
        /// Drops the alpha channel, since the Revit color takes only red, green and blue.
        /// </summary>
        private Autodesk.Revit.DB.Color GetRvtColor(System.Drawing.Color winColor)
        {
            return new Autodesk.Revit.DB.Color(winColor.R, winColor.G, winColor.B);
        }

        /// <summary>
        /// Copies description, comments, manufacturer, model, URL and color from importedMat onto
        /// existingMat; the caller needs an open transaction on existingMat's document.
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

        /// <summary>
        /// Writes the sandwich's identity text to a host type such as a wall or floor type, inside
        /// the caller's open transaction. Comments go to the type comments parameter here, whereas
        /// materials use the instance comments parameter.
        /// </summary>
        void SetSandwichParameters<T>(Solveria.Common.Objects.Sandwich sandwich, T newSandwich) where T : HostObjAttributes
        {
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(sandwich.Description);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).Set(sandwich.Comments);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(sandwich.Manufacturer);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(sandwich.Model);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(sandwich.Url);
            if (!string.IsNullOrEmpty(sandwich.Cost))
            {
                newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(sandwich.Cost);
            }
        }

        /// <summary>
        /// Loads a catalog family into the active document, optionally assigns a catalog material
        /// to a named type parameter, then trims the types and offers one for placement. When
        /// LoadFamily gives no family, it is looked up by name. Loading and material assignment
        /// share one transaction, so a failure rolls both back, clears famToLoad and skips
        /// everything after the catch. With a Symbols list, nothing is deleted and no placement
        /// prompt follows. With a type-catalog text, the user picks types and unselected types
        /// without instances are deleted. Whenever Symbols is null, the first remaining type is
        /// offered.
        /// </summary>
        public void ImportFamily(Solveria.Common.Objects.Family family)
        {
            ProgressForm progress = App.mainApp.GetProgress(string.Format("{0}... {1}", Solveria.LocalizedStrings.TitleImportFamily, family.Name), 3);
            Document targetDoc = this.uiApp.ActiveUIDocument.Document;
            Document rfpDoc = null;
            Autodesk.Revit.DB.Family famToLoad = null;
            try
            {
                progress.Increment(1);
                using (Transaction tr = new Transaction(targetDoc))
                {
                    tr.Start("SolveRia - family importer");
                    FamilyLoadOption familyOption = new FamilyLoadOption();
                    // FamilyLoadOption decides what happens when the family already exists in the
                    // project.
                    targetDoc.LoadFamily(family.GetFile(), familyOption, out famToLoad);
                    if (famToLoad == null)
                    {
                        famToLoad = FindElementByName<Autodesk.Revit.DB.Family>(targetDoc, family.GetFamilyName());
                    }
                    progress.Increment(1);

                    if (family.Material != null && famToLoad != null)
                    {
                        string matPath = family.Material.GetFile();
                        if (!File.Exists(matPath))
                        {
                            throw new Exception(string.Format("{0}:\n {1}", Solveria.LocalizedStrings.ErrProjectNotFound, matPath));
                        }
                        // The material source is opened while the target's transaction is open;
                        // only the target is modified, and the source is closed without saving in
                        // finally.
                        rfpDoc = uiApp.Application.OpenDocumentFile(matPath);
                        Autodesk.Revit.DB.Material materialSetting;
                        materialSetting = FindElementByName<Autodesk.Revit.DB.Material>(rfpDoc, family.Material.Name);
                        if (materialSetting != null)
                        {
                            CopyPasteOptions copyPasteOptions = new CopyPasteOptions();
                            copyPasteOptions.SetDuplicateTypeNamesHandler(new TransferHandler());
                            // The material is copied directly rather than through CopyElement
                            // because this code already runs inside the load transaction, and
                            // CopyElement would start a second one on the same document.
                            ICollection<ElementId> newlabelids = ElementTransformUtils.CopyElements(rfpDoc, new ElementId[] { materialSetting.Id }, targetDoc, null, copyPasteOptions);
                            if (!string.IsNullOrEmpty(family.MaterialParameter) && newlabelids.Count > 0)
                            {
                                // Every type of the family that has a parameter named
                                // MaterialParameter receives the first copied id; types without
                                // that parameter are left alone.
                                foreach (Autodesk.Revit.DB.ElementId id in famToLoad.GetFamilySymbolIds())
                                {
                                    Autodesk.Revit.DB.Parameter param = (targetDoc.GetElement(id) as FamilySymbol).LookupParameter(family.MaterialParameter);
                                    if (param != null)
                                    {
                                        param.Set(newlabelids.FirstOrDefault());
                                    }
                                }
                            }
                        }
                    }
                    tr.Commit();
                }
                progress.Increment(1);
            }
            catch (Exception exc)
            {
                // Clearing famToLoad skips the type handling below, since the load transaction did
                // not commit.
                famToLoad = null;
                ShowErrorMsg(exc.Message);
            }
            finally
            {
                if (rfpDoc != null)
                {
                    rfpDoc.Close(false);
                }
                progress.CloseForm();
            }
            if (famToLoad != null)
            {
                if (!string.IsNullOrEmpty(family.Guid))
                {
                    infoGenerator.AddInfo(famToLoad, family.Guid, targetDoc, "object");
                }
                HashSet<string> typesToStay = new HashSet<string>();
                // GetSymbols is lazy, so each enumeration re-reads the family's current type ids;
                // after the deletion below, FirstOrDefault sees only the types that remain.
                IEnumerable<FamilySymbol> symbols = GetSymbols(famToLoad, targetDoc);
                if (family.Symbols != null)
                {
                    foreach (string sym in family.Symbols)
                    {
                        typesToStay.Add(sym);
                    }
                }
                else if (family.Txt != null)
                {
                    TalriTor.FamilyCatalog.TypeForm typesForm = new FamilyCatalog.TypeForm(family.GetTxt(), symbols);
                    // If the dialog is cancelled or nothing is selected, typesToStay stays empty,
                    // and every type without placed instances is deleted.
                    if (typesForm.ShowDialog() == DialogResult.OK)
                    {
                        if (typesForm.SelectedSymbols != null && typesForm.SelectedSymbols.Count() > 0)
                        {
                            foreach (FamilySymbol symbol in typesForm.SelectedSymbols)
                            {
                                typesToStay.Add(symbol.Name);
                            }
                        }
                    }
                    // A failed deletion is reported but does not stop the placement prompt and
                    // cleanup that follow; the uncommitted transaction rolls back all deletions.
                    try
                    {
                        using (Transaction tr = new Transaction(targetDoc))
                        {
                            tr.Start("SolveRia - deleting unselected types");
                            foreach (FamilySymbol symbol in symbols)
                            {
                                if (HasNoInstances(symbol, targetDoc) && !typesToStay.Contains(symbol.Name))
                                {
                                    targetDoc.Delete(symbol.Id);
                                }
                            }
                            tr.Commit();
                        }
                    }
                    catch (Exception exc)
                    {
                        ShowErrorMsg(exc.Message);
                    }
                }
                if (family.Symbols == null)
                {
                    PromptForFamily(symbols.FirstOrDefault(), family.Name);
                }
                CleanTypeCatalogMess();
            }
        }

        /// <summary>
        /// Depending on the ObjectInsert setting, either queues placement of the given type, which
        /// Revit starts after the current command returns, or tells the user the family was created
        /// and reopens the catalogue. A null symbol or a refused placement request is skipped
        /// silently.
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
                    catch { }
                }
            }
            else
            {
                ShowInfoDialog(Solveria.LocalizedStrings.MsgCreatedFamily, familyName, true);
                App.mainApp.ShowCatalogue();
            }
        }

        /// <summary>
        /// Lazy iterator over the family's types, with the id set read when enumeration starts; an
        /// id that no longer resolves to a FamilySymbol yields null.
        /// </summary>
        IEnumerable<FamilySymbol> GetSymbols(Autodesk.Revit.DB.Family family, Document doc)
        {
            ISet<ElementId> ids = family.GetFamilySymbolIds();
            foreach (Autodesk.Revit.DB.ElementId id in ids)
            {
                yield return doc.GetElement(id) as FamilySymbol;
            }
        }

        /// <summary>
        /// Compares the family and type names of every placed family instance with the symbol's and
        /// returns true when none matches. Each call scans all instances, and the deletion loop
        /// calls it once per type.
        /// </summary>
        bool HasNoInstances(FamilySymbol symbol, Document doc)
        {
            IEnumerable<FamilyInstance> instances = new FilteredElementCollector(doc)
                            .WhereElementIsNotElementType()
                            .OfClass(typeof(FamilyInstance))
                            .Cast<FamilyInstance>()
                            .Where(x => x.Symbol.Family.Name == symbol.Family.Name && x.Symbol.Name == symbol.Name);
            return instances == null || instances.Count() == 0;
        }

        /// <summary>
        /// Deletes every file in the add-in's family folder whose name ends neither in .rfa nor in
        /// .txt, leaving family files and type catalogs. Files that cannot be deleted are skipped
        /// silently. The suffix test is case-sensitive, so a file ending in .RFA is deleted too.
        /// </summary>
        void CleanTypeCatalogMess()
        {
            IEnumerable<string> mess = Directory.EnumerateFiles(Solveria.Addon.RevitAddon.Instance.RfaDir).Where(x => !x.EndsWith(".rfa") && !x.EndsWith(".txt"));
            foreach (string m in mess)
            {
                try
                {
                    File.Delete(m);
                }
                catch { }
            }
        }

        /// <summary>
        /// With success false the dialog gets a warning icon and the Issue title. In both cases the
        /// element name is the content line and Revit's title prefix is turned off.
        /// </summary>
        void ShowInfoDialog(string text, string elementName, bool success = true)
        {
            TaskDialog taskDialog = new TaskDialog(Solveria.LocalizedStrings.Info);
            if (success)
            {
                taskDialog.MainInstruction = text;
            }
            else
            {
                taskDialog.MainInstruction = text;
                taskDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                taskDialog.Title = Solveria.LocalizedStrings.Issue;
            }

            taskDialog.MainContent = elementName;
            taskDialog.TitleAutoPrefix = false;
            taskDialog.Show();
        }

        void ShowErrorMsg(string text)
        {
            MessageBox.Show(text, Solveria.LocalizedStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Returns the first element of class T whose Name equals name by ordinal, case-sensitive
        /// comparison, or null when none matches. All elements of the class are loaded before the
        /// comparison.
        /// </summary>
        T FindElementByName<T>(Document doc, string name) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            foreach (Element elem in collector.OfClass(typeof(T)).ToElements())
            {
                if (elem.Name == name)
                {
                    return (T)elem;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Works like FindElementByName but returns only the id, and null rather than
        /// InvalidElementId when nothing matches, so callers must check for null.
        /// </summary>
        Autodesk.Revit.DB.ElementId FindElementIdByName<T>(Document doc, string name) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            Element elem = collector.OfClass(typeof(T)).Where(x => x.Name == name).FirstOrDefault();
            if (elem != null)
            {
                return elem.Id;
            }
            return null;
        }

        /// <summary>
        /// Lazily yields the ids of all elements of class T whose name appears in names; several
        /// document elements with a listed name are all returned, and names.Contains is called once
        /// per element.
        /// </summary>
        IEnumerable<Autodesk.Revit.DB.ElementId> FindElementIdsByNames<T>(Document doc, IEnumerable<string> names) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> elements = collector.OfClass(typeof(T)).ToElements();
            foreach (Element elem in elements)
            {
                if (names.Contains(elem.Name))
                {
                    yield return elem.Id;
                }
            }
        }

        /// <summary>
        /// Restricts families to the given built-in category before matching the name, so a
        /// same-named family in another category is not returned; returns null when none matches.
        /// </summary>
        private Autodesk.Revit.DB.Family FindFamilyByName(Document doc, string name, BuiltInCategory category)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            List<Autodesk.Revit.DB.Family> families = collector
                .OfClass(typeof(Autodesk.Revit.DB.Family))
                .Cast<Autodesk.Revit.DB.Family>()
                .Where(f => f.FamilyCategory.Id.IntegerValue == (int)category).ToList();
            foreach (Autodesk.Revit.DB.Family family in families)
            {
                if (family.Name == name)
                {
                    return family;
                }
            }
            return null;
        }

        /// <summary>
        /// Yields, in collector order, the ids of elements of class T whose names are in names.
        /// </summary>
        IEnumerable<Autodesk.Revit.DB.ElementId> FindElementIdsByName<T>(Document doc, IEnumerable<string> names) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> elements = collector.OfClass(typeof(T)).ToElements();
            foreach (Element elem in elements)
            {
                if (names.Contains(elem.Name))
                {
                    yield return elem.Id;
                }
            }
        }

        /// <summary>
        /// Returns the first element of class T in collector order, or null when the document has
        /// none.
        /// </summary>
        T FindFirstElement<T>(Document doc) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            return collector.OfClass(typeof(T)).ToElements().FirstOrDefault() as T;
        }

        /// <summary>
        /// Builds a type name that no basic wall, non-foundation floor, compound ceiling or
        /// compound roof type of T uses yet: first name itself, then name followed by a space and
        /// an index. For example, with "Wall" and "Wall 1" taken, the calls with index 0 and 1
        /// recurse and index 2 returns "Wall 2". Only these four kinds are checked; for any other
        /// T, the name is returned unchecked, with the index suffix when index is above 0.
        /// </summary>
        string GetUniqueNameForSandwich<T>(Document doc, string name, int index) where T : HostObjAttributes
        {
            string newName = name;
            if(index > 0)
            {
                newName += (" " + index.ToString());
            }
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            Type t = typeof(T);
            if (t == typeof(WallType))
            {
                List<WallType> walls = collector.OfClass(typeof(T)).Cast<WallType>().Where(x => x.Kind == WallKind.Basic).ToList();
                if (walls.Where(x => x.Name == newName).Count() > 0)
                {
                    return GetUniqueNameForSandwich<T>(doc, name, index + 1);
                }
            }
            else if (t == typeof(FloorType))
            {
                List<FloorType> floors = collector.OfClass(typeof(T)).Cast<FloorType>().Where(x => !x.IsFoundationSlab).ToList();
                if (floors.Where(x => x.Name == newName).Count() > 0)
                {
                    return GetUniqueNameForSandwich<T>(doc, name, index + 1);
                }
            }
            else if (t == typeof(CeilingType))
            {
                List<CeilingType> ceilings = collector.OfClass(typeof(T)).Cast<CeilingType>().Where(x => x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Ceilings && x.GetCompoundStructure() != null).ToList();
                if (ceilings.Where(x => x.Name == newName).Count() > 0)
                {
                    return GetUniqueNameForSandwich<T>(doc, name, index + 1);
                }
            }
            else if (t == typeof(RoofType))
            {
                List<RoofType> roofs = collector.OfClass(typeof(T)).Cast<RoofType>().Where(x => x.GetCompoundStructure() != null).ToList();
                if (roofs.Where(x => x.Name == newName).Count() > 0)
                {
                    return GetUniqueNameForSandwich<T>(doc, name, index + 1);
                }
            }
            return newName;
        }

        /// <summary>
        /// Id form of FindFirstElement; returns null when no element of class T exists, since
        /// FirstOrDefault over ElementId references gives null.
        /// </summary>
        Autodesk.Revit.DB.ElementId FindFirstElementId<T>(Document doc) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            return collector.OfClass(typeof(T)).ToElementIds().FirstOrDefault();
        }

        /// <summary>
        /// Only the lazily created parameter importer holds resources here; each import closes its
        /// own documents.
        /// </summary>
        public void Dispose()
        {
            if (paramImporter != null)
                paramImporter.Dispose();
        }

        /// <summary>
        /// Turns a detail drawing into a detail component and loads it into the active document. A
        /// new family is made from the configured detail template, and the DWG file is imported in
        /// millimeters into its first floor plan view. The family is saved as an .rfa named after
        /// the detail in the add-in's project folder, closed and loaded. The first type gets the
        /// detail's identity values, and the user is prompted to place it unless the active view is
        /// 3D or a schedule, where only a message is shown. The temporary .rfa and the detail's
        /// downloaded files are deleted in every case.
        /// </summary>
        public void GenerateDetail(UIApplication uiApp, Detail detail)
        {
            string rfaPath = Solveria.Addon.RevitAddon.Instance.RvtDir + detail.GetName() + ".rfa";
            Document targetDoc = uiApp.ActiveUIDocument.Document;
            Document detailRfa = null;
            ProgressForm progress = App.mainApp.GetProgress(string.Format("{0}... {1}", Solveria.LocalizedStrings.TitleImportDetail, detail.Name), 2);
            try
            {
                string detailTemplate = Solveria.Common.Settings.DetailTemplate;
                if (!File.Exists(detailTemplate))
                {
                    throw new Exception(Solveria.LocalizedStrings.ErrFamilyTemplateNotFound);
                }
                detailRfa = uiApp.Application.NewFamilyDocument(detailTemplate);
                progress.Increment(1);
                DWGImportOptions dwgOptions = new DWGImportOptions()
                {
                    Placement = (ImportPlacement)2,
                    Unit = ImportUnit.Millimeter,
                    ColorMode = (ImportColorMode)0
                };

                Autodesk.Revit.DB.View v = new FilteredElementCollector(detailRfa).OfClass(typeof(Autodesk.Revit.DB.View)).Cast<Autodesk.Revit.DB.View>().Where(x => x.ViewType == ViewType.FloorPlan).FirstOrDefault();
                progress.Increment(1);
                using (Transaction trans = new Transaction(detailRfa))
                {
                    trans.Start("SolveRia - Import detail");
                    // DetailFailure becomes the transaction's failures preprocessor, so failures
                    // raised by the DWG import are passed to it when the transaction commits.
                    FailureHandlingOptions failureHandlingOptions = trans.GetFailureHandlingOptions();
                    failureHandlingOptions.SetFailuresPreprocessor(new TalriTor.Common.Failures.DetailFailure());
                    trans.SetFailureHandlingOptions(failureHandlingOptions);
                    ElementId eid;
                    detailRfa.Import(detail.GetFile(), dwgOptions, v, out eid);
                    trans.Commit();
                }
                // The family has to exist as a file because LoadFamily reads from a path; finally
                // deletes this file again.
                detailRfa.SaveAs(rfaPath);
                progress.Increment(1);
                detailRfa.Close(false);
                // Clearing the reference keeps finally from closing the family document a second
                // time.
                detailRfa = null;
                progress.Increment(1);
                Autodesk.Revit.DB.FamilySymbol loadedSymbol = null;
                using (Transaction trans = new Transaction(targetDoc))
                {
                    trans.Start("SolveRia - Load Family");
                    Autodesk.Revit.DB.Family loadedFam;
                    IFamilyLoadOptions famOptions = new DetailLoadOption(progress);
                    // When LoadFamily returns false, the family is looked up among detail
                    // component families under the detail's name, so a detail component already in
                    // the project under that name is reused.
                    if (!targetDoc.LoadFamily(rfaPath, famOptions, out loadedFam))
                    {
                        loadedFam = FindFamilyByName(targetDoc, detail.GetName(), BuiltInCategory.OST_DetailComponents);
                    }

                    if (loadedFam != null)
                    {
                        foreach (ElementId id in loadedFam.GetFamilySymbolIds())
                        {
                            loadedSymbol = targetDoc.GetElement(id) as FamilySymbol;
                            break;
                        }

                        if (loadedSymbol != null)
                        {
                            // Null values are skipped for the text fields, and Cost is skipped
                            // when empty as well.
                            if (detail.Manufacturer != null)
                            {
                                loadedSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(detail.Manufacturer);
                            }
                            if (detail.Url != null)
                            {
                                loadedSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(detail.Url);
                            }
                            if (detail.Description != null)
                            {
                                loadedSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(detail.Description);
                            }
                            if (detail.Comments != null)
                            {
                                loadedSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(detail.Comments);
                            }
                            if (detail.Model != null)
                            {
                                loadedSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(detail.Model);
                            }
                            if(!string.IsNullOrEmpty(detail.Cost))
                            {
                                loadedSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(detail.Cost);
                            }
                        }
                    }
                    trans.Commit();
                }
                progress.Increment(1);
                if (loadedSymbol != null)
                {
                    if (progress != null)
                    {
                        progress.CloseForm();
                    }
                    // In 3D views and schedules no placement is attempted and only a message is
                    // shown. In other views, placement errors, including a cancelled prompt, are
                    // written to the console and otherwise ignored.
                    switch (targetDoc.ActiveView.ViewType)
                    {
                        case ViewType.ThreeD:
                        case ViewType.Schedule:
                            ShowInfoDialog(Solveria.LocalizedStrings.MsgCreatedDetail, detail.Name, true);
                            break;
                        default:
                            try
                            {
                                uiApp.ActiveUIDocument.PromptForFamilyInstancePlacement(loadedSymbol);
                            }
                            catch (Exception exc)
                            {
                                Console.WriteLine(exc);
                            }
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                if (progress != null)
                {
                    progress.CloseForm();
                }
                // Errors appear in a Revit task dialog here, while the other imports use a Windows
                // message box.
                TaskDialog.Show(Solveria.LocalizedStrings.Error, exc.Message);
            }
            finally
            {
                if (progress != null)
                {
                    progress.CloseForm();
                }
                if (detailRfa != null)
                {
                    detailRfa.Close(false);
                }
                if (detail != null)
                {
                    detail.DeleteXmlFile();
                    detail.DeleteFile();
                }
                // The temporary .rfa can be removed once the family has been loaded into the
                // project; a missing or locked file is ignored.
                try
                {
                    File.Delete(rfaPath);
                }
                catch { }
            }
        }
        #endregion
    }
}
