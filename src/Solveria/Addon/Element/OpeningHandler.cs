/*
 * Exposes the Revit Opening elements of the active document: ListOpenings yields their id strings,
 * DeleteOpenings removes those whose ids are given, and GetOpeningInfo fills an opening record
 * from one id. GetOpeningInfo takes shared data from the host when there is one. It then measures
 * the cut through a bounding box taken in a frame turned to follow a host wall, and converts
 * lengths from Revit internal feet to meters.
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
    class OpeningHandler : BaseTypeHandler, IOpeningHandler
    {
        public OpeningHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler, attributeHandler)
        {

        }

        public void DeleteOpenings(IEnumerable<string> ids)
        {
            // Matching ids are gathered first, and deletion runs only after the collector is
            // disposed. Ids that name no Opening are skipped, and a duplicate id matches only once
            // because each element is visited once. Document.Delete changes the model, so the
            // caller must have a transaction open.
            ICollection<ElementId> todelete = new List<ElementId>();

            using (var col = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                var elements = col
                    .OfClass(typeof(Opening))
                    .Where(x => ids.Contains(x.Id.ToString()));

                foreach (var element in elements)
                    todelete.Add(element.Id);
            }

            baseHandler.App.ActiveUIDocument.Document.Delete(todelete);
        }


        public TElementOperation GetFeatures(TElementType aType)
        {
            return TElementOperation.Delete | TElementOperation.GetInfo | TElementOperation.SetInfo;
        }

        public void GetOpeningInfo(DetailsType details, ref TOpeningInfo info)
        {
            using (var opening = baseHandler.App.ActiveUIDocument.Document.GetElement(((string)info.Header.Id).ElementId()) as Opening)
            {
                if (opening == null) throw new ArgumentException("Opening not found: " + info.Header.Id);

                // When the opening has a host, the common element data comes from the host rather
                // than from the opening itself.
                DumpElementsCommon(details, opening.Host ?? opening, info);

                if (details.HasFlag(DetailsType.Geometry))
                {
                    Wall wall = opening.Host as Wall;
                    if (wall != null)
                    {
                        info.Geometry.OutlineNormal = wall.Orientation.ToPoint3D();
                    }

                    DumpGeometry(opening.get_Geometry(new Options()), info.Geometry);
                }

                // Orientation stays 0 unless the host is a wall. A wall whose Orientation already
                // points along +X also gives 0, and the rotation below is then the identity.
                double orientation = 0;
                if (opening.Host != null)
                {
                    info.Attributes.ParentId = opening.Host.Id.ToString();
                    Wall hostWall = opening.Host as Wall;
                    if (hostWall != null)
                        orientation = hostWall.Orientation.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ);
                }

                Transform tr = Transform.CreateRotation(XYZ.BasisZ, orientation);

                // The box's Z extent is read as height and its Y extent as width, both converted
                // from internal feet to meters, so a 7 ft span becomes 2.1336 m.
                BoundingBoxXYZ bbox = opening.BT_GetCutHoleBoundary(tr);

                double height = UnitUtils.ConvertFromInternalUnits(bbox.Max.Z - bbox.Min.Z,  DisplayUnitType.DUT_METERS);
                double width = UnitUtils.ConvertFromInternalUnits(Math.Abs(bbox.Max.Y - bbox.Min.Y), DisplayUnitType.DUT_METERS);

                if (details.HasFlag(DetailsType.Attributes))
                {
                    info.Attributes.Name = opening.Name;
                    info.Attributes.Height = height;
                    info.Attributes.Width = width;
                }

                if (details.HasFlag(DetailsType.Placement))
                {
                    // Only a rectangular boundary yields a center, the midpoint of its two
                    // corners; any other shape leaves ObjectLocation at 0.
                    XYZ center = opening.IsRectBoundary ? (opening.BoundaryRect[0] + opening.BoundaryRect[1]) / 2 : null;
                    LocationCurve lCurve = opening.Host?.Location as LocationCurve;
                    if (lCurve != null && center != null)
                    {
                        // Moving the center to the start point's height makes the distance
                        // horizontal: start (0,0,0) and center (3,4,5) give 5 ft, stored as 1.524
                        // m after the conversion below.
                        center = new XYZ(center.X, center.Y, lCurve.Curve.GetEndPoint(0).Z);
                        info.Placement.ObjectLocation = center.DistanceTo(lCurve.Curve.GetEndPoint(0));
                    }
                    else
                        info.Placement.ObjectLocation = 0;
                    info.Placement.ObjectLocation = UnitUtils.ConvertFromInternalUnits(info.Placement.ObjectLocation, DisplayUnitType.DUT_METERS);

                    Wall w = opening.Host as Wall;
                    if (w != null)
                    {
                        XYZ v = w.Orientation;
                        // On a flipped wall the reported direction is reversed, so DirectionX and
                        // DirectionY point the other way.
                        if (w.Flipped)
                            v = -v;

                        info.Placement.DirectionX = v.X;
                        info.Placement.DirectionY = v.Y;
                    }

                    info.Placement.Lower = UnitUtils.ConvertFromInternalUnits(bbox.Min.Z, DisplayUnitType.DUT_METERS);

                    info.Placement.DirectionZFollowsWall = false;
                    info.Placement.FixPoint = TFixPoint.CenterLine;
                    info.Placement.ShapeType = opening.IsRectBoundary ? TOpeningShapeType.Box : TOpeningShapeType.Arbitrary;
                    // A host that is not a wall, and an opening with no host at all, are marked
                    // vertical.
                    info.Placement.Vertical = opening.Host is Wall ? false : true;
                }
            }
        }

        public IEnumerable<string> ListOpenings()
        {
            using (var col = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                var elements = col
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(Opening))
                    .ToElementIds();

                foreach (var element in elements)
                    yield return element.ToString();
            }
        }

        public string SetOpeningInfo(DetailsType details, TOpeningInfo info)
        {
            throw new NotImplementedException();
        }
    }
}
