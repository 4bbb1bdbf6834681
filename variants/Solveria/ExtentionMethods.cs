/*
 * Extension and helper methods over Revit elements. They read manufacturer and description
 * strings, and compute areas, volumes, lengths, thicknesses and perimeters by passing Revit
 * internal values through the Utils conversions. They also convert parameters and points between
 * internal units and meters, load and store per-element user data through UserDataStorage, and
 * find the bounding box of an opening's cut in its host. BT_GrossAreaVolume builds on BT_Length,
 * BT_Height and BT_Thickness, and BT_Perimeter falls back to FlattenCurveToElevation.
 * BT_GetCutHoleBoundary relies on Clear running before ExpandToContain.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using MelroBex.SolveriaGeometry;
using MelroBex.Commons.Materials;
using MelroBex.Handlers.Attribute;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;
using Solveria.Common;
using MelroBex.UserData;

namespace Solveria
{
    public static class ExtentionMethods
    {
        
        /// <summary>
        /// The three string getters differ only in the built-in parameter they pass to
        /// GetParamValue, so they share its "NULL", "NULL FAMILY" and empty-string fallbacks.
        /// </summary>
        public static string BT_GetManufacturer(this Autodesk.Revit.DB.Element element)
        {
            return GetParamValue(element, BuiltInParameter.ALL_MODEL_MANUFACTURER);
        }

        public static string BT_GetDescription(this Autodesk.Revit.DB.Element element)
        {
            return GetParamValue(element, BuiltInParameter.ALL_MODEL_MODEL);
        }

        public static string BT_GetFullDescription(this Autodesk.Revit.DB.Element element)
        {
            return GetParamValue(element, BuiltInParameter.ALL_MODEL_DESCRIPTION);
        }

        /// <summary>
        /// Wall, floor, ceiling and roof types read the parameter from the type itself and return
        /// "NULL" without it. Family instances try their symbol first and then the instance.
        /// Anything else tries the element, giving "NULL FAMILY" when nothing has the parameter. An
        /// invalid element or any exception gives an empty string.
        /// </summary>
        private static string GetParamValue(Autodesk.Revit.DB.Element element, BuiltInParameter param)
        {
            try
            {
                if (element.IsValidObject)
                {
                    if (element is WallType || element is FloorType || element is CeilingType || element is RoofType)
                    {
                        var type = element as ElementType;
                        if (type.get_Parameter(param) != null)
                        {
                            return type.get_Parameter(param).AsString();
                        }

                        return "NULL";
                    }

                    // A symbol value wins over a same-named instance value; the instance parameter
                    // is checked only when the symbol lacks it.
                    if (element is FamilyInstance && (element as FamilyInstance).Symbol.get_Parameter(param) != null)
                    {
                        return (element as FamilyInstance).Symbol.get_Parameter(param).AsString();
                    }

                    if (element.get_Parameter(param) != null)
                    {
                        return element.get_Parameter(param).AsString();
                    }

                    return "NULL FAMILY";
                }

                // Thrown only to reach the catch below, so an invalid element yields an empty
                // string instead of propagating.
                throw new Exception();
            }
            catch (Exception e)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Vrací čistou plochu stěnového objektu v metrech čtverečních.
        /// </summary>
        public static double BT_NetArea(this Autodesk.Revit.DB.Element hostObject)
        {
            // get_Parameter returns null when the element has no computed-area parameter, and
            // AsDouble then throws.
            return Utils.ConvertToM2(hostObject.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble());
        }

        /// <summary>
        /// Returns gross area and gross volume of a host object.
        /// </summary>
        /// <param name="hostObject"></param>
        /// <returns>double[2] { gross area in m2, gross volume in m3} </returns>
        public static double[] BT_GrossAreaVolume(this Autodesk.Revit.DB.HostObject hostObject)
        {
            var doc = hostObject.Document;
            // Inserts of every kind are requested, but only their count matters: with none, the
            // computed host values below are returned as they are.
            var inserts = hostObject.FindInserts(true, true, true, true);

            var grossArea = hostObject.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            var grossVolume = hostObject.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();


            double[] gav = {
                Utils.ConvertToM2(grossArea),
                Utils.ConvertToM3(grossVolume)
            };

            if (inserts.Count > 0)
            {
                // A wall with inserts gets length times user height, and that area times the type
                // width, all already in meters. For example, 5 m by 3 m with 0.3 m width gives 15
                // m2 and 4.5 m3.
                if (hostObject is Wall wall)
                {
                    var length = wall.BT_Length();
                    var height = wall.BT_Height();
                    var area = length * height;
                    var volume = area * wall.BT_Thickness();
                    gav = new double[] { area, volume };
                }
                else
                {
                    // gross: the area inside the outer loops of the upper faces, the inserts' holes included
                    double outline = 0;
                    // Only planar faces whose normal points up are summed, so a slab's bottom face
                    // does not double the area.
                    foreach (var solid in hostObject.get_Geometry(new Autodesk.Revit.DB.Options()).OfType<Solid>())
                    {
                        foreach (var face in solid.Faces.OfType<PlanarFace>().Where(f => f.FaceNormal.Z > 0))
                        {
                            // Each sorted group starts with an outer loop and is followed by its
                            // inner loops; measuring just loops[0] leaves the insert holes
                            // unsubtracted.
                            foreach (var loops in Autodesk.Revit.DB.IFC.ExporterIFCUtils.SortCurveLoops(face.GetEdgesAsCurveLoops()))
                            {
                                outline += Autodesk.Revit.DB.IFC.ExporterIFCUtils.ComputeAreaOfCurveLoops(new System.Collections.Generic.List<CurveLoop> { loops[0] });
                            }
                        }
                    }
                    // Unlike the wall branch, the summed loop area is still in internal units and
                    // is converted here. BT_Thickness throws for hosts other than floors, walls,
                    // roofs and ceilings, so such hosts with inserts fail at the next line.
                    var area = Utils.ConvertToM2(outline);
                    var thickness = hostObject.BT_Thickness();
                    var volume = area * thickness;
                    gav = new double[] { area, volume };
                }
            }

            return gav;
        }



        /// <summary>
        /// Event-handler counterpart of WarningSuppressor: deletes all warnings from the accessor
        /// of a failures-processing event.
        /// </summary>
        private static void SuppressWarnings(object sender, FailuresProcessingEventArgs e)
        {
            e.GetFailuresAccessor().DeleteAllWarnings();
        }

        /// <summary>
        /// Only walls are supported; any other host type throws a plain Exception.
        /// </summary>
        public static double BT_Length(this Autodesk.Revit.DB.HostObject hostObject)
        {
            if (hostObject is Wall)
            {
                return Utils.ConvertToMeters(
                    hostObject.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble()
                    );
            }

            throw new Exception();
        }


        public static double BT_Height(this Autodesk.Revit.DB.Wall wall)
        {
            return Utils.ConvertToMeters(
                wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble()
                );
        }



        /// retrieves Net volume of an element
        public static double BT_NetVolume(this Autodesk.Revit.DB.Element hostObject)
        {
            return Utils.ConvertToM3(
                hostObject.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble()
                );
        }

        /// <summary>
        /// Projects a line or arc onto the horizontal plane at the given elevation by replacing Z.
        /// Other curve types, and any failure while creating the curve, give null. A vertical line
        /// flattens to a zero-length segment, CreateBound throws, and null comes back, which is how
        /// BT_Perimeter drops vertical edges.
        /// </summary>
        public static Curve FlattenCurveToElevation(Curve curve, double elevation)
        {
            try
            {
                if (curve is Line)
                {
                    var l = curve as Line;
                    var start = new XYZ(l.GetEndPoint(0).X, l.GetEndPoint(0).Y, elevation);
                    var end = new XYZ(l.GetEndPoint(1).X, l.GetEndPoint(1).Y, elevation);

                    return Line.CreateBound(start, end);
                }

                if (curve is Arc)
                {
                    var arc = curve as Arc;
                    return Arc.Create(new XYZ(arc.Center.X, arc.Center.Y, elevation), arc.Radius,
                        arc.GetEndParameter(0), arc.GetEndParameter(1),
                        arc.XDirection, arc.YDirection);
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }

        public static double BT_Perimeter(this Autodesk.Revit.DB.Element hostObject)
        {
            var perimeterPar = hostObject.get_Parameter(BuiltInParameter.HOST_PERIMETER_COMPUTED);
            if (perimeterPar != null
            ) // pokud neni dostupny parametr tak delame obeh kolem celeho objektu a scitame delky jednotlivych stran (jen 0 obvod)
            {
                return Utils.ConvertToMeters(perimeterPar.AsDouble());
            }
            else
            {
                // Fallback: sums the plan length of every solid edge after flattening it to Z = 0,
                // skipping edges that flatten to null.
                var geomOptions = new Autodesk.Revit.DB.Options();
                var geomElement = hostObject.get_Geometry(geomOptions);

                double perimeterLength = 0;
                foreach (var gObj in geomElement)
                {
                    if (gObj is Solid solid)
                    {
                        foreach (Edge edge in solid.Edges)
                        {
                            // For example, a 4 m by 3 m box has 14 m of edges on its top face and
                            // 14 m on its bottom face. Its vertical edges drop out, the sum is 28
                            // m, and the halving below gives 14 m.
                            var edgeCurve = FlattenCurveToElevation(edge.AsCurve(), 0);
                            if (edgeCurve != null)
                            {
                                perimeterLength += edgeCurve.ApproximateLength;
                            }
                        }
                    }
                }

                return Utils.ConvertToMeters(perimeterLength) / 2; // each plan edge is counted on the top and the bottom face
            }
        }

        public static double BT_WidthInMeters(this Autodesk.Revit.DB.CompoundStructureLayer layer)
        {
            return Utils.ConvertToMeters(layer.Width);
        }

        /// <summary>
        /// The conversion is picked from the definition's unit type; parameters of any other unit
        /// type return the raw internal value.
        /// </summary>
        public static double BT_AsDouble(this Parameter par)
        {
            if (isArea(par))
                return Utils.ConvertToM2(par.AsDouble());
            else if (isLength(par))
                return Utils.ConvertToMeters(par.AsDouble());
            else if (isVolume(par))
                return Utils.ConvertToM3(par.AsDouble());

            return par.AsDouble();
        }

        /// <summary>
        /// Write counterpart of BT_AsDouble. Integer parameters get the value truncated toward
        /// zero, so 2.9 is stored as 2. Element-id parameters take it as an integer id through
        /// TStringId. All other parameters are set as doubles, first converted from square meters,
        /// meters or cubic meters to internal units by their unit type.
        /// </summary>
        public static void BT_FromDouble(this Parameter par, double val)
        {
            if (par.StorageType == StorageType.Integer)
            {
                par.Set((int)val);
                return;
            }


            if (par.StorageType == StorageType.ElementId)
            {
                par.Set(((TStringId)(int)val).ElementId());
                return;
            }

            // ELSE = Dbl


            if (isArea(par))
            {
                val = UnitUtils.ConvertToInternalUnits(val, DisplayUnitType.DUT_SQUARE_METERS);
            }
            else if (isLength(par))
            {
                val = UnitUtils.ConvertToInternalUnits(val, DisplayUnitType.DUT_METERS);
            }
            else if (isVolume(par))
            {
                val = UnitUtils.ConvertToInternalUnits(val, DisplayUnitType.DUT_CUBIC_METERS);
            }


            par.Set(val);
        }

        private static bool isArea(Parameter par)
        {
            return par.Definition.UnitType == UnitType.UT_Area;
        }

        private static bool isLength(Parameter par)
        {
            return par.Definition.UnitType == UnitType.UT_Length;
        }

        private static bool isVolume(Parameter par)
        {
            return par.Definition.UnitType == UnitType.UT_Volume;
        }


        /// <summary>
        /// Element-id parameters parse the text with int.Parse, which throws FormatException on
        /// non-numeric input; other parameters receive the string as is.
        /// </summary>
        public static void BT_FromString(this Parameter par, string val)
        {
            if (par.StorageType == StorageType.ElementId)
            {
                par.Set(((TStringId)int.Parse(val)).ElementId());
                return;
            }

            par.Set(val);
        }

        /// <summary>
        /// Floors, roofs and ceilings read their thickness parameter, walls use their type's width,
        /// and any other host throws.
        /// </summary>
        public static double BT_Thickness(this Autodesk.Revit.DB.HostObject hostObject)
        {
            if (hostObject is Floor)
            {
                return Utils.ConvertToMeters(
                    hostObject.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).AsDouble());
            }

            else if (hostObject is Wall)
            {
                return Utils.ConvertToMeters((hostObject as Wall).WallType.Width);
            }

            else if (hostObject is RoofBase)
            {
                return Utils.ConvertToMeters(
                    hostObject.get_Parameter(BuiltInParameter.ROOF_ATTR_THICKNESS_PARAM).AsDouble());
            }

            else if (hostObject is Ceiling)
            {
                return Utils.ConvertToMeters(
                    hostObject.get_Parameter(BuiltInParameter.CEILING_THICKNESS).AsDouble());
            }

            throw new Exception();
        }

        /// <summary>
        /// Returns distance from building line to the outside face of an element.
        /// </summary>
        public static double BT_OutsideDistance(this HostObject ho)
        {
            // na tomhle lze stavet metody co maji za ukol zjistit pozici
            // prvku ve stenovem celku (dist => 0 -> POR -> tloustka Elementu)

            if (ho is Wall wall)
            {
                var thickness = ho.BT_Thickness();
                var orientation = ho.get_Parameter(BuiltInParameter.WALL_KEY_REF_PARAM);
                var orientationType = orientation.AsInteger();
                var layers = wall.WallType.GetCompoundStructure();
                var outerDistance = 0.0;

                // The result is half the wall thickness, so a 0.3 m wall gives 0.15 m; any
                // non-wall host returns 0 below.
                return (ho.BT_Thickness() / 2);
            }

            return 0;
        }

        public static double BT_LevelHeight(this Autodesk.Revit.DB.Level level)
        {
            return Utils.ConvertToMeters(level.get_Parameter(BuiltInParameter.LEVEL_HEIGHT_ABOVE).AsDouble());
        }


        // rozsireni typu pro prevody

        public static ElementId ElementId(this TStringId stringId)
        {
            // Pairs with the int-to-TStringId casts in BT_FromDouble and BT_FromString.
            return new ElementId((int)stringId);
        }

        public static Point3D ToMetricPoint3D(this XYZ p)
        {
            return new Point3D(ConvertFromInternalToMeter(p.X), ConvertFromInternalToMeter(p.Y),
                ConvertFromInternalToMeter(p.Z));
        }

        public static double ConvertFromInternalToMeter(double x)
        {
            return UnitUtils.ConvertFromInternalUnits(x, DisplayUnitType.DUT_METERS);
        }

        public static double ConvertMeterToInternal(double x)
        {
            return UnitUtils.ConvertToInternalUnits(x, DisplayUnitType.DUT_METERS);
        }

        /// <summary>
        /// Copies coordinates without unit conversion, unlike ToMetricPoint3D; ToInternalXYZ
        /// reverses ToMetricPoint3D, not this method.
        /// </summary>
        public static Point3D ToPoint3D(this XYZ p)
        {
            return new Point3D(p.X, p.Y, p.Z);
        }

        public static XYZ ToInternalXYZ(this Point3D p)
        {
            return new XYZ(ConvertMeterToInternal(p.X), ConvertMeterToInternal(p.Y), ConvertMeterToInternal(p.Z));
        }

        public static ElementId BT_ElementId(this AttributeHandler.AttributeInfo attributeInfo)
        {
            // Convert.ToInt32 throws if the Id value cannot be converted to an int.
            return new ElementId(Convert.ToInt32(attributeInfo.Id));
        }

        /// <summary>
        /// Fills the caller's object in place. With no stored data (a null read) it is reset to
        /// defaults; otherwise it is set from the stored string.
        /// </summary>
        public static void BT_GetUserData(this Autodesk.Revit.DB.Element element, SolveriaUserData data)
        {
            var uds = new UserDataStorage(element.Document);
            string solveriaData = uds.ReadData(element);

            if (solveriaData == null)
            {
                data.MakeDefault();
            }
            else
            {
                data.Set(solveriaData);
            }
        }

        public static void BT_SetUserData(this Autodesk.Revit.DB.Element element, SolveriaUserData data)
        {
            var uds = new UserDataStorage(element.Document);

            // Stores the ToString form, so BT_GetUserData restores the data only if Set accepts
            // what ToString produces.
            uds.WriteData(element, data.ToString());
        }

        /// <summary>
        /// Returns the bounding box of a cut boundary in the coordinates of its host element.
        /// Supports FamilyInstance and Opening.
        /// </summary>
        /// <param name="opening">Element that cuts its host</param>
        /// <param name="t">Optional transform</param>
        /// <returns>Bounding box of cut boundary</returns>
        public static BoundingBoxXYZ BT_GetCutHoleBoundary(this Element opening, Transform t)
        {
            // Only family instances and Opening elements are accepted. The box is grown from one
            // origin point per host planar face generated by this opening, not from each face's
            // full outline.
            Element host = null;
            if (opening is FamilyInstance)
            {
                host = ((FamilyInstance)opening).Host;
            }
            else if (opening is Opening)
            {
                host = ((Opening)opening).Host;
            }
            else
            {
                throw new ArgumentException("Unknown opening type");
            }

            // none when the opening has no host, e.g. a shaft
            var hostGeometry = host?.get_Geometry(new Options());

            // With a transform, the host geometry and therefore the box are in the transformed
            // coordinates; a null transform keeps model coordinates.
            if (t != null)
            {
                hostGeometry = hostGeometry?.GetTransformed(t);
            }

            var bb = new BoundingBoxXYZ();
            // Clear must run before the first ExpandToContain so that the first point becomes both
            // corners.
            bb.Clear();
            bool faceFound = false;

            foreach (var geometryObject in hostGeometry ?? Enumerable.Empty<GeometryObject>())
            {
                if (geometryObject is Solid solid)
                {
                    foreach (Face face in solid.Faces)
                    {
                        if (face is PlanarFace planarFace)
                        {
                            // GetGeneratingElementIds lists the elements that produced the face,
                            // so this keeps only faces cut by this opening.
                            if (host.GetGeneratingElementIds(face).Any(x => x == opening.Id))
                            {
                                bb.ExpandToContain(planarFace.Origin);
                                faceFound = true;
                            }
                        }
                    }
                }
            }

            // With no host, no solid, or no face generated by the opening, a zero box at the
            // origin is returned instead of the inverted cleared box. Callers therefore see Min
            // and Max both zero when nothing was found.
            if (!faceFound)
            {
                bb.Min = XYZ.Zero;
                bb.Max = XYZ.Zero;
            }

            return bb;
        }

        public static void Clear(this BoundingBoxXYZ bb)
        {
            // Sets each Min coordinate to +MaxValue and each Max coordinate to -MaxValue, an
            // inverted box that any real point replaces. After Clear, expanding by (1,2,3) makes
            // both corners (1,2,3).
            double d = double.MaxValue;
            bb.Min = new XYZ(d, d, d);
            bb.Max = -bb.Min;
        }

        public static void ExpandToContain(this BoundingBoxXYZ bb, XYZ p)
        {
            bb.Min = new XYZ(
                Math.Min(bb.Min.X, p.X),
                Math.Min(bb.Min.Y, p.Y),
                Math.Min(bb.Min.Z, p.Z));
            bb.Max = new XYZ(
                Math.Max(bb.Max.X, p.X),
                Math.Max(bb.Max.Y, p.Y),
                Math.Max(bb.Max.Z, p.Z));
        }

        public static void ExpandToContain(this BoundingBoxXYZ bb, BoundingBoxXYZ other)
        {
            // Merges another box by containing its two corners, which together cover its whole
            // axis-aligned extent.
            bb.ExpandToContain(other.Min);
            bb.ExpandToContain(other.Max);
        }
    }
}
