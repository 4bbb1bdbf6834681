/*
 * Keeps chosen target elements in a Revit model matching the position, heading, inclination, size,
 * level and mirror state of a parent element. A per-document cache maps each parent to its targets
 * and is built from element user data by Init. The cache is kept current from document-changed
 * events and from Execute, which the updater calls. ElementUpdated then reads the parent's
 * geometry and writes it onto each target. Undo and redo rebuild the whole cache, while committed
 * transactions update it one element at a time.
 */
namespace Solveria.Addon
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;
    using MelroBex.SolveriaGeometry;
    using MelroBex.Handlers.Element;
    using MelroBex.UserData;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Dynamic model updater; the nestLevel counter limits how many times Execute re-runs on the
    /// changes that its own writes cause.
    /// </summary>
    internal class ElementSynchronizer : IUpdater
    {
        /// <summary>
        /// Cache keyed by document, then parent element id, then target element id. Each parent can
        /// drive several targets, and ElementDeleted and ElementsAdded keep a target under at most
        /// one parent.
        /// </summary>
        private readonly Dictionary<Document, Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>> SynchronisedElements
            = new Dictionary<Document, Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>>();

        private readonly UpdaterId updaterID = null;

        /// <summary>
        /// Counts the Execute calls since the last reset. ProcessDocumentChanged resets it, and so
        /// does a committed follow-up transaction. Execute stops working once it exceeds 2, so at
        /// most three nested passes run.
        /// </summary>
        private int nestLevel = 0;

        public ElementSynchronizer(AddInId addInId)
        {
            this.updaterID = new UpdaterId(addInId, new Guid("5C867FE1-9794-4B8A-BEF3-12208B31244C"));
        }

        /// <summary>
        /// Rebuilds the cache for one document from scratch by scanning every wall, family
        /// instance, floor and roof for stored synchronisation data. Family documents are ignored.
        /// </summary>
        public void Init(Document doc)
        {
            if (doc == null || doc.IsFamilyDocument)
            {
                return;
            }

            // Clearing first lets AddInfo use Dictionary.Add without colliding with entries left
            // from an earlier scan.
            this.Clear(doc);

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector = collector.WherePasses(this.GetElementFilter());

            // One user-data object is reused for every element; BT_GetUserData refills it on each
            // pass.
            using (var ud = new SolveriaUserData())
            {
                foreach (var elem in collector)
                {
                    elem.BT_GetUserData(ud);
                    if (ud.IsDefault() || !ud.HasElementSynchronization())
                    {
                        continue;
                    }

                    // The synchronisation record is looked up by the element's own id in string
                    // form, so each element holds the link that points at its parent.
                    var info = ud.GetElementSynchronization(elem.Id.ToString());
                    if (info.IsEnabled())
                    {
                        this.AddInfo(doc, info);
                    }
                }
            }
        }

        /// <summary>
        /// Drops all cached links for the document; a later Init or ElementsAdded creates the map
        /// again.
        /// </summary>
        public void Clear(Document doc)
        {
            this.SynchronisedElements.Remove(doc);
        }

        /// <summary>
        /// Handles document-changed events for project documents. Undo and redo rebuild the cache,
        /// because the reverted transaction may have changed any stored link. Only committed
        /// transactions update it incrementally, first for deletions and then for additions.
        /// </summary>
        internal void ProcessDocumentChanged(DocumentChangedEventArgs e)
        {
            // Each new user transaction starts the Execute nesting count again from zero.
            this.nestLevel = 0;

            if (e.GetDocument().IsFamilyDocument)
            {
                return;
            }

            if (e.Operation == UndoOperation.TransactionRedone
                || e.Operation == UndoOperation.TransactionUndone)
            {
                this.Init(e.GetDocument());
                return;
            }

            if (e.Operation != UndoOperation.TransactionCommitted)
            {
                return;
            }

            // Deletions are applied before additions so that a removed parent or target no longer
            // appears when new links are registered.
            foreach (var elementId in e.GetDeletedElementIds())
            {
                this.ElementDeleted(e.GetDocument(), elementId);
            }

            if (e.GetAddedElementIds().Count > 0)
            {
                // ElementsAdded is a lazy iterator, so none of its work, including reading user
                // data and changing the cache, happens here. It runs only when the callback below
                // enumerates the result.
                var registeredElements = this.ElementsAdded(e.GetDocument(), e.GetAddedElementIds());

                var doc = e.GetDocument();
                // The callback opens its own transaction named "Update elements" and pushes the
                // parents' current state onto their targets.
                Solveria.Common.RevitEvent.Raise(
                    app =>
                    {
                        using (var trans = new Transaction(doc))
                        {
                            trans.Start("Update elements");

                            var haveUpdates = false;
                            // Distinct stops a parent shared by several added targets from being
                            // synchronised more than once.
                            var validElements = registeredElements.Distinct();
                            foreach (var elementId in validElements)
                            {
                                haveUpdates = true;
                                ElementUpdated(doc, elementId, false);
                            }

                            // The transaction is committed only if at least one parent id came
                            // back; otherwise it is rolled back so that no empty transaction is
                            // left behind.
                            if (haveUpdates)
                            {
                                trans.Commit();
                                this.nestLevel = 0;
                            }
                            else
                            {
                                trans.RollBack();
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Updater entry point. Every modified id, together with the parents of any modified
        /// element that holds a synchronisation link, is treated as a possible parent.
        /// ElementUpdated returns -1 for ids that are not registered parents, so unrelated elements
        /// are skipped at low cost.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            var doc = data.GetDocument();
            // Writes to targets can trigger this updater again; after three nested runs the chain
            // stops.
            if (doc.IsFamilyDocument || this.nestLevel > 2)
            {
                return;
            }

            this.nestLevel++;
            var registeredElements = this.ElementsAdded(data.GetDocument(), data.GetModifiedElementIds());

            // The modified ids cover the case where a parent moved. The parents returned by
            // ElementsAdded cover the case where a target's own link changed and the parent must
            // be re-applied to it.
            var validElements = data.GetModifiedElementIds().Concat(registeredElements).Distinct();
            foreach (var e in validElements)
            {
                ElementUpdated(doc, e, false);
            }
        }

        /// <summary>
        /// Element classes whose user data Init scans. The same filter can be used to register the
        /// updater's triggers.
        /// </summary>
        internal ElementFilter GetElementFilter()
        {
            var types = new List<Type>
            {
                typeof(Wall),
                typeof(FamilyInstance),
                typeof(Floor),
                typeof(RoofBase),
            };

            return new ElementMulticlassFilter(types);
        }

        /// <summary>
        /// Registers one link under its parent, creating the document map and the parent map as
        /// needed. Dictionary.Add throws if this target is already registered under the same
        /// parent.
        /// </summary>
        private void AddInfo(Document doc, ElementSynchronisationInfo info)
        {
            Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>> sync;
            if (!this.SynchronisedElements.TryGetValue(doc, out sync))
            {
                sync = new Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>();
                this.SynchronisedElements.Add(doc, sync);
            }

            Dictionary<ElementId, ElementSynchronisationInfo> target;
            if (!sync.TryGetValue(info.ParentElement.ElementId(), out target))
            {
                target = new Dictionary<ElementId, ElementSynchronisationInfo>();
                sync.Add(info.ParentElement.ElementId(), target);
            }

            target.Add(info.TargetElement.ElementId(), info);
        }

        /// <summary>
        /// Reads the synchronisation data of each given element and brings the cache in line with
        /// it, yielding the parent id of every enabled link. Because it is an iterator, the
        /// user-data object is disposed only when enumeration finishes.
        /// </summary>
        private IEnumerable<ElementId> ElementsAdded(Document doc, IEnumerable<ElementId> elementsIds)
        {
            using (var ud = new SolveriaUserData())
            {
                foreach (var elementId in elementsIds)
                {
                    // Ids of elements already gone are skipped.
                    var element = doc.GetElement(elementId);
                    if (element == null)
                    {
                        continue;
                    }

                    element.BT_GetUserData(ud);
                    if (ud.HasElementSynchronization())
                    {
                        Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>> sync;
                        if (!this.SynchronisedElements.TryGetValue(doc, out sync))
                        {
                            sync = new Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>();
                            this.SynchronisedElements.Add(doc, sync);
                        }

                        var info = ud.GetElementSynchronization(elementId.ToString());
                        var found = false;

                        // Searches every parent's target map for an existing entry for this
                        // element, and only the first match is examined.
                        foreach (var targets in sync.Values)
                        {
                            foreach (var targetInfo in targets.Values)
                            {
                                if (targetInfo.TargetElement.ElementId() != elementId)
                                {
                                    continue;
                                }

                                // If the link is still enabled and points at the same parent, the
                                // stored record is replaced in place. If it was disabled or moved
                                // to another parent, the old entry is removed so the target is not
                                // driven by two parents.
                                if (info.IsEnabled() && info.ParentElement.ElementId() == targetInfo.ParentElement.ElementId())
                                {
                                    targets[elementId] = info;
                                    found = true;
                                }
                                else
                                {
                                    targets.Remove(elementId);
                                }

                                break;
                            }

                            if (found)
                            {
                                break;
                            }
                        }

                        // If no entry was updated in place, an enabled link is added under its new
                        // parent; this also covers the re-parenting case just removed.
                        if (!found && info.IsEnabled())
                        {
                            this.AddInfo(doc, info);
                        }

                        if (info.IsEnabled())
                        {
                            yield return info.ParentElement.ElementId();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the state of one parent onto all its targets. It returns -1 when the document or
        /// parent is not cached, and 0 when the parent has no targets or after syncing. It returns
        /// -2 when the parent element no longer exists; in that case, targets marked SyncExistence
        /// are deleted and the parent's entry is dropped.
        /// </summary>
        public int ElementUpdated(Document doc, ElementId elementId, bool created)
        {
            Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>> sync;
            if (!this.SynchronisedElements.TryGetValue(doc, out sync))
            {
                return -1;
            }

            Dictionary<ElementId, ElementSynchronisationInfo> infoMap;
            if (!sync.TryGetValue(elementId, out infoMap))
            {
                return -1;
            }

            if (infoMap.Count == 0)
            {
                return 0;
            }

            var element = doc.GetElement(elementId);
            if (element == null)
            {
                foreach (var info in infoMap.Values)
                {
                    if (info.SyncExistence == true)
                    {
                        doc.Delete(info.TargetElement.ElementId());
                    }
                }

                sync.Remove(elementId);

                return -2;
            }

            try
            {
                // Parent values are read once and shared by all targets. Only the position depends
                // on each link's settings.
                var flipped = this.IsElementFlipped(element);
                var rotation = this.GetElementRotation(element);
                var inclination = this.GetElementInclination(element);
                double length, height;
                this.GetElementDimensions(element, out length, out height);

                double hostParam, hostWidth;
                bool hostFlipped;
                // For a wall-hosted parent, hostParam is the parent's centre along the wall and
                // hostWidth is the width of its cut, so targets can be placed across that width.
                var hasHostParam = this.GetElementHostParameter(element, out hostParam, out hostWidth, out hostFlipped);

                foreach (var info in infoMap.Values)
                {
                    var target = doc.GetElement(info.TargetElement.ElementId());
                    if (target == null)
                    {
                        continue;
                    }

                    XYZ position;
                    if (hasHostParam)
                    {
                        // PositionOrigin runs across the cut width from one edge to the other. For
                        // a width of 3, the value 0 gives a shift of -1.5, 0.5 gives 0, and 1
                        // gives +1.5. A flipped wall reverses the side.
                        var shift = hostWidth * info.PositionOrigin - hostWidth / 2.0;
                        if (hostFlipped)
                        {
                            shift = -shift;
                        }

                        // Here the portion is a distance along the host, not a fraction, so
                        // percentPortion is false.
                        position = this.GetElementPosition(element, hostParam + shift, false, info.PositionReference, info.PositionOriginZ);
                    }
                    else
                    {
                        // Without a host parameter, PositionOrigin is a fraction of the parent's
                        // curve, for example 0.25 is a quarter of the way from its start point.
                        // For point-based parents it is ignored.
                        position = this.GetElementPosition(element, info.PositionOrigin, true, info.PositionReference, info.PositionOriginZ);
                    }

                    if (info.SyncHeading)
                    {
                        this.SetElementRotation(target, rotation + info.HeadingOffset);
                    }

                    if (info.SyncInclination)
                    {
                        this.SetElementInclination(target, inclination + info.InclinationOffset);
                    }

                    if (info.SyncLength)
                    {
                        this.SetElementLength(target, length, info.SyncLengthParameter.ToString());
                    }

                    if (info.SyncHeight)
                    {
                        this.SetElementHeight(target, height, info.SyncHeigthParameter.ToString());
                    }

                    // The level is copied only when it differs. A failure is caught right here so
                    // that the remaining properties are still synced.
                    if (info.SyncFloorIndex && target.LevelId != element.LevelId)
                    {
                        try
                        {
                            target.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM).Set(element.LevelId);
                        }
                        catch (Exception)
                        {
                            // Parameter read only ?
                        }
                    }

                    if (info.SyncMirror)
                    {
                        // FlippedMirror makes the target the mirror opposite of the parent rather
                        // than matching it.
                        this.SetElementFlipped(target, info.FlippedMirror ? !flipped : flipped);
                    }

                    // The offset is converted from the Point3D type to a Revit XYZ before it is
                    // added to the computed position.
                    var offset = new Point3D(info.PositionOffsetX, info.PositionOffsetY, info.PositionOffsetZ).ToInternalXYZ();
                    // Position is applied last, and the setters measure the target's current
                    // location at that moment. That way, any shift caused by the rotation or
                    // resizing above is absorbed.
                    if (info.SyncPosition == TPositionSynchronisation.PSL_World)
                    {
                        position += offset;
                        this.SetElementPosition(target, position);
                    }
                    else if (info.SyncPosition == TPositionSynchronisation.PSL_Target)
                    {
                        // For PSL_Target, the offset is turned by the parent's heading about Z and
                        // its inclination about X, so it follows the parent's orientation instead
                        // of the world axes.
                        var tr = Transform.CreateRotation(XYZ.BasisX, inclination).Multiply(Transform.CreateRotation(XYZ.BasisZ, rotation));
                        position += tr.OfPoint(offset);
                        this.SetElementPosition(target, position);
                    }
                    else if (info.SyncPosition == TPositionSynchronisation.PSL_Elevation)
                    {
                        // PSL_Elevation changes only the target's Z and leaves its plan position
                        // alone.
                        this.SetElementElevation(target, position.Z);
                    }
                }
            }
            catch (Exception)
            {
                // probably not relevant element
            }

            return 0;
        }

        /// <summary>
        /// A named parameter is used when one is given; otherwise the family height parameter is
        /// used. Walls and floors use their own height parameters, and other element kinds are left
        /// unchanged.
        /// </summary>
        private void SetElementHeight(Element target, double height, string heightParameter)
        {
            if (target is FamilyInstance inst)
            {
                var p = heightParameter.Length > 0 ? inst.ParametersMap[heightParameter] : inst.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);
                p?.Set(height);
            }
            else if (target is Wall wall)
            {
                wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(height);
            }
            else if (target is Floor floor)
            {
                floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).Set(height);
            }
        }

        /// <summary>
        /// Family instances take the length through a named or width parameter. Straight
        /// curve-based elements keep their start point and get a new end point.
        /// </summary>
        private void SetElementLength(Element target, double length, string lengthParameter)
        {
            if (target is FamilyInstance inst)
            {
                var p = lengthParameter.Length > 0 ? inst.ParametersMap[lengthParameter] : inst.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM);
                p?.Set(length);
                return;
            }

            if (target.Location is LocationCurve loc)
            {
                if (loc.Curve is Line line)
                {
                    // Evaluate is called with normalized set to false, so length is used as a raw
                    // curve parameter rather than a fraction.
                    XYZ endPos = loc.Curve.Evaluate(length, false);
                    loc.Curve = Line.CreateBound(loc.Curve.GetEndPoint(0), endPos);
                }
            }
        }

        /// <summary>
        /// Flips only when the current state differs, so repeated calls with the same value change
        /// nothing.
        /// </summary>
        private void SetElementFlipped(Element target, bool v)
        {
            if (target is Wall wall)
            {
                if (wall.Flipped != v)
                {
                    wall.Flip();
                }
            }
            else if (target is FamilyInstance inst)
            {
                if (inst.FacingFlipped != v)
                {
                    inst.flipFacing();
                }
            }
        }

        private void SetElementHostParameter(Element target, double v)
        {
        }

        /// <summary>
        /// Works out where a wall-hosted parent sits along its wall and how wide its cut is. It
        /// returns false, with zeros, for other elements.
        /// </summary>
        private bool GetElementHostParameter(Element element, out double hostParam, out double width, out bool hostFlipped)
        {
            hostParam = 0;
            width = 0;
            hostFlipped = false;
            if (element is FamilyInstance inst && inst.Host is Wall)
            {
                double param = inst.HostParameter;
                var angle = GetElementRotation(inst.Host);
                // Rotating by minus the wall's heading lines the wall up with the X axis, so the X
                // extents of the cut give the along-wall span.
                var transform = Transform.CreateRotation(XYZ.BasisZ, -angle);
                var cut = inst.BT_GetCutHoleBoundary(transform);
                // A Min.X of double.MaxValue is taken to mean that no cut boundary was found. In
                // that case, the rotated geometry's bounding box is used instead.
                if (cut.Min.X == double.MaxValue)
                {
                    cut = inst.get_Geometry(new Options()).GetTransformed(transform).GetBoundingBox();
                }

                var pos = transform.OfPoint((element.Location as LocationPoint).Point);
                // HostParameter refers to the instance's insertion point. Adding the gap between
                // that point and the centre of the cut moves the value to the middle of the
                // opening.
                var off = (cut.Max.X + cut.Min.X) / 2 - pos.X;

                param += off;

                hostParam = param;
                width = cut.Max.X - cut.Min.X;
                if (inst.Host is Wall wall)
                {
                    hostFlipped = wall.Flipped;
                }

                return true;
            }
            else if (element is Opening open && open.Host is Wall)
            {
                var host = open.Host as Wall;
                var pos = (open.BoundaryRect[0] + open.BoundaryRect[1]) / 2.0;
                if (host.Location is LocationCurve curve)
                {
                    // The Z is set to the wall start's Z so that the distance is measured only
                    // horizontally.
                    pos = new XYZ(pos.X, pos.Y, curve.Curve.GetEndPoint(0).Z);

                    hostParam = pos.DistanceTo(curve.Curve.GetEndPoint(0));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the element both as a parent and as a target of every parent. It always returns
        /// 0, whether or not anything was cached.
        /// </summary>
        public int ElementDeleted(Document doc, ElementId aElement)
        {
            Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>> sync;
            if (!this.SynchronisedElements.TryGetValue(doc, out sync))
            {
                return 0;
            }

            sync.Remove(aElement);
            foreach (var i in sync.Values)
            {
                i.Remove(aElement);
            }

            return 0;
        }

        /// <summary>
        /// Gives the plan angle of a curve from start to end. Unbound curves are sampled at
        /// parameters 0 and 1.
        /// </summary>
        private double LocationCurveRotation(LocationCurve lc)
        {
            XYZ p1, p2;
            if (lc.Curve.IsBound)
            {
                p1 = lc.Curve.GetEndPoint(0);
                p2 = lc.Curve.GetEndPoint(1);
            }
            else
            {
                p1 = lc.Curve.Evaluate(0, false);
                p2 = lc.Curve.Evaluate(1, false);
            }

            return VectAngle(p2, p1);
        }

        /// <summary>
        /// Returns the plan angle of b minus a, measured from +X within (-π, π]; a defaults to the
        /// origin. For example, (0,1,0) gives π/2.
        /// </summary>
        private double VectAngle(XYZ b, XYZ a = null)
        {
            if (a == null)
            {
                a = new XYZ();
            }

            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var angle = Math.Atan2(dy, dx);
            return angle;
        }

        /// <summary>
        /// A hosted instance reports its host's flip state, while unhosted instances are never
        /// treated as flipped.
        /// </summary>
        private bool IsElementFlipped(Element element)
        {
            if (element is Wall wall)
            {
                return wall.Flipped;
            }

            if (element is FamilyInstance inst)
            {
                if (inst.Host != null)
                {
                    return this.IsElementFlipped(inst.Host);
                }
            }

            return false;
        }

        /// <summary>
        /// Heading in radians for the element kinds handled here, and 0 for any other kind. Hosted
        /// instances and openings take their host's heading.
        /// </summary>
        private double GetElementRotation(Element element)
        {
            if (element is Wall wall)
            {
                var rot = this.LocationCurveRotation(wall.Location as LocationCurve);
                // A flipped wall faces the other way, so half a turn is removed and the result is
                // wrapped into [0, 2π). For example, π/2 becomes -π/2 and then 3π/2.
                if (wall.Flipped)
                {
                    rot -= Math.PI;
                    if (rot < 0.0)
                    {
                        rot += 2 * Math.PI;
                    }
                }

                return rot;
            }

            if (element is FamilyInstance inst)
            {
                if (inst.Host != null)
                {
                    return GetElementRotation(inst.Host);
                }
                else
                {
                    return VectAngle(inst.HandOrientation);
                }
            }

            if (element is BeamSystem beam)
            {
                return VectAngle(beam.Direction);
            }

            if (element is Opening)
            {
                return GetElementRotation((element as Opening).Host);
            }

            if (element is View v)
            {
                return VectAngle(v.ViewDirection);
            }

            return 0;
        }

        private double GetElementInclination(Element element)
        {
            // For an upright instance, BasisZ is (0,0,1), which gives 0. A tilt θ about X gives
            // BasisZ = (0, -sin θ, cos θ), which gives θ. Any other element returns 0.
            if (element is FamilyInstance inst)
            {
                // tilt about X, as SetElementInclination turns it
                var axisZ = inst.GetTransform().BasisZ;
                return Math.Atan2(-axisZ.Y, axisZ.Z);
            }

            return 0;
        }

        /// <summary>
        /// Returns length and height from parameters, falling back to cut or bounding boxes for
        /// family instances that report 0. Curve-based elements always take their curve length at
        /// the end. heightOnly skips the length fallback when only the height is needed.
        /// </summary>
        private void GetElementDimensions(Element element, out double length, out double height, bool heightOnly = false)
        {
            length = 0;
            height = 0;

            if (element is FamilyInstance inst)
            {
                height = inst.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM)?.AsDouble() ?? 0;
                length = inst.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM)?.AsDouble() ?? 0;

                if (height == 0.0 || (length == 0.0 && !heightOnly))
                {
                    BoundingBoxXYZ cutBox;
                    var used = false;
                    try
                    {
                        // Uggly workaround for bug. GetCutHoleBoundary is inaccurate if element and cut are 90 degrees rotated
                        double extraangle = 0.0;
                        if (inst.Host is Wall hostWall)
                        {
                            extraangle = hostWall.Orientation.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ);
                        }

                        var tr = Transform.CreateRotation(XYZ.BasisZ, extraangle);
                        cutBox = inst.BT_GetCutHoleBoundary(tr);
                        used = true;
                    }
                    catch (Exception)
                    {
                        cutBox = inst.get_BoundingBox(null);
                    }

                    if (height == 0.0)
                    {
                        // Height is tried as the difference of two instance parameters, and each
                        // missing one counts as 0.
                        height = (inst.get_Parameter((BuiltInParameter)(-1001362))?.AsDouble() ?? 0)
                            - (inst.get_Parameter((BuiltInParameter)(-1001361))?.AsDouble() ?? 0);
                        // The larger of the parameter difference and the box height is kept.
                        var height2 = cutBox.Max.Z - cutBox.Min.Z;
                        if (height < height2)
                        {
                            height = height2;
                        }
                    }

                    if (length == 0.0)
                    {
                        // After the extra rotation, the wall runs along Y in the cut box, so its Y
                        // extent is the length. The unrotated bounding box uses X.
                        if (used)
                        {
                            length = cutBox.Max.Y - cutBox.Min.Y;
                        }
                        else
                        {
                            length = cutBox.Max.X - cutBox.Min.X;
                        }
                    }
                }
            }
            else
            {
                if (element is Wall wall)
                {
                    height = wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();
                }
                else if (element is Floor floor)
                {
                    height = floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble();
                }
            }

            if (element.Location is LocationCurve loc)
            {
                length = loc.Curve.Length;
            }
        }

        /// <summary>
        /// Finds a point on the element: a point location, a place along a curve, or the bottom
        /// centre of the bounding box. It then raises the point by zPortion times the element's
        /// height.
        /// </summary>
        private XYZ GetElementPosition(Element element, double portion, bool percentPortion, int reference, double zPortion)
        {
            XYZ pos = null;

            if (element is FamilyInstance inst)
            {
                if (inst.Host?.Location is LocationCurve hostCurve)
                {
                    // The host curve's start parameter is subtracted so the host parameter becomes
                    // a distance from the curve start. The host is evaluated recursively, and the
                    // instance's own Z is kept.
                    portion -= hostCurve.Curve.GetEndParameter(0);

                    var hostp = this.GetElementPosition(inst.Host, portion, percentPortion, reference, 0);
                    if (element.Location is LocationPoint pt)
                    {
                        hostp = new XYZ(hostp.X, hostp.Y, pt.Point.Z);
                    }

                    pos = hostp;
                }
            }

            if (pos != null)
            {
                // Nothing to do
            }
            else if (element.Location is LocationPoint point)
            {
                pos = point.Point;
            }
            else if (element.Location is LocationCurve curve)
            {
                double wallwidth = 0;
                var flipped = false;
                if (element is Wall wall)
                {
                    wallwidth = wall.WallType.Width;
                    flipped = wall.Flipped;
                }

                var d = 0.0;
                // reference is a percentage across the wall width, where -9999 means no sideways
                // offset. With a width of 1, reference 0 gives 0.5, 50 gives 0, and 100 gives
                // -0.5. A flipped wall negates the result.
                if (reference != -9999)
                {
                    d = (50 - reference) * wallwidth / 100.0;
                    if (flipped)
                    {
                        d = -d;
                    }
                }

                pos = this.VectPosition(curve.Curve.GetEndPoint(0), curve.Curve.GetEndPoint(1), portion, percentPortion, d);
            }
            else
            {
                var box = element.get_BoundingBox(null);
                pos = (box.Min + box.Max) / 2;
                pos = new XYZ(pos.X, pos.Y, box.Min.Z);
            }

            if (zPortion != 0.0)
            {
                this.GetElementDimensions(element, out _, out double height, true);
                pos += new XYZ(0, 0, zPortion * height);
            }

            return pos;
        }

        /// <summary>
        /// Moves from a toward b by a fraction of the segment (percentPortion) or by a distance,
        /// then sideways by reference. With a on a line of length 10, a portion of 0.25 lands 2.5
        /// from a in either mode.
        /// </summary>
        private XYZ VectPosition(XYZ a, XYZ b, double portion, bool percentPortion, double reference)
        {
            XYZ startPos = a;
            XYZ dir = b - a;
            if (percentPortion)
            {
                startPos = startPos + portion * dir;
            }

            dir = dir.Normalize();
            if (!percentPortion)
            {
                startPos = startPos + portion * dir;
            }

            if (reference != 0.0)
            {
                // (dir.Y, -dir.X) is dir turned a quarter turn clockwise in plan, so a direction
                // of +X gives a sideways direction of -Y.
                dir = new XYZ(dir.Y, -dir.X, 0);
                startPos = startPos + reference * dir;
            }

            return startPos;
        }

        /// <summary>
        /// Fixed absolute tolerance used to skip rotations and moves that would change nothing.
        /// </summary>
        private bool IsAlmostEqual(double a, double b)
        {
            var d = Math.Abs(a - b);
            return d < 1e-9;
        }

        /// <summary>
        /// Rotates about a vertical line through the element's base point by the difference between
        /// the wanted and current heading. Reference -9999 keeps that point on the curve itself.
        /// </summary>
        private void SetElementRotation(Element element, double rotation)
        {
            var rot = this.GetElementRotation(element);
            if (!this.IsAlmostEqual(rot, rotation))
            {
                element.Location.Rotate(Line.CreateUnbound(this.GetElementPosition(element, 0, false, -9999, 0), XYZ.BasisZ), rotation - rot);
            }
        }

        /// <summary>
        /// Rotates about a line parallel to X through the base point, which matches how
        /// GetElementInclination measures the tilt.
        /// </summary>
        private void SetElementInclination(Element element, double inclination)
        {
            var inc = this.GetElementInclination(element);
            if (!this.IsAlmostEqual(inc, inclination))
            {
                element.Location.Rotate(Line.CreateUnbound(this.GetElementPosition(element, 0, false, -9999, 0), XYZ.BasisX), inclination - inc);
            }
        }

        /// <summary>
        /// Point-located elements get their point set directly; curve-based ones are moved by the
        /// difference from the curve start.
        /// </summary>
        private void SetElementPosition(Element element, XYZ position)
        {
            var oldPos = this.GetElementPosition(element, 0, false, -9999, 0);
            if (!oldPos.IsAlmostEqualTo(position))
            {
                if (element.Location is LocationPoint point)
                {
                    point.Point = position;
                }
                else
                {
                    element.Location.Move(position - oldPos);
                }
            }
        }

        /// <summary>
        /// Moves only vertically, by the gap between the current and the wanted Z.
        /// </summary>
        private void SetElementElevation(Element element, double elevation)
        {
            var oldPos = this.GetElementPosition(element, 0, false, -9999, 0);
            if (!this.IsAlmostEqual(oldPos.Z, elevation))
            {
                var pos = new XYZ(oldPos.X, oldPos.Y, elevation);
                element.Location.Move(pos - oldPos);
            }
        }

        public UpdaterId GetUpdaterId() => this.updaterID;

        /// <summary>
        /// The remaining members return the values Revit reads when this updater is registered.
        /// </summary>
        public ChangePriority GetChangePriority() => ChangePriority.Annotations;

        public string GetUpdaterName() => "Element Synchroniser";

        public string GetAdditionalInformation() => "Automatically synchronises positions of requested elements to their hosts";
    }
}
