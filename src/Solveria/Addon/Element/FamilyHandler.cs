/*
 * Lists, describes, deletes and creates Revit FamilyInstance elements in the active document on
 * behalf of an external object model. SetObjectInfo is called once per item of a batch, and
 * DetailsType flags the batch's first and last calls. The first call resets the shared load list,
 * the cache of open family documents and the progress form; the last closes every cached family
 * document without saving. Items whose ObjectDocument is "ETICS_anchor" get geometry and text
 * drawn into a family document made from a template, which is then loaded into the project under a
 * unique name and placed. Any other item places a symbol of a family already in the project, on a
 * resolved host where possible.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Solveria.Common;
using Newtonsoft.Json;
using MelroBex;
using MelroBex.SolveriaGeometry;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;
using Point3D = MelroBex.SolveriaGeometry.Point3D;
using Point2D = MelroBex.SolveriaGeometry.Point2D;
using Document = Autodesk.Revit.DB.Document;

#endregion

namespace Solveria.Addon.Element
{
    /// <summary>
    /// Keeps state across the SetObjectInfo calls of one batch, so calls must arrive in batch
    /// order: the first-in-batch call before any other, the last-in-batch call at the end.
    /// </summary>
    internal class FamilyHandler : BaseTypeHandler, IObjectHandler
    {
        /// <summary>
        /// Thickness of each generated extrusion. The extrusion is centred on its sketch plane by
        /// offsets of minus and plus half this value, and model text gets twice this depth.
        /// </summary>
        private const double EXTRUSION = 0.0026246719160105;
        /// <summary>
        /// Cap on the colour index that picks a LOAD_nn material. Indexes run from 1, so the
        /// eleventh distinct load and every later one share LOAD_11.
        /// </summary>
        private const int MAX_LOAD_COLOURS = 11;
        /// <summary>
        /// Template extension that is swapped for a GUID suffix when the loaded family is renamed.
        /// </summary>
        private const string RFT_EXT = ".rft";
        /// <summary>
        /// Rounding used both for the wind load text and for the key that decides whether two loads
        /// count as the same colour.
        /// </summary>
        private const int WIND_LOAD_DIGITS = 3;
        /// <summary>
        /// Generic Model subcategory given to each generated extrusion; the template family must
        /// already contain it.
        /// </summary>
        private const string ETICS_CATEGORY = "ETICS_kotveni";
        /// <summary>
        /// Generic Model subcategory given to generated model text.
        /// </summary>
        private const string ETICS_CATEGORY_TAG = "ETICS_kotveni_popiska";
        /// <summary>
        /// Distinct rounded pull values in the order first seen in the current batch; a value's
        /// position decides its material colour. Reset on the first call of each batch.
        /// </summary>
        private List<double> listOfLoads;
        /// <summary>
        /// Family documents opened from templates during the current batch, keyed by template path,
        /// so every item of one template reuses one document.
        /// </summary>
        private readonly Dictionary<string, OpenedDocument> workingFamilies = new Dictionary<string, OpenedDocument>();

        /// <summary>
        /// Created on the first batch call, advanced after each item that goes through the creation
        /// path, and closed on the last batch call.
        /// </summary>
        private ProgressForm progress;
        #region Constructor

        public FamilyHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler,
                                                                                                   attributeHandler)
        {
        }
        #endregion
        #region Implementation of IObjectHandler

        /// <summary>
        /// Ids are compared as strings against each FamilyInstance id, so ids that are unknown or
        /// belong to other element kinds are skipped. ids is enumerated once per instance, so a
        /// materialized collection avoids repeated work.
        /// </summary>
        public void DeleteObjects(IEnumerable<string> ids)
        {
            ICollection<ElementId> toBeDeleted = new List<ElementId>();
            using (FilteredElementCollector collector =
                       new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                foreach (Autodesk.Revit.DB.Element element in collector.OfClass(typeof(FamilyInstance))
                                                                        .Where(x => ids.Contains(x.Id.ToString())))
                    toBeDeleted.Add(element.Id);
            }

            // All matches are removed in one Delete call after the collector is disposed.
            baseHandler.App.ActiveUIDocument.Document.Delete(toBeDeleted);
        }

        /// <summary>
        /// Fills only the sections whose DetailsType flags are set, after the common data written
        /// by DumpElementsCommon.
        /// </summary>
        public void GetObjectInfo(DetailsType details, ref TObjectInfo info)
        {
            FamilyInstance fi = baseHandler.App.ActiveUIDocument.Document.GetElement(info.Header.Id.ElementId()) as FamilyInstance;

            DumpElementsCommon(details, fi, info);

            // Offset is zero and the angle is fixed as not locked. Both ratios come from the one
            // uniform transform scale.
            if (details.HasFlag(DetailsType.Location2D))
            {
                info.Placement.FixedAngle = false;
                info.Placement.Offset = new Point3D();
                info.Placement.Reflected = fi.FacingFlipped;
                info.Placement.XRatio = fi.GetTransform().Scale;
                info.Placement.YRatio = fi.GetTransform().Scale;
                // Point-based instances report their rotation; any other location gives angle 0.
                info.Placement.Angle = (fi.Location as LocationPoint)?.Rotation ?? 0;
                // Position falls back in order: the insertion point, then the start of a location
                // curve, then the origin.
                LocationPoint l = fi.Location as LocationPoint;
                if (l != null)
                {
                    info.Placement.Position = l.Point.ToMetricPoint3D();
                }
                else
                {
                    LocationCurve lc = fi.Location as LocationCurve;
                    if (lc != null)
                    {
                        info.Placement.Position = lc.Curve.GetEndPoint(0).ToMetricPoint3D();
                    }
                    else
                    {
                        info.Placement.Position = new Point3D();
                    }
                }
            }
            if (details.HasFlag(DetailsType.BasicAttrib))
            {
                // Line type and pen have no Revit counterpart here and are reported as 0.
                info.Attributes.LineType = 0;
                info.Attributes.Pen = 0;
                // The document field carries the family name and the type field the symbol name;
                // SetObjectInfo looks families up by these same two values.
                info.Attributes.MaterialId = (fi.StructuralMaterialId).ToString();
                info.Attributes.ObjectDocument = fi.Symbol.FamilyName;
                info.Attributes.ObjectTypeId = fi.Symbol.Name;
                info.Attributes.ObjectId = (fi.Symbol.Id).ToString();
                info.Attributes.Placeable = true;
                info.Attributes.Template = false;
                info.Attributes.MissingDef = false;

                DumpParameters(fi.Parameters, info.Attributes.ObjectParameters);
            }
            // Volume and surface come from the BT_NetVolume and BT_NetArea extensions.
            if (details.HasFlag(DetailsType.Quantities))
            {
                info.Quantities.Volume = fi.BT_NetVolume();
                info.Quantities.Surface = fi.BT_NetArea();
            }
        }

        /// <summary>
        /// Yields lazily; the collector is disposed only when enumeration finishes or is abandoned.
        /// </summary>
        public IEnumerable<string> ListObjects()
        {
            using (FilteredElementCollector col = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                ICollection<ElementId> coll = col.OfClass(typeof(FamilyInstance)).ToElementIds();
                foreach (ElementId elementId in coll)
                {
                    yield return (elementId).ToString();
                }
            }
        }
        /// <summary>
        /// On the first request for a template path, a new family document is created from that
        /// template and cached. Later requests in the same batch return the cached document,
        /// together with the ids of elements drawn into it earlier.
        /// </summary>
        private OpenedDocument GetFamilyDocument(string family)
        {
            OpenedDocument fam;
            if (workingFamilies.TryGetValue(family, out fam))
            {
                return fam;
            }
            else
            {
                Autodesk.Revit.ApplicationServices.Application revitApp = baseHandler.App.Application;
                fam = new OpenedDocument(){Document = revitApp.NewFamilyDocument(family)};
                workingFamilies.Add(family, fam);
                return fam;
            }
        }
        /// <summary>
        /// Returns the new instance id as a string, or an empty string when nothing was created or
        /// an exception was caught and shown.
        /// </summary>
        public string SetObjectInfo(DetailsType details, TObjectInfo info)
        {
            string ret = "";
            Dictionary<string, TObjectParameter> parameters = info.Attributes.ObjectParameters.GetParameterDictionary();
            
            // Language and template path are resolved before the try block, so a missing template
            // file throws FileNotFoundException straight to the caller. That happens before any
            // first-in-batch setup.
            var lang = GetLang(parameters);
            // Null for anything but "ETICS_anchor", which selects the existing-family path below.
            var family = GetFamilyPath(info.Attributes.ObjectDocument, parameters, lang);
            
            // The first call of a batch resets every piece of batch state and shows a progress
            // form sized to the batch count.
            if (DetailsTypeMethods.IsFirstInBatch(details))
            {
                listOfLoads = new List<double>();
                workingFamilies.Clear();

                progress = new ProgressForm(" {0}%", DetailsTypeMethods.GetBatchCount(details), "SolveRia Tools", true);
                progress.Show();
            }

            // Creation runs only when this test on the header id passes. Otherwise the call just
            // advances the batch counter and runs end-of-batch cleanup.
            if (!info.Header.Id)
            {
                Document curDoc = baseHandler.App.ActiveUIDocument.Document;
                try
                {
                    // Template path: draws geometry and text into the cached family document,
                    // loads it into the project and places one instance.
                    if (family != null)
                    {
                        OpenedDocument ofam = GetFamilyDocument(family);
                        Document fDoc = ofam.Document;

                        FamilyItemFactory factory = fDoc.FamilyCreate;
                        Family loadedfamily;
                        // Everything drawn into the family document happens in one transaction. If
                        // it throws before Commit, disposing the transaction rolls back its
                        // changes.
                        using (Transaction transaction = new Transaction(fDoc))
                        {
                            transaction.Start("Create element");

                            // Every failure message raised during this transaction is removed by
                            // MyFailureHandler before commit continues.
                            FailureHandlingOptions failureHandlingOptions = transaction.GetFailureHandlingOptions();
                            failureHandlingOptions.SetFailuresPreprocessor(new MyFailureHandler());
                            transaction.SetFailureHandlingOptions(failureHandlingOptions);

                            // The cached document may still hold the previous item's geometry, so
                            // it is cleared before new geometry is drawn.
                            ofam.DeleteCreatedElements();

                            // Loops are read from "polygonsarray"; the result is null when that
                            // parameter is absent.
                            CurveArrArray curves = GetObjectCurves(parameters);
                            XYZ originNormal = GetNormal(parameters);

                            // Example: with no "aVector" the vector is (0,0,1). Rotating it about
                            // Z leaves it unchanged, and the -90° turn about X gives (0,1,0), so
                            // the plane below is the XY plane.
                            originNormal = Transform.CreateRotation(XYZ.BasisZ, -info.Placement.Angle).OfVector(originNormal);
                            originNormal = Transform.CreateRotation(XYZ.BasisX, -90 * Math.PI / 180).OfVector(originNormal);

                            // The rotated vector serves as the plane's second basis vector, beside
                            // the fixed X axis.
                            Plane location = Plane.CreateByOriginAndBasis(new XYZ(), new XYZ(1, 0, 0), originNormal);
                            SketchPlane sketchPlane = SketchPlane.Create(fDoc, location);

                            ElementId masterMaterial = null;

                            TObjectParameter stanchor;
                            // A "stAnchor" parameter marks an anchor item; without one the item is
                            // treated as a wind load.
                            if (parameters.TryGetValue("stAnchor", out stanchor)) //anchor
                            {
                                // Without "nAnchorAmount", stPcs stays empty. int.Parse below then
                                // throws, and the outer catch shows the message for this item.
                                string stPcs = "";
                                TObjectParameter nAnchorAmount;
                                if (parameters.TryGetValue("nAnchorAmount", out nAnchorAmount))
                                {
                                    stPcs = nAnchorAmount.ToString();
                                }
                                
                                // Text is the language's anchor pattern filled with the count and
                                // the anchor name. Its id is tracked so the next item can remove
                                // it.
                                ofam.CreatedElementsIds.Add(CreateModelText(string.Format(
                                                                                          GetAnchorText(lang),
                                                                                          stPcs, stanchor.StringValue), factory,
                                                                                          sketchPlane, fDoc));
                                // The material is chosen by name from the count, e.g. 6 gives
                                // "ETICS_6"; an unmatched name leads to the "Material not found"
                                // exception below.
                                masterMaterial = Common.Utils.FindElementIdByName<Material>(fDoc,
                                                                                             string.Format("ETICS_{0}", stPcs));
                                
                                // Writes the count and the anchor name into the template's family
                                // parameters, whose names depend on the language.
                                FamilyParameter f = fDoc.FamilyManager.get_Parameter(GetAnchorPcsParamName(lang));
                                fDoc.FamilyManager.Set(f, int.Parse(stPcs));
                                f = fDoc.FamilyManager.get_Parameter(GetAnchorParamName(lang));
                                fDoc.FamilyManager.Set(f, stanchor.ToString());
                            } else { //LOADS
                                // A missing push or pull parameter counts as 0.
                                double iWindLoadPush = 0;
                                TObjectParameter windLoadPush;
                                if (parameters.TryGetValue("iWindLoadPush", out windLoadPush))
                                {
                                    iWindLoadPush = windLoadPush.RealValue;
                                }

                                double iWindLoadPull = 0;
                                TObjectParameter windLoadPull;
                                if (parameters.TryGetValue("iWindLoadPull", out windLoadPull))
                                {
                                    iWindLoadPull = windLoadPull.RealValue;
                                }

                                // The colour key uses only the pull value. Example: pull 0.45678
                                // rounds to 0.457 and is added to listOfLoads if it is not already
                                // there.
                                double Value = Math.Round(iWindLoadPull, WIND_LOAD_DIGITS);
                                if (!listOfLoads.Contains(Value))
                                {
                                    listOfLoads.Add(Value);
                                }
                                // Two-line text showing the pull and the negated push, both
                                // rounded to three digits.
                                ofam.CreatedElementsIds
                                    .Add(CreateModelText(string.Format(" {0} kN/m²\n-{1} kN/m²",
                                                                       Math.Round(iWindLoadPull, WIND_LOAD_DIGITS),
                                                                       Math.Round(iWindLoadPush, WIND_LOAD_DIGITS)),
                                                         factory, sketchPlane, fDoc));

                                // Example: pulls 0.5, 0.8, 0.5 in one batch get indexes 0, 1, 0
                                // and materials LOAD_01, LOAD_02, LOAD_01; "{0:00}" pads the
                                // number to two digits.
                                int colorId = Math.Min(MAX_LOAD_COLOURS, listOfLoads.IndexOf(Value) + 1);
                                masterMaterial = Common.Utils.FindElementIdByName<Material>(fDoc,
                                                                                            String.Format(
                                                                                            "LOAD_{0:00}",
                                                                                            (colorId)));
                            }

                            // The end offsets set next replace the extent passed here, giving a
                            // solid of thickness EXTRUSION centred on the sketch plane.
                            Extrusion curExtrusion = factory.NewExtrusion(true, curves, sketchPlane, EXTRUSION);

                            curExtrusion.StartOffset = - 2 * EXTRUSION / 4;
                            curExtrusion.EndOffset = 2 * EXTRUSION / 4;
                            curExtrusion.Subcategory = fDoc.Settings.Categories[BuiltInCategory.OST_GenericModel]
                                                           .SubCategories[ETICS_CATEGORY];
                            ofam.CreatedElementsIds.Add(
                                curExtrusion.Id);

                            // The material is set only after the extrusion is tracked. Throwing
                            // here leaves Commit unreached, so the family change is rolled back
                            // and the outer catch shows the message.
                            if (masterMaterial != null)
                            {
                                curExtrusion.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM).Set(masterMaterial);
                            }
                            else
                            {
                                throw new Exception("Material not found");
                            }

                            transaction.Commit();
                        }
                        // Loads the edited family document into the project, outside the project
                        // transaction opened next.
                        loadedfamily = fDoc.LoadFamily(curDoc);
                        // If placement fails, the just-loaded family is removed from the project
                        // before the exception reaches the outer catch.
                        try
                        {
                            using (Transaction transaction = new Transaction(curDoc))
                            {
                                transaction.Start("Place family instance");
                                // Example: a template path ending in "\BT_LOAD.rft" becomes
                                // "BT_LOAD_" plus a new GUID. The text after the last backslash
                                // becomes the name of both the family and its first symbol, so
                                // each item gets its own distinct name.
                                string familyName = family.Replace(RFT_EXT, "_" + Guid.NewGuid().ToString());
                                familyName = familyName.Substring(familyName.LastIndexOf('\\') + 1);
                                loadedfamily.Name = familyName;

                                // Only the first symbol of the loaded family is placed. With no
                                // valid symbol nothing is created and ret stays empty.
                                ElementId fsymbolId = loadedfamily.GetFamilySymbolIds().FirstOrDefault();
                                ICollection<ElementId> id = loadedfamily.GetFamilySymbolIds();
                                if (fsymbolId != null && fsymbolId != ElementId.InvalidElementId)
                                {
                                    FamilySymbol mysymbol = curDoc.GetElement(fsymbolId) as FamilySymbol;
                                    // A symbol must be active before instances of it can be
                                    // created.
                                    if (!mysymbol.IsActive)
                                    {
                                        mysymbol.Activate();
                                    }
                                    mysymbol.Name = familyName;
                                    // Placed without a host, rotated about a vertical axis through
                                    // the insertion point by the placement angle.
                                    FamilyInstanceCreationData d = new FamilyInstanceCreationData(info.Placement.Position.ToInternalXYZ()
                                                                                                  , mysymbol,
                                                                                                  StructuralType.NonStructural)
                                        {
                                            Axis =
                                                Line.CreateBound(
                                                    info.Placement.Position.ToInternalXYZ(),
                                                    info.Placement.Position.ToInternalXYZ() +
                                                    new XYZ(0, 0, 1)),
                                            RotateAngle = info.Placement.Angle
                                        };
                                    List<FamilyInstanceCreationData> batch = new List<FamilyInstanceCreationData>();
                                    batch.Add(d);
                                    var fam = curDoc.Create.NewFamilyInstances2(batch);
                                    FamilyInstance fi = curDoc.GetElement(fam.First()) as FamilyInstance;

                                    // The area Revit computes for the instance is copied into the
                                    // symbol's language-named area parameter, but only when it is
                                    // positive and that parameter exists.
                                    double area = fi.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                                    if(area > 0){
                                        Parameter areaParam = fi.Symbol.LookupParameter(GetAreaParamName(lang));
                                        if(areaParam != null){
                                            areaParam.Set(area);
                                        }
                                    }
                                    ret = fi.Id.ToString();
                                }

                                transaction.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                curDoc.Delete(loadedfamily.Id);
                            }
                            catch (Exception ex2)
                            {
                            }

                            throw ex;
                        }
                    }
                    else
                    {
                        // Existing-family path: the family is matched either by this integer id or
                        // by the document name, and the first match wins.
                        int typeId = info.Header.Id ? info.Header.Id.ToInt() : 0;

                        var document = curDoc;
                        Family fam =
                            new FilteredElementCollector(document)
                                .OfClass(typeof(Family))
                                .OfType<Family>()
                                .FirstOrDefault(
                                                f =>
                                                f.Id.IntegerValue == typeId ||
                                                f.Name
                                                 .Equals(info.Attributes.ObjectDocument));
                        if (fam == null)
                        {
                            throw new ArgumentException("Family \"" + info.Attributes.ObjectDocument + "\" not found");
                        }
                        // An empty ObjectTypeId accepts the family's first symbol; otherwise the
                        // symbol name must match exactly.
                        FamilySymbol familySymbol =
                            fam.GetFamilySymbolIds()
                               .Select((ElementId symId) => document.GetElement(symId))
                               .OfType<FamilySymbol>()
                               .FirstOrDefault((FamilySymbol symbol) => !info.Attributes.ObjectTypeId ||
                                                                        symbol.Name.Equals((string)info.Attributes.ObjectTypeId));
                        if (familySymbol == null)
                        {
                            throw new ArgumentException("Family symbol \"" + (string)info.Attributes.ObjectTypeId +
                                                        "\" not found");
                        }

                        using (Transaction transaction = new Transaction(curDoc))
                        {
                            transaction.Start("Place family instance");

                            // Activation must happen inside the transaction, before instance
                            // creation.
                            if (!familySymbol.IsActive)
                            {
                                familySymbol.Activate();
                            }

                            // FloorIndex is read as a Level id; the cast yields null when the
                            // element is not a Level.
                            Level floor = curDoc.GetElement(new ElementId(info.Header.FloorIndex)) as Level;

                            FamilyInstanceCreationData data;
                            List<FamilyInstanceCreationData> batch;
                            ICollection<ElementId> result;
                            FamilyInstance fi;

                            try
                            {
                                // A missing "host_element" key, an unparsable value or an
                                // unresolvable host all throw here. The catch then places the
                                // instance on the level alone.
                                ElementId hostId = new ElementId(int.Parse(parameters["host_element"].ToString()));
                                Autodesk.Revit.DB.Element host = curDoc.GetElement(hostId);
                                // Walks up through hosted family instances and openings until it
                                // reaches a HostObject such as a wall. Example: a window in a wall
                                // resolves to the wall. Anything else ends the walk with an
                                // exception.
                                while (!(host is HostObject))
                                {
                                    FamilyInstance hostInstance = host as FamilyInstance;
                                    if (hostInstance != null)
                                    {
                                        host = hostInstance.Host;
                                    }
                                    else
                                    {
                                        Opening opening = host as Opening;
                                        if (opening != null)
                                        {
                                            host = opening.Host;
                                        }
                                        else
                                        {
                                            throw new Exception("Could not find the host element");
                                        }
                                    }
                                }

                                data =
                                    new FamilyInstanceCreationData(info.Placement.Position.ToInternalXYZ(),
                                                                   familySymbol, host, floor, StructuralType.NonStructural);
                            }
                            catch (Exception ex)
                            {
                                // Level-only placement, used whenever any step of the host
                                // resolution throws.
                                data =
                                    new FamilyInstanceCreationData(info.Placement.Position.ToInternalXYZ(),
                                                                   familySymbol, floor, StructuralType.NonStructural);
                            }

                            // The same vertical rotation axis and angle as in the template path.
                            data.Axis = Line.CreateBound(info.Placement.Position.ToInternalXYZ(),
                                                         info.Placement.Position.ToInternalXYZ() + new XYZ(0, 0, 1));
                            data.RotateAngle = info.Placement.Angle;
                            batch = new List<FamilyInstanceCreationData>() { data };
                            result = curDoc.Create.NewFamilyInstances2(batch);

                            fi = curDoc.GetElement(result.First()) as FamilyInstance;

                            // Applies the mirrored state reported by GetObjectInfo through
                            // FacingFlipped.
                            if (info.Placement.Reflected)
                                fi.flipFacing();
                            // Example: ratios 1 and 2 give 1.5, which is passed to ScaleBasis on
                            // the instance's transform.
                            if (info.Placement.XRatio != 1 || info.Placement.YRatio != 1)
                            {
                                fi.GetTransform().ScaleBasis((info.Placement.XRatio + info.Placement.YRatio) / 2);
                            }
                            // Copies incoming values onto same-named instance parameters. A string
                            // value takes precedence over the real value, and "host_element" is
                            // skipped because it only served placement.
                            foreach (TObjectParameter parameter in info.Attributes.ObjectParameters)
                            {
                                if (parameter.Name == "host_element")
                                    continue;
                                // Exceptions from looking up or setting one parameter are
                                // swallowed, so the remaining parameters are still applied.
                                try
                                {
                                    Parameter param = fi.ParametersMap[parameter.Name];
                                    if (param != null)
                                    {
                                        if (parameter.StringValue != null)
                                            param.BT_FromString(parameter.StringValue);
                                        else
                                            param.BT_FromDouble(parameter.RealValue);
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }

                            // User data is written only when the caller asked for it through the
                            // UserData flag.
                            if (details.HasFlag(DetailsType.UserData))
                            {
                                fi.BT_SetUserData(info.UserData);
                            }

                            ret = fi.Id.ToString();
                            transaction.Commit();
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any failure for this item is reported to the user and ret stays empty, so
                    // the batch continues with the next item.
                    MessageBox.Show(ex.Message);
                }
                // Uses the counter before this call's increment, so the value shown lags one item
                // behind.
                progress.SetValue(baseHandler.BatchCounter, DetailsTypeMethods.GetBatchCount(details));
            }
            // Advances for every call of the batch, including calls that skipped creation.
            baseHandler.BatchCounter++;
            // Closes every cached family document without saving, then the progress form. The
            // loaded families stay in the project.
            if (DetailsTypeMethods.IsLastInBatch(details))
            {
                foreach (OpenedDocument fam in workingFamilies.Values)
                {
                    fam.Document.Close(false);
                }
                workingFamilies.Clear();

                progress.Close();
            }
            return ret;
        }

        /// <summary>
        /// Reads the first row of "aVector" as X, Y, Z. Without it the default is the Z axis, which
        /// becomes the Y axis of the sketch plane after the rotations in SetObjectInfo.
        /// </summary>
        private XYZ GetNormal(Dictionary<string, TObjectParameter> parameters)
        {
            TObjectParameter vector;
            if (!parameters.TryGetValue("aVector", out vector))
            {
                return new XYZ(0, 0, 1);
            }

            return new XYZ(vector.Real2DArray[0, 0], vector.Real2DArray[0,1], vector.Real2DArray[0, 2]);
        }

        /// <summary>
        /// A per-item "stLang" overrides the add-in's current language; the result selects
        /// templates, texts and parameter names.
        /// </summary>
        private string GetLang(Dictionary<string, TObjectParameter> parameters)
        {
            TObjectParameter lang;
            if (!parameters.TryGetValue("stLang", out lang))
            {
                return RevitAddon.Instance.Lang;
            }

            return lang.StringValue;
        }

        /// <summary>
        /// Text is centred on the sketch plane origin, tagged with the text subcategory, and its id
        /// returned so it can be tracked for removal.
        /// </summary>
        private ElementId CreateModelText(string text, FamilyItemFactory factory, SketchPlane sketchPlane,
                                          Document familyDoc)
        {
            ModelText mt = factory.NewModelText(text, null, sketchPlane, new XYZ(), HorizontalAlign.Center, 2 * EXTRUSION);
            mt.Subcategory = familyDoc.Settings.Categories[BuiltInCategory.OST_GenericModel].SubCategories[ETICS_CATEGORY_TAG];
            return mt.Id;
        }

        /// <summary>
        /// Each row of the 2D array holds a polygon index followed by X, Y, Z. Consecutive rows
        /// with the same index form one polygon, which is closed back to its first point. A row
        /// with index 0 ends the data early.
        /// </summary>
        private CurveArrArray GetObjectCurves(Dictionary<string, TObjectParameter> parameters)
        {
            TObjectParameter polygonArr;
            if (!parameters.TryGetValue("polygonsarray", out polygonArr))
            {
                return null;
            }
            Point3D firstInPolygon = new Point3D(), lastInPolygon = new Point3D();
            int lastPolyIndex = -1;
            CurveArrArray retCurves = new CurveArrArray();
            CurveArray currentCurveArr = null;
            // Example: rows (1,a),(1,b),(1,c),(2,d),(2,e),(2,f) give loops a-b, b-c, c-a and d-e,
            // e-f, f-d.
            for (int i = 0; i < polygonArr.Real2DArray.GetLength(0); i++)
            {
                int polyIndex = (int)polygonArr.Real2DArray[i, 0];
                if (polyIndex == 0)
                {
                    break;
                }
                Point3D current = new Point3D(polygonArr.Real2DArray[i, 1], polygonArr.Real2DArray[i, 2],
                                              polygonArr.Real2DArray[i, 3]);
                // A new index closes and stores the previous loop, then starts the next one at the
                // current point.
                if (lastPolyIndex != polyIndex)
                {
                    if (currentCurveArr != null)
                    {
                        try
                        {
                            currentCurveArr.Append(Line.CreateBound(lastInPolygon.ToInternalXYZ(), firstInPolygon.ToInternalXYZ()));
                        }
                        catch (Exception ex)
                        {
                        }
                        retCurves.Append(currentCurveArr);
                    }
                    firstInPolygon = current;
                    lastPolyIndex = polyIndex;
                    currentCurveArr = null;
                }
                // The first point of a loop creates the array but adds no segment; each later
                // point adds a line from the previous point.
                if (currentCurveArr != null)
                {
                    try
                    {
                        currentCurveArr.Append(Line.CreateBound(lastInPolygon.ToInternalXYZ(), current.ToInternalXYZ()));
                    }
                    catch (Exception e)
                    {
                        // When a segment cannot be built, for example for coincident points,
                        // lastInPolygon is not updated. The next segment then starts from the last
                        // accepted point.
                        continue;
                    }
                }
                else
                {
                    currentCurveArr = new CurveArray();
                }
                lastInPolygon = current;
            }
            // Closes and stores the final loop, which the loop body never stores itself.
            try
            {
                Line line = Line.CreateBound(lastInPolygon.ToInternalXYZ(), firstInPolygon.ToInternalXYZ());
                currentCurveArr.Append(line);
            }
            catch (Exception ex)
            {
            }
            retCurves.Append(currentCurveArr);
            return retCurves;
        }

        /// <summary>
        /// Only "ETICS_anchor" uses templates: the anchor template when "stAnchor" is present,
        /// otherwise the wind load template.
        /// </summary>
        private string GetFamilyPath(string objectDocument, Dictionary<string, TObjectParameter> parameters, string lang)
        {
            if (objectDocument == "ETICS_anchor")
            {
                TObjectParameter anchorId;
                if (parameters.TryGetValue("stAnchor", out anchorId))
                {
                    return GetAnchorTemplateFamily(lang);
                }
                else
                {
                    return GetWindloadTemplateFamily();
                }
            }
            return null;
        }

        /// <summary>
        /// Example: language "de" looks for BT_ETICS_de.rft under the resource directory and
        /// version folder, then falls back to BT_ETICS_en.rft. If neither exists,
        /// FileNotFoundException is thrown with the path last tried.
        /// </summary>
        protected static string GetAnchorTemplateFamily(string lang)
        {
            string file = string.Format("{0}{1}\\{2}_{3}.rft", Common.Settings.AssemblyResourcesDir,
                                        Common.Settings.Version, "BT_ETICS", lang);

            if (!File.Exists(file))
            {
                file = string.Format("{0}{1}\\{2}_{3}.rft", Common.Settings.AssemblyResourcesDir,
                                        Common.Settings.Version, "BT_ETICS", "en");
            }
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(file);
            }
            return file;
        }

        /// <summary>
        /// The wind load template has a single, language-independent file.
        /// </summary>
        protected static string GetWindloadTemplateFamily()
        {
            string file = string.Format("{0}{1}\\{2}.rft", Common.Settings.AssemblyResourcesDir, Common.Settings.Version,
                                        "BT_LOAD");
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(file);
            }
            return file;
        }

        /// <summary>
        /// The returned pattern takes the anchor count as {0} and the anchor name as {1}, on a
        /// second line. Languages other than "cs", "de" and "es" get the English text.
        /// </summary>
        protected string GetAnchorText(string lang)
        {
            switch(lang){
                case("cs"):
                return "{0} ks/m²\n{1}";
                case("de"):
                return "{0} stk/m²\n{1}";
                case("es"):
                return "{0} pzas/m²\n{1}";
                default:
                return "{0} pcs./m²\n{1}"; //en
            }
        }

        /// <summary>
        /// Name of the symbol parameter that receives the computed host area, chosen by language
        /// code.
        /// </summary>
        protected string GetAreaParamName(string lang)
        {
            switch(lang){
                case("cs"):
                return "Plocha";
                case("de"):
                return "Oberfläche";
                case("es"):
                return "Área";
                default:
                return "Area";
            }
        }

        /// <summary>
        /// Must match the count parameter inside the language's anchor template, because
        /// SetObjectInfo looks it up by this name.
        /// </summary>
        protected string GetAnchorPcsParamName(string lang)
        {
            switch(lang){
                case("cs"):
                return "Počet hmoždinek na m2";
                case("de"):
                return "Dübel pro m2";
                case("es"):
                return "Número anclajes por m2";
                default:
                return "Number of anchors per m2"; //en
            }
        }

        /// <summary>
        /// Must match the anchor name parameter inside the language's anchor template.
        /// </summary>
        protected string GetAnchorParamName(string lang)
        {
            switch(lang){
                case("cs"):
                return "Hmoždinka";
                case("de"):
                return "Dübel";
                case("es"):
                return "Anclaje";
                default:
                return "Anchor"; //en
            }
        }

        /// <summary>
        /// Reports the same operations whatever the element type.
        /// </summary>
        public TElementOperation GetFeatures(TElementType aType)
        {
            return TElementOperation.Get | TElementOperation.Add;
        }
        #endregion

        /// <summary>
        /// Removes every failure message reported during the transaction and returns Continue, so
        /// committing the family edits goes ahead.
        /// </summary>
        public class MyFailureHandler : IFailuresPreprocessor
        {
            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
            {
                foreach(var message in failuresAccessor.GetFailureMessages())
                {
                    failuresAccessor.DeleteWarning(message);
                }
                return FailureProcessingResult.Continue;
            }
        }
        /// <summary>
        /// Pairs one cached family document with the ids of the text and extrusions drawn into it
        /// for the current item.
        /// </summary>
        private class OpenedDocument
        {
            public Document Document;
            public List<ElementId> CreatedElementsIds = new List<Autodesk.Revit.DB.ElementId>();
            /// <summary>
            /// Clears the previous item's output before the next item is drawn. The
            /// CreatedElementsIds list is emptied at the end, so later calls do not retry old ids.
            /// </summary>
            public void DeleteCreatedElements()
            {
                // Every extrusion in the family document is removed, not just the tracked ones.
                FilteredElementCollector c = new FilteredElementCollector(Document);
                ICollection<ElementId> ids = c.OfClass(typeof(Extrusion)).ToElementIds();
                Document.Delete(ids);

                // Tracked ids may already be gone, such as extrusions removed just above, so each
                // deletion is attempted separately and its failure ignored.
                foreach (var id in CreatedElementsIds)
                {
                    try
                    {
                        Document.Delete(id);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                CreatedElementsIds.Clear();
            }
        }
    }
}
