/*
 * Gives shared list, delete and info logic to handlers of family instances chosen by one
 * BuiltInCategory, which is fixed in the constructor. ListElements and DeleteElements both match a
 * FamilyInstance when its family's category id equals that category. GetElementInfo writes
 * attributes, placement and quantities through ref parameters, so derived handlers can pass the
 * sections of their own info types. Sizes are read from the cut hole boundary in a frame rotated
 * by the host wall's angle or by the instance's facing direction, then converted to meters.
 */
using Autodesk.Revit.DB;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solveria.Addon.Element
{
    class OpeningHandlerBase : BaseTypeHandler
    {
        /// <summary>
        /// This is compared as an integer against each family's category id. It is set once and
        /// never changed.
        /// </summary>
        readonly BuiltInCategory TypeCategory;

        public OpeningHandlerBase (ElementHandler baseHandler, AttributeHandler attributeHandler, BuiltInCategory typeCategory) : base (baseHandler, attributeHandler)
        {
            TypeCategory = typeCategory;
        }

        protected void DeleteElements (IEnumerable<string> ids)
        {
            ICollection<ElementId> deletes = new List<ElementId> ();
            using (FilteredElementCollector col = new FilteredElementCollector (baseHandler.App.ActiveUIDocument.Document))
            {
                // The category test runs before the id test, so ids of instances in other
                // categories are never deleted, even when they are listed. Ids that match nothing
                // are skipped.
                var collectorIds = ((from x in
                    col.OfClass (typeof (FamilyInstance))
                                     where ((x as FamilyInstance).Symbol.Family.FamilyCategoryId.IntegerValue == (int)TypeCategory)
                                     select x).Where ((x) => ids.Contains (x.Id.ToString ())));
                foreach (Autodesk.Revit.DB.Element item in collectorIds)
                {
                    deletes.Add (item.Id);

                }
            }
            baseHandler.App.ActiveUIDocument.Document.Delete (deletes);
        }

        /// <summary>
        /// The info sections are written through the ref parameters. The details flags decide which
        /// sections are filled.
        /// </summary>
        protected void GetElementInfo (DetailsType details, TElementInfo info, ref TOpeningAttributes attributes, ref TOpeningPlacement placement, ref TOpeningQuantitiesBase quantities)
        {
            using (FamilyInstance fi = baseHandler.App.ActiveUIDocument.Document.GetElement (info.Header.Id.ElementId ()) as FamilyInstance)
            {
                if (fi == null) throw new ArgumentException ($"Instance not found: {(string)info.Header.Id}");

                DumpElementsCommon (details, fi, info);

                // Head and sill heights are read before any flag check because the fallback cut
                // height and the placement's Lower use them.
                double headHeight = fi.get_Parameter (BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM).BT_AsDouble ();
                double sillHeight = fi.get_Parameter (BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM).BT_AsDouble ();

                if (details.HasFlag (DetailsType.SELECT_GEOMETRY))
                {
                    info.Geometry.OutlineNormal = fi.FacingOrientation.ToPoint3D ();
                    // Geometry comes from the family type, not the placed instance, and includes
                    // non-visible objects.
                    DumpGeometry (fi.Symbol.get_Geometry (new Options () { IncludeNonVisibleObjects = true }), info.Geometry);
                }

                // lowerHeight is computed only when attributes or quantities are requested. A
                // placement-only request therefore gets an offset of 0.
                double lowerHeight = 0;
                if (details.HasFlag (DetailsType.SELECT_ATTRIBUTES) || details.HasFlag (DetailsType.SELECT_QUANTITIES))
                {
                    //element geometry transformation
                    double angle = 0;
                    double thickness = 0;
                    if (fi.Host != null)
                    {
                        if (details.HasFlag (DetailsType.SELECT_ATTRIBUTES))
                        {
                            attributes.ParentId = fi.Host.Id.ToString ();
                        }
                        Wall wall = fi.Host as Wall;
                        if(wall != null)
                        {
                            angle = wall.Orientation.AngleOnPlaneTo (XYZ.BasisX, XYZ.BasisZ);
                        }
                        thickness = (fi.Host as HostObject).BT_Thickness ();
                    }
                    else
                    {
                        // An unhosted instance has no wall, so its own facing direction sets the
                        // rotation. A non-wall host leaves the angle at 0.
                        angle = fi.FacingOrientation.AngleOnPlaneTo (XYZ.BasisX, XYZ.BasisZ);
                    }

                    //get element geometry
                    Transform tr = Transform.CreateRotation (XYZ.BasisZ, angle);
                    BoundingBoxXYZ bbox = fi.BT_GetCutHoleBoundary (tr);
                    // The insertion point is rotated into the same frame as the boundary box, so
                    // their Y values can be compared.
                    XYZ insPoint = tr.OfPoint ((fi.Location as LocationPoint).Point);
                    double height = UnitUtils.ConvertFromInternalUnits (bbox.Max.Z - bbox.Min.Z, UnitTypeId.Meters);
                    double width = UnitUtils.ConvertFromInternalUnits (Math.Abs (bbox.Max.Y - bbox.Min.Y), UnitTypeId.Meters);
                    // This is the offset along Y from the insertion point to the box's center. For
                    // example, a Y range of 1 to 3 with an insertion Y of 1.5 gives 2 − 1.5 = 0.5.
                    // The value stays in internal units until placement converts it.
                    lowerHeight = (bbox.Max.Y + bbox.Min.Y) / 2- insPoint.Y;
                    Wall hostWall = fi.Host as Wall;
                    if (hostWall != null)
                    {
                        if (hostWall.Flipped)
                        {
                            lowerHeight = -lowerHeight;
                        }
                    }

                    // The type's DOOR_HEIGHT is used first. If that reads 0, head minus sill is
                    // used instead; for example, head 2.1 and sill 0.9 give 1.2. The result is
                    // then raised to at least the boundary height.
                    double cutHoleHeight = fi.Symbol.get_Parameter (BuiltInParameter.DOOR_HEIGHT).BT_AsDouble ();
                    if (cutHoleHeight == 0)
                    {
                        cutHoleHeight = headHeight - sillHeight;
                    }
                    if(cutHoleHeight < height) //must not be smaller than the cut hole boundary height
                    {
                        cutHoleHeight = height;
                    }
                    //height and width
                    if (details.HasFlag (DetailsType.SELECT_ATTRIBUTES))
                    {
                        // Instance parameters are added first and type parameters second, both
                        // into the same collection.
                        DumpParameters (fi.Parameters, attributes.ObjectParameters);
                        DumpParameters (fi.Symbol.Parameters, attributes.ObjectParameters);

                        attributes.Height = cutHoleHeight;
                        attributes.Width = width;
                        attributes.Name = fi.Symbol.Family.Name;
                    }

                    if (details.HasFlag (DetailsType.SELECT_QUANTITIES))
                    {
                        //quantities
                        quantities.HeadHeight.Nominal = fi.get_Parameter (BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM).BT_AsDouble ();
                        // Opposite and reveal head heights copy the nominal value, and the sill
                        // heights below do the same.
                        quantities.HeadHeight.Opposite = quantities.HeadHeight.Nominal;
                        quantities.HeadHeight.Reveal = quantities.HeadHeight.Nominal;

                        quantities.SillHeight.Nominal = fi.get_Parameter (BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM).BT_AsDouble ();
                        quantities.SillHeight.Opposite = quantities.SillHeight.Nominal;
                        quantities.SillHeight.Reveal = quantities.SillHeight.Nominal;

                        quantities.Volume.Net = fi.BT_NetVolume ();
                        // The gross volume is the bounding box of the opening through the host;
                        // for example, 2 × 1 × 0.3 gives 0.6. Thickness is 0 when there is no
                        // host.
                        quantities.Volume.Gross = height * width * thickness;

                        quantities.Surface.Net = fi.BT_NetArea ();
                        // This is the surface of that box, 2(hw + ht + tw); for example, h = 2, w
                        // = 1, t = 0.3 gives 2(2 + 0.6 + 0.3) = 5.8.
                        quantities.Surface.Gross = height * width * 2 + height * thickness * 2 + thickness * width * 2;

                        quantities.RevealSize.Height = cutHoleHeight;
                        quantities.RevealSize.Width = width;
                        // The opposite and nominal sizes all get the same height and width as the
                        // reveal.
                        quantities.OppositeSize = quantities.RevealSize;
                        quantities.RevealNominalSize = quantities.RevealSize;
                        quantities.OppositeNominalSize = quantities.RevealSize;
                    }
                }

                //placement
                if (details.HasFlag (DetailsType.SELECT_PLACEMENT))
                {
                    LocationCurve lc = fi.Host?.Location as LocationCurve;
                    if (lc != null)
                    {
                        // This is the instance's parameter along the host curve, measured from the
                        // curve's start parameter. For example, 12 − 2 = 10, plus a lowerHeight of
                        // 0.5 gives 10.5 feet, which converts to 3.2004 m.
                        placement.ObjectLocation = fi.HostParameter - lc.Curve.GetEndParameter (0);
                    }
                    else
                    {
                        placement.ObjectLocation = 0;
                    }
                    placement.ObjectLocation = UnitUtils.ConvertFromInternalUnits (placement.ObjectLocation + lowerHeight, UnitTypeId.Meters);
                    placement.DirectionX = fi.FacingOrientation.X;
                    placement.DirectionY = fi.FacingOrientation.Y;
                    // The sill height is stored exactly as BT_AsDouble returns it, with no
                    // conversion to meters here.
                    placement.Lower = sillHeight;
                    placement.DirectionZFollowsWall = false;
                    placement.FixPoint = TFixPoint.LEFT;
                }
            }
        }

        /// <summary>
        /// The element type argument is ignored, and the same operations are reported for every
        /// category.
        /// </summary>
        public TElementOperation GetFeatures (MelroBex.Handlers.Element.Definitions.TElementType aType)
        {
            return TElementOperation.Import | TElementOperation.Export | TElementOperation.Create;
        }

        /// <summary>
        /// This applies the same category filter as DeleteElements, so the two see the same set of
        /// elements. Ids are yielded lazily.
        /// </summary>
        protected IEnumerable<string> ListElements ()
        {

            using (FilteredElementCollector col = new FilteredElementCollector (baseHandler.App.ActiveUIDocument.Document))
            {
                var collectorIds = (from x in
                    col.OfClass (typeof (FamilyInstance))
                                    where ((x as FamilyInstance).Symbol.Family.FamilyCategoryId.IntegerValue == (int)TypeCategory)
                                    select x);
                foreach (Autodesk.Revit.DB.Element door in collectorIds)
                {
                    yield return door.Id.ToString ();
                }
            }
        }
    }
}
