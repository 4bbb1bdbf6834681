/*
 * Reads and deletes the walls of the active Revit document through the MelroBex wall-handler
 * interface, identifying each wall by its ElementId.ToString() text. ListWalls produces those
 * strings, and DeleteWalls and GetWallInfo expect them back. GetWallInfo resolves the wall from
 * the header id and runs the shared host-element dump. It then fills attributes, placement and
 * quantities, each only when its DetailsType flag is set. Writing wall info is not supported.
 */
using Autodesk.Revit.DB;
using MelroBex;
using MelroBex.SolveriaGeometry;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.IFC;
using MelroBex.Handlers;


namespace Solveria.Addon.Element
{
    internal class WallHandler : BaseTypeHandler, IWallHandler
    {
        public WallHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler, attributeHandler)
        { }

       

        /// <summary>
        /// Gathers the matching wall ids first and deletes them in one Document.Delete call after
        /// the collector is disposed. Ids are compared as exact strings, so unknown ids or ids of
        /// non-wall elements are skipped. Input that matches nothing still passes an empty
        /// collection to Delete.
        /// </summary>
        public void DeleteWalls(IEnumerable<string> ids)
        {
            ICollection<ElementId> toDelete = new List<ElementId>();
            using (var fec = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                // ids.Contains is evaluated once per wall in the document, so a long id sequence
                // is scanned again for every wall.
                foreach (var wall in fec.OfClass(typeof(Wall)).Where(x => ids.Contains(x.Id.ToString())))
                    toDelete.Add(wall.Id);
            }
            baseHandler.App.ActiveUIDocument.Document.Delete(toDelete);

        }
        /// <summary>
        /// Returns the same create, insert and delete flags for every aType; the argument is not
        /// read.
        /// </summary>
        public TElementOperation GetFeatures(TElementType aType)
        {
            return
                TElementOperation.Create |
                TElementOperation.Insert |
                TElementOperation.Delete;
        }
        public void GetWallInfo(DetailsType details, ref TWallInfo info)
        {
            using (Wall wall = baseHandler.App.ActiveUIDocument.Document.GetElement(info.Header.Id.ElementId()) as Wall)
            {
                // Both an id with no element and an element that is not a Wall end up here,
                // because the as-cast yields null.
                if (wall == null) throw new ArgumentException("Wall not found: " + info.Header.Id);


                DumpHostElementsCommon(details, wall, info);


                if (details.HasFlag(DetailsType.Attributes))
                {
                    info.Attributes.Structure.StructureId = wall.WallType.Id.ToString();
                    info.Attributes.Structure.StructureType = TStructureType.WallType;
                    info.Attributes.WallType = TWallType.TypeNormal;


                    // FindInserts is asked for rectangular openings only, without shadows,
                    // embedded walls or shared embedded inserts. The flags are only ever set to
                    // True here, never cleared.
                    foreach (ElementId insertId in wall.FindInserts(true, false, false, false))
                    {
                        // Stops scanning once both a window and a door have been seen, since
                        // further inserts cannot change either flag.
                        if ((bool)info.Attributes.HasWindow && (bool)info.Attributes.HasDoor)
                            break;
                        var insert = baseHandler.App.ActiveUIDocument.Document.GetElement(insertId);
                        // Categories are compared by integer id; inserts of any other category,
                        // such as plain openings, leave both flags as they are.
                        if (insert.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                            info.Attributes.HasWindow = TBool3.True;
                        else if (insert.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                            info.Attributes.HasDoor = TBool3.True;
                    }
                }



                if (details.HasFlag(DetailsType.Placement))
                {
                    // The wall's location is taken as a curve, and only the X and Y of endpoints 0
                    // and 1 are kept after ToMetricPoint3D conversion.
                    LocationCurve geoInfo = wall.Location as LocationCurve;
                    Point3D begPoint = geoInfo.Curve.GetEndPoint(0).ToMetricPoint3D();
                    Point3D endPoint = geoInfo.Curve.GetEndPoint(1).ToMetricPoint3D();
                    info.Placement.BegX = begPoint.X; //DOUBLE 0.0
                    info.Placement.BegY = begPoint.Y; ; //DOUBLE 0.0
                    info.Placement.EndX = endPoint.X; ; //DOUBLE 0.0
                    info.Placement.EndY = endPoint.Y; ; //DOUBLE 0.0

                    info.Placement.Height = wall.BT_Height(); ; //DOUBLE 0.0
                    info.Placement.OffsetFromOutside = wall.BT_OutsideDistance(); ; //DOUBLE 0.0
                    info.Placement.Offset = 0; //DOUBLE 0.0
                    info.Placement.BottomOffset = wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).BT_AsDouble(); ; //DOUBLE 0.0
                    info.Placement.TopOffset = wall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).BT_AsDouble(); ; //DOUBLE 0.0
                    info.Placement.SlantAlpha = 0; //DOUBLE 0.0
                    info.Placement.SlantBeta = 0; ; //DOUBLE 0.0
                    info.Placement.Thickness = wall.BT_Thickness(); ; //DOUBLE 0.0
                    // Both thicknesses come from the one BT_Thickness value, so the wall is
                    // reported with a uniform section, zero slant and zero offset.
                    info.Placement.Thickness2 = info.Placement.Thickness;//DOUBLE 0.0
                    info.Placement.Mirrored = wall.Flipped; ; //DBOOL false
                }

                if (details.HasFlag(DetailsType.Quantities))
                {
                    //EXTERIORSURFACE -MELROBEX_LANDANO IFC.Handlers.Element.Definitions.TUnitMetric4Quantity ->Net (DOUBLE), Gross (DOUBLE), Unit (TEXT), Description (TEXT)

                    info.Quantities.ExteriorSurface.Net = wall.BT_NetArea();  //DOUBLE 0.0
                    // The interior face reuses the exterior net area rather than measuring it
                    // separately.
                    info.Quantities.InteriorSurface.Net = info.Quantities.ExteriorSurface.Net; //DOUBLE 0.0
                    // Index 0 of the returned array is read as gross area and index 1 as gross
                    // volume in the lines below.
                    double[] grossArVo= wall.BT_GrossAreaVolume();

                    info.Quantities.ExteriorSurface.Gross = grossArVo[0]; //DOUBLE 0.0
                    info.Quantities.InteriorSurface.Gross = info.Quantities.ExteriorSurface.Gross; //DOUBLE 0.0
                    
                    //AREA -MELROBEX_LANDANO IFC.Handlers.Element.Definitions.TUnitMetric6Quantity -> Net, Gross, Min, Max, "m2", "Area";
                    info.Quantities.Area = wall.BT_Length() * wall.BT_Thickness(); //DOUBLE 0.0


                    //THICKNESS -MELROBEX_LANDANO IFC.Handlers.Element.Definitions.TMinMaxQuantity -> Min, Max, "m", "Thickness"
                    info.Quantities.Thickness.Min = wall.BT_Thickness(); //DOUBLE 0.0
                    // Min and Max both take the single thickness value, so the range collapses to
                    // one number.
                    info.Quantities.Thickness.Max = wall.BT_Thickness(); //DOUBLE 0.0


                    //VOLUME -MELROBEX_LANDANO IFC.Handlers.Element.Definitions.TUnitMetric4Quantity->Net (DOUBLE), Gross (DOUBLE), Unit (TEXT), Description (TEXT)
                    info.Quantities.Volume.Net = wall.BT_NetVolume(); //DOUBLE 0.0
                    // Net volume comes from BT_NetVolume, while gross volume is the second element
                    // of the array read above.
                    info.Quantities.Volume.Gross = grossArVo[1]; //DOUBLE 0.0

                    // LENGTH -MELROBEX_LANDANO IFC.Handlers.Element.Definitions.TMinMaxQuantity -> Min, Max, "m", "Length"

                    info.Quantities.Length.Min = wall.BT_Length(); //DOUBLE 0.0
                    // Length is likewise reported as a degenerate range with Min equal to Max.
                    info.Quantities.Length.Max = wall.BT_Length(); //DOUBLE 0.0


                    //HEIGHT -MELROBEX_LANDANO IFC.Handlers.Element.Definitions.TMinMaxQuantity -> Min, Max, "m", "Height"
                    info.Quantities.Height.Max = wall.BT_Height(); //DOUBLE 0.0
                    // Min copies Max, so both hold the one BT_Height result.
                    info.Quantities.Height.Min = info.Quantities.Height.Max; //DOUBLE 0.0

                    info.Quantities.Perimeter = 0; //DOUBLE 0.0
                    // Perimeter was just set to 0, so EdgeSurface works out as 0 times the wall
                    // height.
                    info.Quantities.EdgeSurface = info.Quantities.Perimeter * wall.BT_Height(); //DOUBLE 0.0
                }
            }

        }

        /// <summary>
        /// Runs as an iterator, so the collector is created only on first enumeration and disposed
        /// when enumeration ends or the enumerator is disposed. Element types are excluded, leaving
        /// only placed wall instances.
        /// </summary>
        public IEnumerable<string> ListWalls()
        {
            using (FilteredElementCollector col = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                var walls = col.WhereElementIsNotElementType().OfClass(typeof(Wall)).ToElementIds();
                foreach (var wall in walls)
                    yield return wall.ToString();
            }
        }

        /// <summary>
        /// Throws NotSupportedException for every input.
        /// </summary>
        public string SetWallInfo(DetailsType details, TWallInfo info)
        {
            throw new NotSupportedException();
        }

    }
}
