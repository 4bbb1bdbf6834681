/*
 * Reads Revit roofs, meaning any element that casts to RoofBase, and reports them as roofs.
 * ListRoofs yields their ids. GetRoofInfo resolves one id and fills the sections that the details
 * flags select. The structure type is reported as a slab floor, with the roof type set to
 * RFTYPE_ROOF. Deleting and writing roofs throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;

namespace Solveria.Addon.Element
{
    class RoofHandler : BaseTypeHandler, IRoofHandler
    {
        public RoofHandler (ElementHandler baseHandler, AttributeHandler attributeHandler) : base (baseHandler, attributeHandler)
        {
        }
        public void DeleteRoofs (IEnumerable<string> ids)
        {
            throw new NotSupportedException ();
        }

        /// <summary>
        /// The element type argument is ignored. Create is absent because SetRoofInfo and
        /// DeleteRoofs both throw.
        /// </summary>
        public TElementOperation GetFeatures (TElementType aType)
        {
            return TElementOperation.Import | TElementOperation.Export;            
        }

        public void GetRoofInfo (DetailsType details, ref TRoofInfo info)
        {
            // Casting to RoofBase accepts every roof subclass. A missing element or a non-roof
            // element gives null and throws below.
            using (Autodesk.Revit.DB.RoofBase fi = baseHandler.App.ActiveUIDocument.Document.GetElement (info.Header.Id.ElementId ()) as Autodesk.Revit.DB.RoofBase)
            {
                if (fi == null) throw new Exception ();

                DumpHostElementsCommon (details, fi, info);

                //structure
                if (details.HasFlag (DetailsType.SELECT_ATTRIBUTES))
                {
                    // The structure id is the roof type's id, so roofs of the same type share it.
                    info.Attributes.Structure.StructureId = fi.RoofType.Id.ToString ();
                    info.Attributes.Structure.StructureType = TStructureType.STUCTYPE_SLAB_FLOOR;
                    info.Attributes.RoofType = TRoofType.RFTYPE_ROOF;
                }

                if (details.HasFlag (DetailsType.SELECT_QUANTITIES))
                {
                    info.Quantities.BottomSurface.Net = fi.BT_NetArea ();
                    // Top and bottom surfaces share the same net area, and the gross values below
                    // are shared in the same way.
                    info.Quantities.TopSurface.Net = info.Quantities.BottomSurface.Net;
                    info.Quantities.Volume.Net = fi.BT_NetVolume ();

                    // Index 0 is used as the gross area and index 1 as the gross volume.
                    double[] grossAreaVol = fi.BT_GrossAreaVolume ();

                    info.Quantities.BottomSurface.Gross = grossAreaVol [0];
                    info.Quantities.TopSurface.Gross = info.Quantities.BottomSurface.Gross;
                    info.Quantities.Volume.Gross = grossAreaVol [1];
                    info.Quantities.Perimeter = fi.BT_Perimeter();
                    info.Quantities.Area = fi.BT_NetArea();
                    info.Quantities.Thickness = fi.BT_Thickness ();
                    // Edge surface is perimeter times thickness; for example, a perimeter of 30
                    // and a thickness of 0.4 give 12. Gross equals net.
                    info.Quantities.EdgeSurface.Net = info.Quantities.Perimeter * fi.BT_Thickness ();
                    info.Quantities.EdgeSurface.Gross = info.Quantities.EdgeSurface.Net;
                    
                }                
            }
        }

        public IEnumerable<string> ListRoofs ()
        {
            using (FilteredElementCollector col = new FilteredElementCollector (baseHandler.App.ActiveUIDocument.Document))
            {
                // Element types are excluded, so roof types do not show up as roofs.
                var collectorIds = col.WhereElementIsNotElementType ().OfClass (typeof (RoofBase)).ToElementIds ();
                foreach (ElementId id in collectorIds)
                {
                    yield return id.ToString ();
                }
            }
        }

        public string SetRoofInfo (DetailsType details, TRoofInfo info)
        {
            throw new NotSupportedException ();
        }
    }
}
