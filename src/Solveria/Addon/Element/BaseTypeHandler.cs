/*
 * Fills a TElementInfo from a Revit element, one part for each DetailsType flag: geometry as faces
 * with outlines and holes, placement as relations to elements joined to a wall, and the header,
 * user data and per-layer material quantities. DumpHostElementsCommon handles host objects and
 * ends by calling DumpElementsCommon, which any element can use on its own. Points, layer widths,
 * volumes and areas pass through helper conversions to metric units. The two handlers passed in
 * are kept for subclasses; here only the element handler is read, to reach the active document for
 * user data.
 */
using Autodesk.Revit.DB;
using MelroBex.SolveriaGeometry;
using MelroBex.Handlers;
using MelroBex.Handlers.Element.Definitions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using TRelation = MelroBex.Handlers.Element.Definitions.TRelation;
using TRelationType = MelroBex.Handlers.Element.Definitions.TRelationType;
using Solveria.Common;
using Autodesk.Revit.DB.IFC;

namespace Solveria.Addon.Element
{
    /// <summary>
    /// Shared dumping logic for element handlers; apart from the two handlers it holds no state and
    /// only writes into the target objects passed to it.
    /// </summary>
    class BaseTypeHandler
    {
        protected readonly ElementHandler baseHandler;
        protected readonly AttributeHandler attributeHandler;

        public BaseTypeHandler(ElementHandler baseHandler, AttributeHandler attributeHandler)
        {
            this.baseHandler = baseHandler;
            this.attributeHandler = attributeHandler;
        }

        /// <summary>
        /// Each flag is tested on its own, so geometry and placement are written only when asked
        /// for, and DumpElementsCommon always runs last.
        /// </summary>
        public void DumpHostElementsCommon(DetailsType details, Autodesk.Revit.DB.HostObject ho, TElementInfo info)
        {
            if ((details & DetailsType.Geometry) != 0)
            {
                DumpGeometry(ho, info.Geometry);
            }

            if ((details & DetailsType.Placement) != 0)
            {
                DumpPlacementCommon(ho, info.ElementPlacement.Value);
            }

            DumpElementsCommon(details, ho, info);
        }

