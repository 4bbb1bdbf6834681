/*
 * Reads and deletes Revit Opening elements in the active document. ListOpenings yields their ids.
 * DeleteOpenings gathers the Openings whose ids are in the given set and removes them with one
 * Delete call. GetOpeningInfo resolves one id and takes shared data from the host when there is
 * one. It takes its size from the cut hole boundary in a frame rotated by the host wall's angle
 * and reports lengths in meters. SetOpeningInfo throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;

namespace Solveria.Addon.Element
{
    class OpeningHandler : BaseTypeHandler, IOpeningHandler
    {
        public OpeningHandler (ElementHandler baseHandler, AttributeHandler attributeHandler) : base (baseHandler, attributeHandler)
        {
        }
        public void DeleteOpenings (IEnumerable<string> ids)
        {
            // Ids that match no Opening are skipped without error, and repeated ids add nothing
            // because each element is visited once. Revit only allows Document.Delete inside an
            // open transaction, so the caller has to provide one.
            ICollection<ElementId> deletes = new List<ElementId> ();
            using (FilteredElementCollector col = new FilteredElementCollector (baseHandler.App.ActiveUIDocument.Document))
            {
                // For each Opening, ids.Contains scans the whole id sequence, so the cost grows
                // with openings times ids.
                var collectorIds = (from x in
                                   col.OfClass (typeof (Opening))
                                       where ids.Contains (x.Id.ToString ())
                                       select x);
                foreach (Autodesk.Revit.DB.Element item in collectorIds)
                {
                    deletes.Add (item.Id);
                }
            }
            // Deletion happens after the collector has been disposed. Every id is gathered first,
            // so the model is not changed while the collector is being iterated.
            baseHandler.App.ActiveUIDocument.Document.Delete (deletes);
        }

        public TElementOperation GetFeatures (TElementType aType)
        {
            return TElementOperation.Import | TElementOperation.Export | TElementOperation.Create;
        }

        public void GetOpeningInfo (DetailsType details, ref TOpeningInfo info)
        {
            //get element
            using (Opening op = baseHandler.App.ActiveUIDocument.Document.GetElement (info.Header.Id.ElementId ()) as Opening)
            {
                if (op == null) throw new ArgumentException ($"Opening not found: {(string)info.Header.Id}");

                // When the opening has a host, the common fields describe the host wall or floor
                // instead of the opening itself.
                DumpElementsCommon (details, op.Host ?? op, info);

                if (details.HasFlag (DetailsType.SELECT_GEOMETRY))
                {
                    Wall w = op.Host as Wall;
                    // OutlineNormal is set only for wall hosts. For other hosts it keeps whatever
                    // value it had before.
                    if (w != null)
                    {
                        info.Geometry.OutlineNormal = w.Orientation.ToPoint3D ();
                    }
                    DumpGeometry (op.get_Geometry (new Options ()), info.Geometry);
                }

                // The angle stays 0 for unhosted openings and for hosts that are not walls, so
                // their boundary is measured in model axes.
                double angle = 0;
                if (op.Host != null)
                {
                    info.Attributes.ParentId = op.Host.Id.ToString ();

                    Wall hostWall = op.Host as Wall;
                    if (hostWall != null)
                    {
                        // Rotating by this angle about Z turns the wall's orientation onto the X
                        // axis, so the wall runs along Y. That is why the width below is read from
                        // the Y extent.
                        angle = hostWall.Orientation.AngleOnPlaneTo (XYZ.BasisX, XYZ.BasisZ);
                    }
                }

                //get element geometry
                Transform tr = Transform.CreateRotation (XYZ.BasisZ, angle);
                BoundingBoxXYZ bbox = op.BT_GetCutHoleBoundary (tr);
                // Height is the Z extent and width is the absolute Y extent of the boundary box.
                // Both are converted from Revit internal feet to meters.
                double height = UnitUtils.ConvertFromInternalUnits (bbox.Max.Z - bbox.Min.Z, UnitTypeId.Meters);
                double width = UnitUtils.ConvertFromInternalUnits (Math.Abs (bbox.Max.Y - bbox.Min.Y), UnitTypeId.Meters);

                //height and width
                if (details.HasFlag (DetailsType.SELECT_ATTRIBUTES))
                {
                    info.Attributes.Name = op.Name;
                    info.Attributes.Height = height;
                    info.Attributes.Width = width;
                }


                if (details.HasFlag (DetailsType.SELECT_PLACEMENT))
                {
                    // For a rectangular boundary, the center is the midpoint of the two corners;
                    // for example, (0,0,1) and (2,0,3) give (1,0,2). Non-rectangular openings get
                    // null and fall through to location 0.
                    XYZ cPoint = op.IsRectBoundary ? ((op.BoundaryRect [0] + op.BoundaryRect [1]) / 2) : null;
                    LocationCurve lc = op.Host?.Location as LocationCurve;
                    if (lc != null && cPoint != null)
                    {
                        // Setting Z to the curve start's height turns the distance into a plan
                        // distance from the wall's start point. For example, a start of (0,0,0)
                        // and a center of (3,4,z) give 5 feet.
                        cPoint = new XYZ (cPoint.X, cPoint.Y, lc.Curve.GetEndPoint (0).Z);
                        info.Placement.ObjectLocation = cPoint.DistanceTo (lc.Curve.GetEndPoint (0));
                    }
                    else
                    {
                        info.Placement.ObjectLocation = 0;
                    }

                    // Both branches above leave the value in internal feet, so the conversion to
                    // meters is done once here.
                    info.Placement.ObjectLocation = UnitUtils.ConvertFromInternalUnits (info.Placement.ObjectLocation, UnitTypeId.Meters);

                    Wall wall = op.Host as Wall;
                    if (wall != null)
                    {
                        XYZ dir = wall.Orientation;
                        // A flipped wall reverses the reported direction, so the direction follows
                        // the wall's flip state and not only its stored orientation.
                        if (wall.Flipped)
                        {
                            dir = - dir;
                        }
                        info.Placement.DirectionX = dir.X;
                        info.Placement.DirectionY = dir.Y;
                    }

                    // Rotation about Z leaves Z unchanged, so the box's minimum Z can be used as
                    // the lower edge in model height.
                    info.Placement.Lower = UnitUtils.ConvertFromInternalUnits (bbox.Min.Z, UnitTypeId.Meters);
                    info.Placement.DirectionZFollowsWall = false;
                    info.Placement.FixPoint = TFixPoint.LEFT;
                    info.Placement.ShapeType = op.IsRectBoundary ? TOpeningShapeType.ospRectangle : TOpeningShapeType.ospPolygon;
                    // Vertical is true for every opening not hosted by a wall, including unhosted
                    // ones.
                    info.Placement.Vertical = !(op.Host is Wall);
                }
            }
        }

        public IEnumerable<string> ListOpenings ()
        {
            using (FilteredElementCollector col = new FilteredElementCollector (baseHandler.App.ActiveUIDocument.Document))
            {
                // Element types are excluded, so only placed openings are listed. Ids are yielded
                // lazily, as in the other list methods.
                var collectorIds = col.WhereElementIsNotElementType ().OfClass (typeof (Opening)).ToElementIds ();
                foreach (ElementId id in collectorIds)
                {
                    yield return id.ToString ();
                }
            }
        }

        public string SetOpeningInfo (DetailsType details, TOpeningInfo info)
        {
            throw new NotSupportedException ();
        }
    }
}
