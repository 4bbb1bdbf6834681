/*
 * Keeps the below-text of floor-plan dimensions in step with the windows and doors they measure.
 * DimUpdater is a Revit updater that passes the added ids and then the modified ids of each change
 * to the WindowSillHandler it owns. The handler pairs adjacent dimension references. When both
 * references of a pair lie on the same window or door, it writes that element's height in
 * millimetres into the segment's below-text, adding a window's sill height when it is nonzero.
 * Saved add-in settings decide whether anything runs and which height parameter is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Solveria.Common;
using Parameter = Autodesk.Revit.DB.Parameter;
using RSettings = TalriTor.Properties.Settings;
namespace TalriTor.Tools.Project.WindowSill
{
    public class DimUpdater : IUpdater
    {
        AddInId id = null;
        UpdaterId updaterId = null;
        /// <summary>
        /// One handler is created per updater and exposed through the WindowSillHandler property.
        /// </summary>
        WindowSillHandler winSillHandler = null;
        public WindowSillHandler WindowSillHandler
        {
            get { return winSillHandler; }
        }
        /// <summary>
        /// The updater id is built once from the add-in id and a fixed GUID, so every GetUpdaterId
        /// call returns the same identity.
        /// </summary>
        public DimUpdater(AddInId id)
        {
            this.id = id;
            updaterId = new UpdaterId(id, new Guid("D52DC887-13D4-4F7C-B992-E7A44A22372F"));
            winSillHandler = new WindowSillHandler();
        }

        /// <summary>
        /// Acts only on project documents whose active view is a floor plan, and only while the
        /// WindowSill setting is on; otherwise the change is ignored.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();
            if (!doc.IsFamilyDocument && doc.ActiveView.ViewType == ViewType.FloorPlan && RSettings.Default.WindowSill)
            {
                winSillHandler.HandleDimension(data.GetAddedElementIds(), doc);
                winSillHandler.HandleDimension(data.GetModifiedElementIds(), doc);
            }
        }

        public string GetAdditionalInformation()
        {
            return "DimUpdater";
        }
        public ChangePriority GetChangePriority()
        {
            return ChangePriority.Views;
        }
        public UpdaterId GetUpdaterId()
        {
            return updaterId;
        }
        public string GetUpdaterName()
        {
            return "DimUpdater";
        }
        public void Dispose()
        {
            // Only the updater id is disposed; the handler has no fields to release.
            updaterId.Dispose();
        }
    }
    public class WindowSillHandler
    {
        /// <summary>
        /// Every id is treated as a dimension. A multi-segment dimension has one more reference
        /// than segments, so segment i is measured between references i and i+1. A single-segment
        /// dimension uses references 0 and 1 and sets the text on the dimension itself.
        /// </summary>
        public void HandleDimension(ICollection<ElementId> ids, Document doc)
        {
            if (ids.Count > 0)
            {
                foreach (ElementId id in ids)
                {
                    var dim = doc.GetElement(id) as Dimension;
                    if (dim.Segments.Size > 1)
                    {
                        // Example: references A, B and C give two segments; segment 0 uses A and
                        // B, and segment 1 uses B and C.
                        int index = 0;
                        foreach (DimensionSegment ds in dim.Segments)
                        {
                            try
                            {
                                Reference firstRef = dim.References[index];
                                Reference secondRef = dim.References[index + 1];
                                string below = GetSegmentBelow(doc, firstRef, secondRef);
                                // Writing only when the text differs leaves unchanged segments
                                // untouched.
                                if (ds.Below != below)
                                {
                                    ds.Below = below;
                                }

                            }
                            catch (Exception ex)
                            {
                                // A failure on one segment is shown and the loop moves on; index
                                // is still advanced below, so later segments stay paired with the
                                // right references.
                                MessageBox.Show(ex.Message);
                            }                            
                            index++;
                        }
                    }
                    else
                    {
                        try
                        {
                            // A dimension with fewer than two references has no pair to inspect
                            // and is skipped.
                            if (dim.References.Size > 1)
                            {
                                Reference firstRef = dim.References[0];
                                Reference secondRef = dim.References[1];
                                string below = GetSegmentBelow(doc, firstRef, secondRef);
                                if (dim.Below != below)
                                {
                                    dim.Below = below;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns text only when both references come from the same element, as with the two sides
        /// of one opening. Different elements give null, an element that is not a family instance
        /// gives an empty string, and a family instance that is neither a window nor a door falls
        /// through to null.
        /// </summary>
        private string GetSegmentBelow(Document doc, Reference firstRef, Reference secondRef)
        {
            if (firstRef.ElementId == secondRef.ElementId)
            {
                var insta = doc.GetElement(firstRef.ElementId) as FamilyInstance;
                if (insta != null)
                {
                    int catid = insta.Category.Id.IntegerValue;
                    if (catid == (int)BuiltInCategory.OST_Windows)
                    {
                        // The type's built-in height is the default. A parameter named in
                        // WinHeightParam overrides it; it is looked up first on the type, then on
                        // the instance, and the first match is taken.
                        double lengthVal = (insta.Symbol.get_Parameter(BuiltInParameter.DOOR_HEIGHT).AsDouble());
                        var paraControlHeightName = RSettings.Default.WinHeightParam;
                        if (!string.IsNullOrEmpty(paraControlHeightName))
                        {
                            var paras = insta.Symbol.GetParameters(paraControlHeightName);
                            if (paras.Count > 0)
                            {
                                lengthVal = paras.First().AsDouble();
                            }
                            else
                            {
                                paras = insta.GetParameters(paraControlHeightName);
                                if (paras.Count > 0)
                                {
                                    lengthVal = paras.First().AsDouble();
                                }
                            }
                        }                           

                        // The height is converted to millimetres and rounded to a whole number
                        // before formatting.
                        string text = Math.Round(Utils.ConvertToMillimeters(lengthVal)).ToString();

                        double sillHeight = insta.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM).AsDouble();
                        // Example: a height that converts to 1500 with a sill that converts to 900
                        // gives "1500 (900)"; a sill of exactly zero leaves "1500".
                        if (sillHeight != 0.0)
                        {
                            text = String.Format("{0} ({1})", Math.Round(Utils.ConvertToMillimeters(lengthVal)), Math.Round(Utils.ConvertToMillimeters(sillHeight)));
                        }
                        return text;
                    }
                    else if (catid == (int)BuiltInCategory.OST_Doors)
                    {
                        // Doors use the same lookup order with DoorHeightParam but never show a
                        // sill value.
                        double lengthVal = (insta.Symbol.get_Parameter(BuiltInParameter.DOOR_HEIGHT).AsDouble());
                        var paraControlHeightName = RSettings.Default.DoorHeightParam;
                        if (!string.IsNullOrEmpty(paraControlHeightName))
                        {
                            var paras = insta.Symbol.GetParameters(paraControlHeightName);
                            if (paras.Count > 0)
                            {
                                lengthVal = paras.First().AsDouble();
                            }
                            else
                            {
                                paras = insta.GetParameters(paraControlHeightName);
                                if (paras.Count > 0)
                                {
                                    lengthVal = paras.First().AsDouble();
                                }
                            }
                        }

                        return Math.Round(Utils.ConvertToMillimeters(lengthVal)).ToString();
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            return null;
        }
    }
}