        public void DumpElementsCommon(DetailsType details, Autodesk.Revit.DB.Element ho, TElementInfo info)
        {
            // FloorIndex takes the raw integer of the level id, not a position in a list of
            // levels.
            info.Header.FloorIndex = ho.LevelId.IntegerValue;
            // -1 is the integer of an invalid id, so GroupId is set only for elements inside a
            // group and otherwise keeps its previous value.
            if (ho.GroupId.IntegerValue != -1)
            {
                info.Header.GroupId = ho.GroupId.IntegerValue;
            }
            // A demolition phase marks the element as destroyed and records that phase's id as the
            // renovation filter.
            if (ho.DemolishedPhaseId.IntegerValue != -1)
            {
                info.Header.RenovationStatus = TRenovationStatus.RuntimeDestroyed;
                info.Header.RenovationFilterId = ho.DemolishedPhaseId.IntegerValue;
            }
            // Stored user data is copied into the info, then given a "guid" property if it has
            // none, so each element dumped with UserData carries an identifier; this method calls
            // no write on the storage.
            if ((details & DetailsType.UserData) != 0)
            {
                var storage = new UserDataStorage(baseHandler.App.ActiveUIDocument.Document);
                info.UserData.Set(storage.ReadData(ho));
                using (var userData = info.UserData.GetProperties())
                {
                    if (!userData.HasUniquePropertyValue("guid"))
                    {
                        userData.SetUniquePropertyValue("guid", Guid.NewGuid().ToString());
                    }
                }
            }
            // With a compound structure, each layer gets a share of its material's volume and area
            // in proportion to its width among the layers of that material; without one, each
            // material of the element gets one entry with its full amounts.
            if ((details & DetailsType.CompositeQuantities) != 0)
            {
                using (var cs = GetCompoundStructure(ho))
                {
                    if (cs != null)
                    {
                        // First pass: total layer width per material id, counting a layer without
                        // a material under the category's material, or under the invalid id when
                        // the category has none.
                        var dict = new Dictionary<ElementId, double>();

                        foreach (var layer in cs.GetLayers())
                        {
                            var mid = layer.MaterialId;
                            if (mid == ElementId.InvalidElementId)
                            {
                                mid = ho.Category.Material?.Id ?? ElementId.InvalidElementId;
                            }
                            if (dict.TryGetValue(mid, out double value))
                            {
                                dict[mid] = value + layer.BT_WidthInMeters();
                            }
                            else
                            {
                                dict.Add(mid, layer.BT_WidthInMeters());
                            }
                        }

                        // Second pass emits one entry per layer, in layer order. Example: two
                        // layers of one material, 0.1 m and 0.3 m wide, total 0.4 m, so 8 m³ of
                        // that material is split into 2 m³ and 6 m³.
                        foreach (var layer in cs.GetLayers())
                        {
                            var mid = layer.MaterialId;
                            if (mid == ElementId.InvalidElementId)
                            {
                                mid = ho.Category.Material?.Id ?? ElementId.InvalidElementId;
                            }
                            if (mid != ElementId.InvalidElementId)
                            {
                                var f = 0.0;
                                // Zero-width layers get f = 0; for a positive width the total is
                                // at least that width, so the division never sees zero.
                                if (layer.BT_WidthInMeters() > 0)
                                {
                                    f = layer.BT_WidthInMeters() / dict[mid];
                                }
                                info.CompositeQuantities.AddLayer(new TLayerQuantity
                                {
                                    BuildingMaterialId = mid.ToString(),
                                    Volume = f * Solveria.Common.Utils.ConvertToM3(  ho.GetMaterialVolume(mid)),
                                    Surface = f * Solveria.Common.Utils.ConvertToM2(  ho.GetMaterialArea(mid, false))
                                });
                            }
                            else
                            {
                                // A layer with no resolvable material still gets an entry, with id
                                // "-1" and zero amounts, so the entry count matches the layer
                                // count.
                                info.CompositeQuantities.AddLayer(new TLayerQuantity
                                {
                                    BuildingMaterialId = "-1",
                                    Volume = 0,
                                    Surface = 0
                                });
                            }
                        }
                    }
                    else
                    {
                        // The false argument leaves out paint materials, matching the false passed
                        // to GetMaterialArea.
                        foreach (var mid in ho.GetMaterialIds(false))
                        {
                            info.CompositeQuantities.AddLayer(new TLayerQuantity
                            {
                                Volume =  Solveria.Common.Utils.ConvertToM3(  ho.GetMaterialVolume(mid)),
                                Surface = Solveria.Common.Utils.ConvertToM2(  ho.GetMaterialArea(mid, false)),
                                BuildingMaterialId = mid.ToString()
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walls, floors and roofs give the layer structure of their type; any other element gives
        /// null, which the caller treats as having no layers.
        /// </summary>
        protected Autodesk.Revit.DB.CompoundStructure GetCompoundStructure(Autodesk.Revit.DB.Element element)
        {
            var wall = element as Autodesk.Revit.DB.Wall;
            if (wall != null)
            {
                return wall.WallType.GetCompoundStructure();
            }
            var floor = element as Autodesk.Revit.DB.Floor;
            if (floor != null)
            {
                return floor.FloorType.GetCompoundStructure();
            }
            var roof = element as Autodesk.Revit.DB.RoofBase;
            if (roof != null)
            {
                return roof.RoofType.GetCompoundStructure();
            }
            return null;
        }

        /// <summary>
        /// Only walls produce ids; other host objects return an empty list. For each face of the
        /// wall's solids, the elements that generated it are collected, minus the wall itself,
        /// without duplicates and in the order first seen.
        /// </summary>
        private IEnumerable<ElementId> JoinedElements(HostObject ho)
        {
            var res = new List<ElementId>();
            var wall = ho as Wall;
            if (wall != null)
            {
                GeometryElement geomElem = wall.get_Geometry(new Options());
                foreach (GeometryObject geomObj in geomElem)
                {
                    if (!(geomObj is Solid solid))
                    {
                        continue;
                    }

                    foreach (Face nextFace in solid.Faces)
                    {
                        var rset = wall.GetGeneratingElementIds(nextFace);
                        rset.Remove(wall.Id);
                        foreach (var id in rset)
                        {
                            if (!res.Contains(id))
                            {
                                res.Add(id);
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// One ConnectedToHost relation is added for each element joined to the host.
        /// </summary>
        public void DumpPlacementCommon(Autodesk.Revit.DB.HostObject ho, TElementPlacement placement)
        {
            foreach (var sibId in JoinedElements(ho))
            {
                placement.AppendRelation(new TRelation
                {
                    SiblingId = sibId.IntegerValue,
                    Type = TRelationType.ConnectedToHost,
                });
            }
        }

        /// <summary>
        /// The outline normal comes from the wall's orientation for walls, and otherwise from the
        /// first top face at UV (0, 0); it stays unset when that reference does not resolve to a
        /// face.
        /// </summary>
        public void DumpGeometry(Autodesk.Revit.DB.HostObject hostObject, TGeometry target)
        {
            var geometry = hostObject.get_Geometry(new Options());
            var wall = hostObject as Wall;
            if (wall != null)
            {
                target.OutlineNormal = wall.Orientation.ToPoint3D();
            }
            else
            {
                var topFaces = HostObjectUtils.GetTopFaces(hostObject);
                var face = hostObject.GetGeometryObjectFromReference(topFaces[0]) as Autodesk.Revit.DB.Face;
                if (face != null)
                {
                    target.OutlineNormal = face.ComputeNormal(new UV(0, 0)).ToPoint3D();
                }
            }
            DumpGeometry(geometry, target);
        }

        /// <summary>
        /// Built-in parameters are keyed by their enum name, so those keys do not depend on the
        /// definition's name; others use the definition name. Parameters of storage type None are
        /// skipped, and an exception on one parameter is discarded so the rest are still added.
        /// </summary>
        public void DumpParameters(ParameterSet parameters, TObjectParameters target)
        {
            foreach (Parameter parameter in parameters)
            {
                var key = parameter.Definition.Name;

                var intParam = parameter.Definition as InternalDefinition;
                if (intParam != null && intParam.BuiltInParameter != BuiltInParameter.INVALID)
                {
                    key = intParam.BuiltInParameter.ToString();
                }
     
               
                try
                {
                    if (parameter.StorageType == StorageType.String)
                    {
                        target.AddParameter(key, parameter.AsString());
                    }
                    else if (parameter.StorageType == StorageType.ElementId)
                    {
                        target.AddParameter(key, parameter.AsElementId().ToString());
                    }
                    else if (parameter.StorageType == StorageType.Double)
                    {
                        target.AddParameter(key, parameter.BT_AsDouble());
                    }
                    else if (parameter.StorageType == StorageType.Integer)
                    {
                        target.AddParameter(key, parameter.AsInteger());
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Walks the geometry recursively: instances are expanded with their transform applied and
        /// handled the same way, each solid becomes one Shape3D, and other geometry objects are
        /// skipped.
        /// </summary>
        public void DumpGeometry(GeometryElement geometry, TGeometry target)
        {
            foreach (var geometryObject in geometry)
            {
                if (geometryObject is GeometryInstance instance)
                {
                    var instanceGeometryElement = instance.GetInstanceGeometry(instance.Transform);
                    DumpGeometry(instanceGeometryElement, target);
                }
                else if (geometryObject is Solid solid)
                {
                    using (var shape3d = new Shape3D())
                    {
                        foreach (Face face in solid.Faces) 
                        {
                            // The normal is taken at UV (0, 0), which stands for the whole face
                            // only when the face is flat.
                            var normal = face.ComputeNormal(new UV(0, 0));
                            // getting face loops sorted by an outer and all inner loops
                            IList<IList<CurveLoop>> loops = ExporterIFCUtils.SortCurveLoops(face.GetEdgesAsCurveLoops()); 


                            // Each group from SortCurveLoops becomes its own polygon, so a face
                            // with several separate outer loops yields several polygons in the
                            // shape.
                            foreach (IList<CurveLoop> loopsByOuterAndInner in loops)
                            {
                                using (var poly3d = new Poly3D())
                                {
                                    poly3d.NormalVector = normal.ToPoint3D();
                                    foreach (CurveLoop loop in loopsByOuterAndInner)
                                    {
                                        using (var path3d = new Path3D())
                                        {
                                            // Only each curve's end point is appended; in a closed
                                            // loop each start point is the previous curve's end
                                            // point, so every vertex appears once.
                                            foreach (var curve in loop)
                                            {
                                                var endPoint = curve.GetEndPoint(1);
                                                path3d.Append(endPoint.ToMetricPoint3D());
                                            }

                                            // explanation: https://revitapidocs.com/2017/a475f960-56b8-8f06-efcf-7fb515adcf2c.htm
                                            var isCounterClockWise = loop.IsCounterclockwise(normal); // same as ExporterIFCUtils.IsCounterclockwise(loop, normal)
                                            // A loop running clockwise about the face normal is a
                                            // hole; a counterclockwise one becomes the outline.
                                            if (!isCounterClockWise)
                                            {
                                                poly3d.AppendHole(path3d);
                                            }
                                            else
                                            {
                                                poly3d.Outline = path3d;
                                            }
                                        }

                                    }
                                    shape3d.AddFace(poly3d);
                                }
                            }
                        }
                        target.AddShape(shape3d);
                    }
                }
            }
        }
    }
}
