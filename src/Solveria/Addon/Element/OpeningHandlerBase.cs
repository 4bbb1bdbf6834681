/*
 * Shared base for handlers whose elements are family instances of one category, set by the
 * BuiltInCategory given to the constructor. ListElements and DeleteElements select the instances
 * whose family category equals it, and GetElementInfo fills a caller's attribute, placement and
 * quantity records for one instance. GetElementInfo reads the head and sill height parameters and
 * measures the cut hole in a frame rotated to the host wall or to the instance's facing. From that
 * box it derives size, offsets and box-shaped gross quantities. The caller passes the records by
 * ref, so the values written here reach it.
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
        /// Compared with each family's FamilyCategoryId by integer value, so only instances of this
        /// category are listed or deleted.
        /// </summary>
        private readonly BuiltInCategory TypeCategory;

        public OpeningHandlerBase(ElementHandler baseHandler, AttributeHandler attributeHandler, BuiltInCategory typeCategory) : base(baseHandler, attributeHandler)
        {
            TypeCategory = typeCategory;
        }

        protected void DeleteElements(IEnumerable<string> ids)
        {
            // Ids are collected while the collector is open, and deletion runs after it is
            // disposed. Unmatched ids are ignored, and Document.Delete needs a transaction already
            // opened by the caller.
            ICollection<ElementId> todelete = new List<ElementId>();

            using (var col = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                var elements = col
                    .OfClass(typeof(FamilyInstance))
                    .Where(x => (x as FamilyInstance).Symbol.Family.FamilyCategoryId.IntegerValue == (int)TypeCategory)
                    .Where(x => ids.Contains(x.Id.ToString()));

                foreach (var element in elements)
                    todelete.Add(element.Id);
            }

            baseHandler.App.ActiveUIDocument.Document.Delete(todelete);
        }

        protected void GetElementInfo(DetailsType details, 
            TElementInfo info,
            ref TOpeningAttributes attributes,
            ref TOpeningPlacement placement,
            ref TOpeningQuantitiesBase quantities)
        {
            using (var instance = baseHandler.App.ActiveUIDocument.Document.GetElement(info.Header.Id.ElementId()) as FamilyInstance)
            {
                if (instance == null) throw new ArgumentException("Instance not found: " + info.Header.Id);

                DumpElementsCommon(details, instance, info);

                if (details.HasFlag(DetailsType.Geometry))
                {
                    info.Geometry.OutlineNormal = instance.FacingOrientation.ToPoint3D();

                    DumpGeometry(instance.Symbol.get_Geometry(new Options() { IncludeNonVisibleObjects = true }), info.Geometry);
                }

                // Head and sill heights are read once here. The sill height becomes
                // placement.Lower unchanged, and head minus sill is the fallback cut-hole height.
                double offsetReveal = instance.get_Parameter(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM).BT_AsDouble();
                double offsetLower = instance.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM).BT_AsDouble();
                // offsetTreshold is computed only when Attributes or Quantities is requested, so a
                // request for Placement alone sets ObjectLocation without this offset.
                double offsetTreshold = 0;
                if (details.HasFlag(DetailsType.Attributes) || details.HasFlag(DetailsType.Quantities))
                {
                    double orientation = 0;
                    double thickness = 0;
                    // Orientation comes from a wall host, or from the instance's facing direction
                    // when there is no host; it stays 0 for a host that is not a wall.
                    if (instance.Host != null)
                    {
                        if( details.HasFlag(DetailsType.Attributes)) attributes.ParentId = instance.Host.Id.ToString();
                        Wall rwall = instance.Host as Wall;
                        if (rwall != null)
                        {
                            orientation = rwall.Orientation.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ);
                        }
                        thickness = (instance.Host as HostObject).BT_Thickness();
                    }
                    else
                    {
                        orientation = instance.FacingOrientation.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ);
                    }

                    Transform tr = Transform.CreateRotation(XYZ.BasisZ, orientation);

                    BoundingBoxXYZ bbox = instance.BT_GetCutHoleBoundary(tr);
                    XYZ origin = tr.OfPoint((instance.Location as LocationPoint).Point);
                    double height = UnitUtils.ConvertFromInternalUnits(bbox.Max.Z - bbox.Min.Z, DisplayUnitType.DUT_METERS);
                    double width = UnitUtils.ConvertFromInternalUnits(Math.Abs(bbox.Max.Y - bbox.Min.Y), DisplayUnitType.DUT_METERS);

                    // offsetTreshold is how far the hole's center lies from the insertion point
                    // along Y in the rotated frame. A box from Y 1 to 4 with origin Y 2 gives 0.5,
                    // and -0.5 on a flipped wall.
                    offsetTreshold = (bbox.Max.Y + bbox.Min.Y) / 2 - origin.Y;
                    Wall host = (instance.Host as Wall);
                    if (host != null && host.Flipped)
                    {
                        offsetTreshold = -offsetTreshold;
                    }


                    // Height falls back twice. A GENERIC_HEIGHT of 0 uses head minus sill, for
                    // example 2.1 - 0.9 = 1.2, and a result below the measured box height, such as
                    // 1.25, is raised to that height.
                    double cutHoleHeight = instance.Symbol.get_Parameter(BuiltInParameter.GENERIC_HEIGHT).BT_AsDouble();
                    if( cutHoleHeight == 0)
                        cutHoleHeight = offsetReveal - offsetLower;
                    if (cutHoleHeight < height)
                        cutHoleHeight = height;

                    if (details.HasFlag(DetailsType.Attributes))
                    {
                        // Instance parameters are dumped first and the type's parameters after
                        // them, into the same collection.
                        DumpParameters(instance.Parameters, attributes.ObjectParameters);
                        DumpParameters(instance.Symbol.Parameters, attributes.ObjectParameters);

                        attributes.Height = cutHoleHeight;
                        attributes.Width = width;
                        attributes.Name = instance.Symbol.Family.Name;
                    }

                    if (details.HasFlag(DetailsType.Quantities))
                    {
                        quantities.HeadHeight.Nominal = instance.get_Parameter(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM).BT_AsDouble();
                        quantities.HeadHeight.Opposite = quantities.HeadHeight.Nominal;
                        quantities.HeadHeight.Reveal = quantities.HeadHeight.Nominal;
                        quantities.SillHeight.Nominal = instance.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM).BT_AsDouble();
                        quantities.SillHeight.Opposite = quantities.SillHeight.Nominal;
                        quantities.SillHeight.Reveal = quantities.SillHeight.Nominal;

                        quantities.Volume.Net = instance.BT_NetVolume();
                        // Gross values treat the hole as a box of height, width and host
                        // thickness: 2 by 1 by 0.3 gives a volume of 0.6 and a surface of 4 + 1.2
                        // + 0.6 = 5.8.
                        quantities.Volume.Gross = height * width * thickness;

                        quantities.Surface.Net = instance.BT_NetArea();
                        quantities.Surface.Gross = height * width * 2 + height * thickness * 2 + thickness * width * 2;

                        quantities.RevealSize.Height = cutHoleHeight;
                        quantities.RevealSize.Width = width;
                        // Reveal, opposite and both nominal sizes all take the same height and
                        // width.
                        quantities.OppositeSize = quantities.RevealSize;
                        quantities.RevealNominalSize = quantities.RevealSize;
                        quantities.OppositeNominalSize = quantities.RevealSize;
                    }
                }

                if (details.HasFlag(DetailsType.Placement))
                {
                    LocationCurve lCurve = instance.Host?.Location as LocationCurve;
                    if (lCurve != null)
                    {
                        // The location along the host is HostParameter minus the host curve's
                        // start parameter, plus offsetTreshold, converted to meters. A host
                        // without a location curve gives just the offset.
                        placement.ObjectLocation = instance.HostParameter - lCurve.Curve.GetEndParameter(0);
                    }
                    else
                        placement.ObjectLocation = 0;
                    placement.ObjectLocation = UnitUtils.ConvertFromInternalUnits(placement.ObjectLocation + offsetTreshold, DisplayUnitType.DUT_METERS);

                    // Direction is the instance's facing orientation, taken without any adjustment
                    // for a flipped wall.
                    placement.DirectionX = instance.FacingOrientation.X;
                    placement.DirectionY = instance.FacingOrientation.Y;

                    placement.Lower = offsetLower;

                    placement.DirectionZFollowsWall = false;
                    placement.FixPoint = TFixPoint.CenterLine;
                }
            }
        }

        public TElementOperation GetFeatures(TElementType aType)
        {
            // The same flags are returned whatever aType is.
            return TElementOperation.Delete | TElementOperation.GetInfo | TElementOperation.SetInfo;
        }

        protected IEnumerable<string> ListElements()
        {
            using (var col = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                // Every FamilyInstance is visited and filtered in memory by family category, and
                // the collector is disposed when enumeration ends.
                var elements = col
                    .OfClass(typeof(FamilyInstance))
                    .Where(x => (x as FamilyInstance).Symbol.Family.FamilyCategoryId.IntegerValue == (int)TypeCategory);

                foreach (var element in elements)
                    yield return element.Id.ToString();
            }
        }
    }
}
