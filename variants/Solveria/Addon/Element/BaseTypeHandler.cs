/*
 * Converts Revit elements into exchange containers: header data, user data, material quantities,
 * adjacency relations, parameters and polygon geometry. DumpHostElementsCommon is the entry for
 * host objects. It uses the DetailsType flags to decide whether to run DumpGeometry and
 * DumpPlacementCommon, then always runs DumpElementsCommon, which fills header fields, user data
 * and per-layer quantities. Geometry is walked recursively through instances and written face by
 * face as outlines with holes. The two handlers passed to the constructor are kept for derived
 * classes, and baseHandler supplies the active document for user data.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Solveria.Common;
using MelroBex.SolveriaGeometry;
using MelroBex.Helper;
using MelroBex.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Solveria.Addon.Element
{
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
        /// Runs geometry and placement export only when their flags are set, then always the common
        /// element export; placement writes into the object held by info.ElementPlacement.Value.
        /// </summary>
        public void DumpHostElementsCommon(MelroBex.Handlers.DetailsType details, HostObject ho, MelroBex.Handlers.Element.Definitions.TElementInfo info)
        {
            if (details.HasFlag(MelroBex.Handlers.DetailsType.GEOMETRY))
                DumpGeometry(ho, info.Geometry);

            if (details.HasFlag(MelroBex.Handlers.DetailsType.PLACEMENT))
                DumpPlacementCommon(ho, info.ElementPlacement.Value);
            DumpElementsCommon(details, ho, info);
        }

        /// <summary>
        /// Настройка общих параметров MaterialHandler, GroupHandler, SolveRia_XMLHandler, CompositeQuantity
        /// </summary>
        /// <param name="details">Детализация выгружаемых данных</param>
        /// <param name="ho">Revit-объект</param>
        /// <param name="info">контейнер для данных об объекте</param>
        public void DumpElementsCommon(MelroBex.Handlers.DetailsType details, Autodesk.Revit.DB.Element ho,
            MelroBex.Handlers.Element.Definitions.TElementInfo info)
        {
            // FloorIndex takes the raw level id number, which is -1 for an element with no level
            // because that is the invalid ElementId value.
            info.Header.FloorIndex = ho.LevelId.IntegerValue;

            // -1 is the invalid id, so group and renovation fields are written only when the
            // element belongs to a group or has a demolition phase; otherwise they keep whatever
            // the container already holds.
            if (ho.GroupId.IntegerValue != -1)
                info.Header.GroupId = (MelroBex.Handlers.Element.Definitions.TStringId)ho.GroupId.IntegerValue;

            // A set demolished phase marks the element destroyed and reuses that phase's id as the
            // renovation filter id.
            if (ho.DemolishedPhaseId.IntegerValue != -1)
            {
                info.Header.RenovationStatus = MelroBex.Handlers.Element.Definitions.TRenovationStatus.STATUS_DESTROYED;
                info.Header.RenovationFilterId = (MelroBex.Handlers.Element.Definitions.TStringId)ho.DemolishedPhaseId.IntegerValue;
            }

            if (details.HasFlag(MelroBex.Handlers.DetailsType.USER_DATA))
            {
                // User data is read through storage built on the active document, not necessarily
                // the document owning ho. A guid property is added only when none exists, so an
                // element whose data already carries one keeps it.
                var Storage = new Solveria.Common.UserDataStorage(baseHandler.App.ActiveUIDocument.Document);
                info.UserData.Set(Storage.ReadData(ho));
                using (var userData = info.UserData.GetProperties())
                {
                    if (!userData.HasUniquePropertyValue("guid"))
                        userData.SetUniquePropertyValue("guid", Guid.NewGuid().ToString());
                }
            }

            // With a layer structure, material quantities are split per layer; without one, each
            // material of the element is written once with its full volume and area.
            if (details.HasFlag(MelroBex.Handlers.DetailsType.QUANTITY))
            {
                using (var cs = GetCompoundStructure(ho))
                {
                    if (cs != null)
                    {
                        // First pass sums layer widths per material, so a material that appears in
                        // several layers can share its total volume and area among them. A layer
                        // with no material of its own falls back to the category material, or
                        // stays invalid when the category has none.
                        var totmaterialdict = new Dictionary<ElementId, double>();
                        foreach (var layer in cs.GetLayers())
                        {
                            var matID = layer.MaterialId;
                            if (matID == ElementId.InvalidElementId)
                            {
                                matID = ho.Category.Material?.Id ?? ElementId.InvalidElementId;
                            }
                            double value;
                            if (totmaterialdict.TryGetValue(matID, out value))
                            {
                                totmaterialdict[matID] = value + layer.BT_WidthInMeters();
                            }
                            else
                            {
                                totmaterialdict.Add(matID, layer.BT_WidthInMeters());
                            }
                        }
                        // Second pass emits one entry per layer in layer order. For example, two
                        // layers of one material that are 0.1 m and 0.2 m wide get coefficients
                        // 0.1/0.3 and 0.2/0.3, so they receive one third and two thirds of that
                        // material's volume and area.
                        foreach (var layer in cs.GetLayers())
                        {
                            var matID = layer.MaterialId;
                            if (matID == ElementId.InvalidElementId)
                            {
                                matID = ho.Category.Material?.Id ?? ElementId.InvalidElementId;
                            }
                            if (matID != ElementId.InvalidElementId)
                            {
                                var coef = 0.0;
                                // A zero-width layer gets coefficient 0, which also avoids
                                // dividing by a zero total when no layer of that material has any
                                // width.
                                if (layer.BT_WidthInMeters() > 0)
                                {
                                    coef = layer.BT_WidthInMeters() / totmaterialdict[matID];
                                }
                                info.CompositeQuantities.AddLayer(new MelroBex.Handlers.Element.Definitions.TLayerQuantity()
                                {
                                    BuildingMaterialId = (MelroBex.Handlers.Element.Definitions.TStringId)matID.ToString(),
                                    Volume = coef * ho.GetMaterialVolume(matID).ConvertToM3(),
                                    Surface = coef * ho.GetMaterialArea(matID, false).ConvertToM2()
                                });
                            }
                            else
                            {
                                // A layer whose material stays invalid still gets an entry with id
                                // "-1" and zero quantities, keeping one entry per layer.
                                info.CompositeQuantities.AddLayer(new MelroBex.Handlers.Element.Definitions.TLayerQuantity()
                                {
                                    BuildingMaterialId = (MelroBex.Handlers.Element.Definitions.TStringId)"-1",
                                    Volume = 0,
                                    Surface = 0
                                });
                            }
                        }
                    }
                    else
                    {
                        // GetMaterialIds(false) leaves out paint materials; each remaining
                        // material gets its volume and area converted through ConvertToM3 and
                        // ConvertToM2.
                        foreach (var v in ho.GetMaterialIds(false))
                        {
                            info.CompositeQuantities.AddLayer(new MelroBex.Handlers.Element.Definitions.TLayerQuantity()
                            {
                                Volume = ho.GetMaterialVolume(v).ConvertToM3(),
                                Surface = ho.GetMaterialArea(v, false).ConvertToM2(),
                                BuildingMaterialId = (MelroBex.Handlers.Element.Definitions.TStringId)v.ToString()
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Для Wall, Floor, Roof, получающий структуру слоёв
        /// </summary>
        /// <param name="element">Revit-Объект</param>
        /// <returns>структура слоёв</returns>
        protected CompoundStructure GetCompoundStructure(Autodesk.Revit.DB.Element element)
        {
            // Only walls, floors and roofs are recognised. The structure comes from the element's
            // type, so all instances of one type share the same layers, and any other element
            // yields null, which sends the caller to the material-based branch.
            if (element is Wall wall)
            {
                return wall.WallType.GetCompoundStructure();
            }
            else if (element is Floor floor)
            {
                return floor.FloorType.GetCompoundStructure();
            }
            else if (element is RoofBase roof)
            {
                return roof.RoofType.GetCompoundStructure();
            }

            return null;
        }

        /// <summary>
        /// Collects, without duplicates, the ids of elements that generate faces of a wall's
        /// solids, leaving out the wall itself; any host other than a wall yields an empty list.
        /// </summary>
        private IEnumerable<ElementId> JoinedElements(Autodesk.Revit.DB.HostObject ho)
        {
            var elementIds = new List<ElementId>();
            if (ho is Wall wall)
            {
                foreach (var geometry in wall.get_Geometry(new Autodesk.Revit.DB.Options()))
                {
                    if (geometry is Solid)
                    {
                        foreach (Face face in ((Solid)geometry).Faces)
                        {
                            var generateIds = wall.GetGeneratingElementIds(face);
                            // The wall also generates its own faces, so its id is removed to keep
                            // only other elements.
                            generateIds.Remove(wall.Id);
                            foreach (var id in generateIds)
                            {
                                if (!elementIds.Contains(id))
                                {
                                    elementIds.Add(id);
                                }
                            }
                        }
                    }
                }
            }
            return elementIds;
        }


        /// <summary>
        /// Выгружает основные параметры размещения для хост-объектов
        /// </summary>
        /// <param name="ho">Revit-объект</param>
        /// <param name="placement">выходной контейнер</param>
        public void DumpPlacementCommon(HostObject ho,
            MelroBex.Handlers.Element.Definitions.TElementPlacement placement)
        {
            // Each joined element becomes one adjacency relation, so non-wall hosts get no
            // relations.
            var siblings = JoinedElements(ho);
            foreach (var sibling in siblings)
            {
                placement.AppendRelation(new MelroBex.Handlers.Element.Definitions.TRelation()
                {
                    SiblingId = (MelroBex.Handlers.Element.Definitions.TStringId)sibling.IntegerValue,
                    Type = MelroBex.Handlers.Element.Definitions.TRelationType.TYPE_ADJACENCY
                });
            }
        }

        /// <summary>
        /// выгружает геометрию хост-объекта.
        /// </summary>
        /// <param name="hostObject">Revit-объект</param>
        /// <param name="target">выходной контейнер</param>
        public void DumpGeometry(HostObject hostObject, MelroBex.Handlers.Element.Definitions.TGeometry target)
        {
            using (var geometry = hostObject.get_Geometry(new Options {}))
            {
                // Walls take their orientation as the outline normal. Other hosts take the normal
                // at UV (0,0) of the first top face, and if that reference does not resolve to a
                // Face the normal is left unchanged.
                if (hostObject is Wall wall)
                {
                    target.OutlineNormal = wall.Orientation.ToPoint3D();
                }
                else
                {
                    var refs = HostObjectUtils.GetTopFaces(hostObject);
                    if (hostObject.GetGeometryObjectFromReference(refs[0]) is Face actualFace)
                    {
                        target.OutlineNormal = actualFace.ComputeNormal(new UV(0, 0)).ToPoint3D();
                    }
                }
                // Calls the GeometryElement overload, which writes the shapes into the same
                // target.
                DumpGeometry(geometry, target);
            }
        }

        /// <summary>
        /// Выгружает параметры из Revit-объекта
        /// </summary>
        /// <param name="parameters">Revit-параметры</param>
        /// <param name="target">Выходной контейнер</param>
        public void DumpParameters(ParameterSet parameters, MelroBex.Handlers.Element.Definitions.TObjectParameters target)
        {
            foreach (Parameter param in parameters)
            {
                var ParamName = param.Definition.Name;

                // Built-in parameters are named by their BuiltInParameter enum name rather than
                // the display name; other parameters keep the definition name.
                if (param.Definition is InternalDefinition id && id.BuiltInParameter != BuiltInParameter.INVALID)
                    ParamName = id.BuiltInParameter.ToString();

                // Strings and element ids are written as text, doubles through BT_AsDouble and
                // integers as doubles; other storage types are skipped, and a parameter whose read
                // throws is skipped without stopping the loop.
                try
                {
                    if (param.StorageType == StorageType.String)
                    {
                        target.AddParameter(ParamName, param.AsString());
                    }
                    else if (param.StorageType == StorageType.ElementId)
                    {
                        target.AddParameter(ParamName, param.AsElementId().ToString());
                    }
                    else if (param.StorageType == StorageType.Double)
                    {
                        target.AddParameter(ParamName, param.BT_AsDouble());
                    }
                    else if (param.StorageType == StorageType.Integer)
                    {
                        target.AddParameter(ParamName, (double)param.AsInteger());
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Выгружает геометрию Revit-объекта
        /// </summary>
        /// <param name="geometry">Revit-геометрия</param>
        /// <param name="target">выходной контейнер</param>
        public void DumpGeometry(GeometryElement geometry, MelroBex.Handlers.Element.Definitions.TGeometry target)
        {
            // Instance geometry is taken with the instance's Transform and recursed into the same
            // target; objects that are neither instances nor solids are ignored.
            foreach (var geomObject in geometry)
            {
                if (geomObject is GeometryInstance instance)
                {
                    var instanceGeometry = instance.GetInstanceGeometry(instance.Transform);
                    DumpGeometry(instanceGeometry, target);
                    continue;
                }

                // Each solid becomes one Shape3D, and each face contributes one Poly3D per group
                // returned by SortCurveLoops, all sharing the normal at UV (0,0) of that face.
                if (geomObject is Solid solid)
                {
                    using (var shape = new Shape3D())
                    {
                        foreach (Face face in solid.Faces)
                        {
                            var normal = face.ComputeNormal(new UV(0, 0));
                            foreach (var loop in ExporterIFCUtils.SortCurveLoops(face.GetEdgesAsCurveLoops()))
                            {
                                using (var poly = new Poly3D())
                                {
                                    poly.NormalVector = normal.ToPoint3D();

                                    foreach (var curveLoop in loop)
                                    {
                                        using (var curve = new Path3D())
                                        {

                                            // Only each curve's end point is appended; in a closed
                                            // loop the end of one curve is the start of the next,
                                            // so every vertex appears once, and curved edges are
                                            // reduced to their end points.
                                            foreach (var c in curveLoop)
                                            {
                                                var p = c.GetEndPoint(1);
                                                curve.Append(p.ToMetricPoint3D());
                                            }

                                            // Loops running counterclockwise about the face normal
                                            // become the outline, and the others become holes.
                                            if (curveLoop.IsCounterclockwise(normal))
                                            {
                                                poly.Outline = curve;
                                            }
                                            else
                                            {
                                                poly.AppendHole(curve);
                                            }
                                        }
                                        
                                    }

                                    shape.AddFace(poly);
                                }
                            }
                        }

                        target.AddShape(shape);
                    }

                    continue;
                }
            }
        }
    }
}
