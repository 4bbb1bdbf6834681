/*
 * Keeps target elements in a Revit project document in line with their parent elements. Each
 * element's user data may hold a synchronisation record naming a parent, a target and flags. The
 * records are kept per document, keyed by parent id and then by target id. Init builds this map
 * from walls, family instances, floors and roofs, and ProcessDocumentChanged rebuilds or prunes it
 * after each transaction. As an IUpdater, Execute refreshes records from modified elements and
 * calls ElementUpdated for each touched id, which copies heading, inclination, size, level, mirror
 * state and position from a parent onto every target it lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Xml.Linq;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.Exceptions;
using System.Drawing;
using MelroBex.UserData;
using MelroBex;
using System.Windows.Controls;
using System.Web.UI;
using MelroBex.Handlers.Element.Definitions;
using System.Windows.Media.Animation;
using MelroBex.SolveriaGeometry;

namespace Solveria.Addon {
    /// <summary>
    /// Implements Revit's IUpdater contract; GetElementFilter supplies the element classes the
    /// updater is meant to watch.
    /// </summary>
    class ElementSynchronizer : IUpdater {
        /// <summary>
        /// Built from the add-in id and a fixed GUID, and handed back unchanged by GetUpdaterId.
        /// </summary>
        UpdaterId updaterID;

        /// <summary>
        /// Counts Execute runs since the last reset in ProcessDocumentChanged or after the deferred
        /// commit; Execute does nothing once it exceeds 2, so at most three runs happen between
        /// resets.
        /// </summary>
        int nestLevel = 0;

        /// <summary>
        /// Init uses the same filter, so only walls, family instances, floors and roofs are found
        /// as record holders when the map is built.
        /// </summary>
        internal ElementFilter GetElementFilter() {
            return new ElementMulticlassFilter(new List<Type>() { typeof(Wall), typeof(FamilyInstance), typeof(Floor), typeof(RoofBase) });
        }

        /// <summary>
        /// Shape is document -&gt; parent id -&gt; target id -&gt; record; the same target id
        /// cannot appear twice under one parent because AddInfo uses Dictionary.Add.
        /// </summary>
        readonly Dictionary<Document, Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>> SynchronisedElements = new Dictionary<Document, Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>>();
        public ElementSynchronizer(AddInId addInId) {
            updaterID = new UpdaterId(addInId, new Guid("5c867fe1-9794-4b8a-bef3-12208b31244c"));
        }
        /// <summary>
        /// Initialise dataset of synchronised elements
        /// </summary>
        public void Init(Document doc) {
            // Family documents are skipped here and in every other entry point, so they never get
            // a map.
            if (doc == null || doc.IsFamilyDocument) return;
            // Clearing first matters because AddInfo throws on a target already listed under the
            // same parent.
            Clear(doc);
            FilteredElementCollector col = new FilteredElementCollector(doc).WherePasses(GetElementFilter());
            // One user-data object is passed to BT_GetUserData for every element in turn and is
            // disposed when the loop ends.
            using (SolveriaUserData ud = new SolveriaUserData()) {
                foreach (Autodesk.Revit.DB.Element el in col) {
                    el.BT_GetUserData(ud);
                    if (!ud.IsDefault() && ud.HasElementSynchronization()) {
                        // The record is looked up with the element's own id as text, while the map
                        // keys come from the record's ParentElement and TargetElement.
                        var info = ud.GetElementSynchronization(el.Id.ToString());
                        // Disabled records are never loaded, so their targets are not moved until
                        // a later change re-enables them.
                        if (info.IsEnabled()) {
                            AddInfo(doc, info);
                        }
                    }
                }
            }
        }
        public void Clear(Document doc) {
            SynchronisedElements.Remove(doc);
        }
        /// <summary>
        /// Resetting nestLevel at every document change lets Execute work again in the next
        /// transaction.
        /// </summary>
        internal void ProcessDocumentChanged(Autodesk.Revit.DB.Events.DocumentChangedEventArgs e) {
            nestLevel = 0;
            if (e.GetDocument().IsFamilyDocument) return;

            // Undo and redo can restore or remove many records at once, so the whole map is
            // rebuilt instead of patched.
            if (e.Operation == Autodesk.Revit.DB.Events.UndoOperation.TransactionUndone || e.Operation == Autodesk.Revit.DB.Events.UndoOperation.TransactionRedone) {
                Init(e.GetDocument());
            } else if (e.Operation == Autodesk.Revit.DB.Events.UndoOperation.TransactionCommitted) {
                // Deleted ids are dropped both as parents and as targets before added elements are
                // looked at.
                foreach (var id in e.GetDeletedElementIds())
                    ElementDeleted(e.GetDocument(), id);
                if (e.GetAddedElementIds().Count > 0) {
                    // ElementsAdded is an iterator, so nothing is registered here; it runs only
                    // when the deferred callback enumerates registeredElements.
                    var registeredElements = ElementsAdded(e.GetDocument(), e.GetAddedElementIds());
                    var d = e.GetDocument();
                    // The document cannot be modified inside the change event, so the sync runs in
                    // a callback raised through Common.RevitEvent, which opens its own transaction
                    // on the captured document.
                    Common.RevitEvent.Raise(app => {
                        using (var trans = new Transaction(d)) {
                            trans.Start("Update elements");
                            // commit stays false when no added element yields an enabled parent,
                            // and the empty transaction is then rolled back.
                            bool commit = false;
                            foreach (var id in registeredElements.Distinct()) {
                                commit = true;
                                ElementUpdated(d, id, false);
                            }
                            if (commit) {
                                trans.Commit();
                                // Reset after committing so that Execute runs triggered by this
                                // transaction do not block later ones.
                                nestLevel = 0;
                            } else {
                                trans.RollBack();
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs inside the transaction that changed watched elements. Because ElementsAdded is
        /// lazy, the Concat chain reaches it only after the modified and deleted ids have been
        /// passed to ElementUpdated. Parents it yields are synced afterwards, unless Distinct
        /// already saw them.
        /// </summary>
        public void Execute(UpdaterData data) {
            if (data.GetDocument().IsFamilyDocument || nestLevel > 2) return;
            nestLevel++;
            var registeredElements = ElementsAdded(data.GetDocument(), data.GetModifiedElementIds());

            foreach (var id in data.GetModifiedElementIds().Concat(data.GetDeletedElementIds()).Concat(registeredElements).Distinct()) {
                ElementUpdated(data.GetDocument(), id, false);
            }
        }

        /// <summary>
        /// Creates the per-document and per-parent dictionaries on demand; the final Add throws if
        /// the target is already under that parent.
        /// </summary>
        private void AddInfo(Document doc, ElementSynchronisationInfo info) {
            Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>> synchElements;
            if (!SynchronisedElements.TryGetValue(doc, out synchElements)) {
                synchElements = new Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>();
                SynchronisedElements.Add(doc, synchElements);
            }
            Dictionary<ElementId, ElementSynchronisationInfo> data;
            if (!synchElements.TryGetValue(info.ParentElement.ElementId(), out data)) {
                data = new Dictionary<ElementId, ElementSynchronisationInfo>();
                synchElements.Add(info.ParentElement.ElementId(), data);
            }
            data.Add(info.TargetElement.ElementId(), info);
        }

        /// <summary>
        /// For each existing element holding a record, it finds where the element is listed as a
        /// target. If the record is enabled and names the same parent, the entry is replaced in
        /// place; otherwise it is removed from that parent. For example, a target listed under P1
        /// whose record now names P2 is removed from P1, added under P2 by AddInfo, and P2 is
        /// yielded so the caller can push P2's state to it.
        /// </summary>
        private IEnumerable<ElementId> ElementsAdded(Document doc, IEnumerable<ElementId> elementsIds) {
            using (SolveriaUserData ud = new SolveriaUserData()) {
                foreach (ElementId id in elementsIds) {
                    Autodesk.Revit.DB.Element el = doc.GetElement(id);
                    if (el == null) 
                        continue;
                    el.BT_GetUserData(ud);
                    // Unlike Init, disabled records are processed here too, which is how disabling
                    // a record removes its entry.
                    if (ud.HasElementSynchronization()) {
                        Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>> synchElements;
                        if (!SynchronisedElements.TryGetValue(doc, out synchElements)) {
                            synchElements = new Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>();
                            SynchronisedElements.Add(doc, synchElements);
                        }
                        var info = ud.GetElementSynchronization(id.ToString());
                        var updated = false;
                        // Scans every parent's targets, so the cost grows with the number of
                        // records in the document.
                        foreach (var eldata in synchElements.Values) {
                            foreach (var info2 in eldata.Values) {
                                if (info2.TargetElement.ElementId() == id) {
                                    if (info.IsEnabled() && info.ParentElement.ElementId() == info2.ParentElement.ElementId()) {
                                        eldata[id] = info;
                                        updated = true;
                                    }
                                    else {
                                        eldata.Remove(id);
                                    }
                                    // Leaving the inner loop right after changing eldata avoids
                                    // continuing to enumerate a dictionary that was just modified.
                                    break;
                                }
                            }
                            if (updated) {
                                break;
                            }
                        }
                        if (!updated && info.IsEnabled()) {
                            AddInfo(doc, info);
                        }
                        if (info.IsEnabled()) {
                            yield return info.ParentElement.ElementId();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only does work when elementId is a parent key in the map. It returns -2 after handling a
        /// deleted parent and 0 in every other case. Parent values are read once, before any target
        /// is changed. Position is written last, and SetElementPosition re-reads the target's
        /// current position, so the move also corrects any shift caused by the rotation and
        /// resizing steps before it.
        /// </summary>
        public int ElementUpdated(Document doc, ElementId elementId, bool created) {
            if (SynchronisedElements.TryGetValue(doc, out var synchElements) 
                && synchElements.TryGetValue(elementId, out var synch)) {
                // skip if synch list is empty
                if (synch.Count == 0)
                    return 0;

                // GetElement yields null for an id that no longer exists, which is how a deleted
                // parent is recognised.
                var el = doc.GetElement(elementId);
                if (el == null) {
                    // parent element has been deleted, delete children synchronised by existence
                    foreach (var info in synch.Values) {
                        if (info.SyncExistence) {
                            // Only targets flagged SyncExistence are deleted; the others stay in
                            // the model but lose their link when the parent key is removed.
                            doc.Delete(info.TargetElement.ElementId());
                        }
                    }
                    // remove synch info for this element
                    synchElements.Remove(elementId);
                    return -2;
                }
                // An exception ends syncing for the remaining targets of this parent, while
                // changes already made to earlier targets stay in the transaction.
                try {
                    var parentFlipped = IsElementFlipped(el);
                    var parentHeading = GetElementRotation(el);
                    var parentInclination = GetElementInclination(el);
                    GetElementDimensions(el, out var parentLength, out var parentHeight);

                    // True for a family instance hosted in a wall or an opening in a wall; the
                    // parent point is then measured along the host wall's curve.
                    bool isHosted = GetElementHostParameter(el, out var parentHostPrm, out var parentHostSize, out var hostFlipped);

                    foreach (var data in synch.Values) {
                        var childElem = doc.GetElement(data.TargetElement.ElementId());
                        if (childElem == null) continue;

                        XYZ parentPosition;
                        if (isHosted) {
                            // PositionOrigin picks a point across the hosted element's width. For
                            // example, a host parameter of 5, a width of 2 and an origin of 0.25
                            // give a shift of 2*0.25 - 2/2 = -0.5 and a point at 4.5, while an
                            // origin of 0.5 gives the centre. A flipped host wall mirrors the
                            // shift.
                            var shift = parentHostSize * data.PositionOrigin - parentHostSize / 2;
                            if (hostFlipped)
                                shift = -shift;
                            parentPosition = GetElementPosition(el, parentHostPrm + shift, false, data.PositionReference, data.PositionOriginZ);
                        } else {
                            // For unhosted parents, PositionOrigin is a fraction of the parent's
                            // curve, with 0 at the start and 1 at the end.
                            parentPosition = GetElementPosition(el, data.PositionOrigin, true, data.PositionReference, data.PositionOriginZ);
                        }


                        if (data.SyncHeading) {
                            SetElementRotation(childElem, parentHeading + data.HeadingOffset);
                        }
                        if (data.SyncInclination) {
                            SetElementInclination(childElem, parentInclination + data.InclinationOffset);
                        }
                        if (data.SyncLength) {
                            // An empty parameter name makes SetElementLength and SetElementHeight
                            // fall back to the built-in length or head-height parameter.
                            SetElementLength(childElem, parentLength, data.SyncLengthParameter.ToString());
                        }
                        if (data.SyncHeight) {
                            SetElementHeight(childElem, parentHeight, data.SyncHeigthParameter.ToString());
                        }
                        // A failure to set the level parameter is swallowed so that the remaining
                        // flags for this target still apply.
                        if (data.SyncFloorIndex && childElem.LevelId != el.LevelId) {
                            try {
                                childElem.get_Parameter(BuiltInParameter.LEVEL_PARAM).Set(el.LevelId);
                            } catch (Exception) { }
                        }
                        if (data.SyncMirror) {
                            // FlippedMirror makes the target take the opposite flip state to its
                            // parent.
                            SetElementFlipped(childElem, data.FlippedMirror ? !parentFlipped : parentFlipped);
                        }

                        // The three offsets form a Point3D that ToInternalXYZ converts before it
                        // is added to the parent point.
                        XYZ parentOffset = new Point3D(data.PositionOffsetX, data.PositionOffsetY, data.PositionOffsetZ).ToInternalXYZ();
                        // LCS adds the offset in world axes, OCS first turns it with the parent's
                        // heading and inclination, and Elevation copies only the parent point's Z.
                        if (data.SyncPosition == TPositionSynchronisation.LCS) {
                            parentPosition = parentPosition + parentOffset;
                            SetElementPosition(childElem, parentPosition);
                        } else if (data.SyncPosition == TPositionSynchronisation.OCS) {
                            // Multiply applies the right-hand transform first, so the offset is
                            // turned about Z by the heading and then about X by the inclination.
                            var offsetDistance = Transform.CreateRotation(XYZ.BasisX, parentInclination).Multiply(Transform.CreateRotation(XYZ.BasisZ, parentHeading)).OfVector(parentOffset);
                            parentPosition = parentPosition + offsetDistance;
                            SetElementPosition(childElem, parentPosition);
                        } else if (data.SyncPosition == TPositionSynchronisation.Elevation) {
                            SetElementElevation(childElem, parentPosition.Z);
                        }
                    }
                }
                catch (Exception) {
                }
            }
            return 0;
        }

        /// <summary>
        /// Family instances use the named parameter or the head height, walls their user height and
        /// floors their height above level; other types are left unchanged.
        /// </summary>
        private void SetElementHeight(Autodesk.Revit.DB.Element target, double height, string heightParameter) {
            if (target is FamilyInstance fi) {
                var param = heightParameter.Length > 0 ? fi.ParametersMap[heightParameter] : fi.get_Parameter(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM);
                if (param == null) return;
                param.Set(height);
            } else if (target is Wall wall) {
                wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(height);
            } else if (target is Floor floor) {
                floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).Set(height);
            }
        }

        /// <summary>
        /// Family instances take the length through a parameter. A straight curve-based element
        /// keeps its start point and gets a new end at raw line parameter 'length'. Other curves
        /// are left as they are.
        /// </summary>
        private void SetElementLength(Autodesk.Revit.DB.Element target, double length, string lengthParameter) {
            if (target is FamilyInstance fi) {
                var param = lengthParameter.Length > 0 ? fi.ParametersMap[lengthParameter] : fi.get_Parameter(BuiltInParameter.INSTANCE_LENGTH_PARAM);
                if (param == null) return;
                param.Set(length);
            } else if (target.Location is LocationCurve lc && lc.Curve is Line line) {
                XYZ p = line.Evaluate(length, false);
                lc.Curve = Line.CreateBound(lc.Curve.GetEndPoint(0), p);
            }            
        }

        /// <summary>
        /// Flips only when the current state differs, so repeated syncs do not toggle the element
        /// back and forth.
        /// </summary>
        private void SetElementFlipped(Autodesk.Revit.DB.Element target, bool v) {
            if (target is Wall wall) {
                if (wall.Flipped != v) {
                    wall.Flip();
                }
            } else if (target is FamilyInstance fi) {
                if (fi.FacingFlipped != v) {
                    fi.flipFacing();
                }
            }
        }

        /// <summary>
        /// Drops the id as a parent key and as a target under every parent. Targets of a removed
        /// parent are not deleted here, and the method returns 0 in every case.
        /// </summary>
        public int ElementDeleted(Document doc, ElementId aElement) {
            if (!SynchronisedElements.TryGetValue(doc, out var synchElements)) {
                return 0;
            }
            synchElements.Remove(aElement);
            foreach (var data in synchElements.Values) {
                data.Remove(aElement);
            }

            return 0;
        }

        private void SetElementHostParameter(Autodesk.Revit.DB.Element target, double v) {
        }

        /// <summary>
        /// For a wall-hosted instance, it turns the cut boundary by minus the wall heading so that
        /// the wall runs along X. The host parameter is then moved to the box centre. For example,
        /// a turned location at X 10 with a box from 9 to 12 gives a centre of 10.5, an offset of
        /// 0.5 and a width of 3.
        /// </summary>
        private bool GetElementHostParameter(Autodesk.Revit.DB.Element element, out double hostParam, out double width, out bool hostFlipped) {
            hostParam = 0;
            width = 0;
            hostFlipped = false;

            if (element is FamilyInstance fi) {
                if (fi.Host is Wall) {
                    var hostPrm = fi.HostParameter;
                    var hostRotation = GetElementRotation(fi.Host);
                    var transform = Transform.CreateRotation(XYZ.BasisZ, -hostRotation);
                    var hostBb = fi.BT_GetCutHoleBoundary(transform);
                    // A Min.X of double.MaxValue is treated as "no cut boundary", so the turned
                    // geometry box is used instead.
                    if (hostBb.Min.X == double.MaxValue) {
                        hostBb = fi.get_Geometry(new Options()).GetTransformed(transform).GetBoundingBox();
                    }
                    var loc_pt = fi.Location as LocationPoint;
                    var turnedLocation = transform.OfPoint(loc_pt.Point);
                    var offset = (hostBb.Max.X + hostBb.Min.X) / 2 - turnedLocation.X;
                    hostPrm += offset;
                    hostParam = hostPrm;
                    width = hostBb.Max.X - hostBb.Min.X;
                    if (fi.Host is Wall wall) {
                        hostFlipped = wall.Flipped;
                    }
                    return true;
                }
            } else if (element is Opening opening) {
                if (opening.Host != null && opening.Host is Wall) {
                    XYZ center = (opening.BoundaryRect[0] + opening.BoundaryRect[1]) / 2;
                    var lc = opening.Host.Location as LocationCurve;
                    if (lc != null) {
                        center = new XYZ(center.X, center.Y, lc.Curve.GetEndPoint(0).Z);
                        hostParam = center.DistanceTo(lc.Curve.GetEndPoint(0));
                        return true;
                    }                    
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the heading from the first end to the second; unbound curves are sampled at raw
        /// parameters 0 and 1.
        /// </summary>
        private double LocationCurveRotation(LocationCurve lc) {
            XYZ p1, p2;
            if (lc.Curve.IsBound) {
                p1 = lc.Curve.GetEndPoint(0);
                p2 = lc.Curve.GetEndPoint(1);
            } else {
                p1 = lc.Curve.Evaluate(0.0, false);
                p2 = lc.Curve.Evaluate(1.0, false);
            }

            return VectAngle(p2, p1);
        }

        /// <summary>
        /// Returns the plan angle from a to b in radians, in (-π, π]; with no a given, it is the
        /// direction of the vector b itself.
        /// </summary>
        private double VectAngle(XYZ b, XYZ a = null) {
            if (a == null) {
                a = new XYZ();
            }
            var dx = b.X - a.X;
            return Math.Atan2(b.Y - a.Y, dx);
        }

        /// <summary>
        /// Hosted instances report their host's flip state; unhosted instances and all other types
        /// count as not flipped.
        /// </summary>
        private bool IsElementFlipped(Autodesk.Revit.DB.Element element) {
            if (element is Wall wall) {
                return wall.Flipped;
            } else if (element is FamilyInstance fi) {
                if (fi.Host != null) {
                    return IsElementFlipped(fi.Host);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the heading about Z in radians. Hosted instances and openings use their host's
        /// heading, and unhosted instances use their hand orientation.
        /// </summary>
        private double GetElementRotation(Autodesk.Revit.DB.Element element) {
            if (element is Wall wall) {
                double angle = LocationCurveRotation(wall.Location as LocationCurve);
                // change direction if wall is flipped
                if (wall.Flipped) {
                    // For example, a wall running along -X gives π, which becomes 0 when flipped.
                    // A wall along +Y gives π/2, which becomes -π/2 and then 3π/2, so flipped
                    // walls fall in [0, 2π).
                    angle -= Math.PI;
                    if (angle < 0)
                        angle += 2 * Math.PI;
                }
                return angle;
            } else if (element is FamilyInstance fi) {
                if (fi.Host != null) {
                    return GetElementRotation(fi.Host);
                }
                return VectAngle(fi.HandOrientation);
            } else if (element is BeamSystem bs) {
                return VectAngle(bs.Direction);
            } else if (element is Opening opening) {
                return GetElementRotation(opening.Host);
            } else if (element is View view) {
                return VectAngle(view.ViewDirection);
            }
            return 0;
        }

        /// <summary>
        /// Non-family elements always report 0. For example, a Z axis of (0,0,1) gives 0 and
        /// (0,-1,0) gives π/2.
        /// </summary>
        private double GetElementInclination(Autodesk.Revit.DB.Element element) {
            if (element is FamilyInstance fi) {
                // tilt about X, as SetElementInclination turns it
                var axisZ = fi.GetTransform().BasisZ;
                return Math.Atan2(-axisZ.Y, axisZ.Z);
            }
            return 0;
        }

        /// <summary>
        /// Family instances use the head-height and length parameters first and fill zero values
        /// from a bounding box; heightOnly skips the box when only the length is missing. Any
        /// element with a location curve ends up with its curve length as the length.
        /// </summary>
        private void GetElementDimensions(Autodesk.Revit.DB.Element element, out double length, out double height, bool heightOnly = false) {
            length = 0.0;
            height = 0.0;
            if (element is FamilyInstance fi) {
                height = fi.get_Parameter(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM)?.AsDouble() ?? 0;
                length = fi.get_Parameter(BuiltInParameter.INSTANCE_LENGTH_PARAM)?.AsDouble() ?? 0;
                // fallback to bounding box if not LCS or geometry based dimensions has not been found
                if (height == 0 || (length == 0 && !heightOnly)) {
                    BoundingBoxXYZ bb;
                    bool rotatedBB = false;
                    try {
                        double hostRotationOZ = 0;
                        if (fi.Host is Wall wall) {
                            hostRotationOZ = wall.Orientation.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ);
                        }
                        var rotationZ = Transform.CreateRotation(XYZ.BasisZ, hostRotationOZ);
                        // The rotation maps the wall's orientation vector onto X, so the wall's
                        // run lies along Y, which is why a rotated box measures length on Y.
                        // Without a host wall the angle is 0.
                        bb = fi.BT_GetCutHoleBoundary(rotationZ);
                        rotatedBB = true;
                    } catch (Exception e) {
                        // When the cut boundary cannot be built, the world-aligned box is used and
                        // the length is taken along X.
                        bb = fi.get_BoundingBox(null);
                    }

                    if (height == 0) {
                        // Diameter minus elevation is used as the height, raised to the box's Z
                        // extent when that is larger.
                        height = (fi.get_Parameter(BuiltInParameter.INSTANCE_DIAMETER_PARAM)?.AsDouble() ?? 0) - (fi.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM)?.AsDouble() ?? 0);
                        double heightBb = bb.Max.Z - bb.Min.Z;
                        if (height < heightBb) {
                            height = heightBb;
                        }
                    }
                    if (length == 0) {
                        if (rotatedBB) {
                            length = bb.Max.Y - bb.Min.Y;
                        }
                        else {
                            length = bb.Max.X - bb.Min.X;
                        }
                        
                    }
                }
            } else if (element is Wall wall) {
                height = wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();
            } else if (element is Floor floor) {
                height = floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble();
            }

            if (element.Location is LocationCurve lc) {
                length = lc.Curve.Length;
            }
        }
        /// <summary>
        /// Position element on lcs using portion
        /// </summary>
        /// <param name="element"></param>
        /// <param name="portion">Portion measured on lcs.</param>
        /// <param name="percentPortion">Portion values are a fraction of the lcs length.</param>
        /// <param name="reference"></param>
        /// <param name="zPortion">Portion of height to add to position. 1 means 1 height of element.</param>
        /// <returns></returns>
        private XYZ GetElementPosition(Autodesk.Revit.DB.Element element, double portion, bool percentPortion, int reference, double zPortion) {
            XYZ pos = null;
            // For an instance on a curve-hosted element, the point comes from the host's curve,
            // with portion made relative to the curve's start parameter; for example, parameters
            // starting at 2 and a portion of 5 give 3 along the host. Z comes from the instance's
            // own point.
            if (element is FamilyInstance fi && fi.Host?.Location is LocationCurve hostLc) {
                portion -= hostLc.Curve.GetEndParameter(0);
                XYZ hostPosition = GetElementPosition(fi.Host, portion, percentPortion, reference, 0);
                var loc_pt = element.Location as LocationPoint;
                if (loc_pt != null) {
                    hostPosition = new XYZ(hostPosition.X, hostPosition.Y, loc_pt.Point.Z);
                }
                pos = hostPosition;
            }
            if (pos == null) {
                if (element.Location is LocationPoint lp) {
                    pos = lp.Point;
                } else if (element.Location is LocationCurve lc) {
                    double width = 0;
                    bool flipped = false;
                    if (element is Wall wall) {
                        width = wall.WallType.Width;
                        flipped = wall.Flipped;
                    }
                    double shft = 0;
                    // reference is read as a percentage across the wall width. For a width of 0.8,
                    // a reference of 0 shifts by +0.4, 50 by 0 and 100 by -0.4. A flipped wall
                    // negates the shift, and Wire skips it.
                    if (reference != (int)TPositionReference.Wire) {
                        shft = (50 - reference) * width / 100;
                        if (flipped) {
                            shft = -shft;
                        }
                    }

                    pos = VectPosition(lc.Curve.GetEndPoint(0), lc.Curve.GetEndPoint(1), portion, percentPortion, shft);
                } else {
                    // Elements without a point or curve use the box centre in plan at the box
                    // bottom.
                    var bb = element.get_BoundingBox(null);
                    var center = (bb.Min + bb.Max) / 2;
                    pos = new XYZ(center.X, center.Y, bb.Min.Z);
                }
            }
            // zPortion is measured in element heights, so 0.5 lifts the point by half the height.
            if (zPortion != 0) {
                GetElementDimensions(element, out _, out double height, true);
                pos = pos + new XYZ(0, 0, zPortion * height);
            }
            return pos;
        }

        /// <summary>
        /// With percentPortion, portion is a fraction of a-&gt;b; otherwise it is a distance along
        /// the unit direction. reference then moves the point sideways along (dy, -dx). For
        /// example, a=(0,0,0), b=(10,0,0), 0.3 as a percent and reference 0.4 give (3,-0.4,0).
        /// </summary>
        private XYZ VectPosition(XYZ a, XYZ b, double portion, bool percentPortion, double reference) {
            var pt = a;
            var vector = b - a;
            if (percentPortion) {
                pt = pt + portion * vector;
            }
            vector = vector.Normalize();
            if (!percentPortion) {
                pt = pt + portion * vector;
            }
            if (reference != 0) {
                vector = new XYZ(vector.Y, -vector.X, 0);
                pt = pt + reference * vector;
            }
            return pt;
        }

        /// <summary>
        /// Absolute tolerance of 1e-9, used for angles and elevations.
        /// </summary>
        private bool IsAlmostEqual(double a, double b) {
            return Math.Abs(a - b) < 1e-9;
        }

        /// <summary>
        /// Turns about a vertical axis through the element's start or location point, by the
        /// difference from its current heading.
        /// </summary>
        private void SetElementRotation(Autodesk.Revit.DB.Element element, double rotation) {
            double cur = GetElementRotation(element);
            if (!IsAlmostEqual(cur, rotation)) {
                element.Location.Rotate(Line.CreateUnbound(GetElementPosition(element, 0, false, (int)TPositionReference.Wire, 0), XYZ.BasisZ), (rotation - cur));
            }
        }

        /// <summary>
        /// Turns about an axis parallel to world X through the element's own point, by the
        /// difference from its current inclination.
        /// </summary>
        private void SetElementInclination(Autodesk.Revit.DB.Element element, double inclination) {
            double cur = GetElementInclination(element);
            if (!IsAlmostEqual(cur, inclination)) {
                element.Location.Rotate(Line.CreateUnbound(GetElementPosition(element, 0, false, (int)TPositionReference.Wire, 0), XYZ.BasisX), (inclination - cur));
            }
        }

        /// <summary>
        /// The current point is read with portion 0 and no side shift, so for curve elements the
        /// first end point is matched to the target position.
        /// </summary>
        private void SetElementPosition(Autodesk.Revit.DB.Element element, XYZ position) {
            var pos = GetElementPosition(element, 0, false, (int)TPositionReference.Wire, 0);
            if (!pos.IsAlmostEqualTo(position)) {
                if (element.Location is LocationPoint lp) {
                    lp.Point = position;
                } else {
                    element.Location.Move(position - pos);
                }
            }
        }

        /// <summary>
        /// Moves only vertically, keeping the plan position read the same way as in
        /// SetElementPosition.
        /// </summary>
        private void SetElementElevation(Autodesk.Revit.DB.Element element, double elevation) {
            var pos = GetElementPosition(element, 0, false, (int)TPositionReference.Wire, 0);
            if (!IsAlmostEqual(pos.Z, elevation)) {
                XYZ newPos = new XYZ(pos.X, pos.Y, elevation);
                element.Location.Move(newPos - pos);
            }
        }

        public UpdaterId GetUpdaterId() {
            return updaterID;
        }

        /// <summary>
        /// Puts the updater in Revit's grids, levels and reference planes priority group, which
        /// orders it among other updaters.
        /// </summary>
        public ChangePriority GetChangePriority() {
            return ChangePriority.GridsLevelsReferencePlanes;
        }

        public string GetUpdaterName() {
            return "Element Synchroniser";
        }

        public string GetAdditionalInformation() {
            return "Automatically synchronises positions of requested elements to their hosts";
        }
    }



}
