/*
 * Reads Revit floors from the active document and reports them as slabs. ListSlabs yields the id
 * of each floor instance as a string. GetSlabInfo resolves one of those ids back to a Floor and
 * fills the info sections that the details flags select. Deleting and writing slabs throw
 * NotSupportedException, and GetFeatures reports only Import and Export.
 */
using Autodesk.Revit.DB;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;
using System;
using System.Collections.Generic;

namespace Solveria.Addon.Element
{
    class FloorHandler : BaseTypeHandler, ISlabHandler
    {
        public FloorHandler (ElementHandler baseHandler, AttributeHandler attributeHandler) : base (baseHandler, attributeHandler)
        {
        }

        public void DeleteSlabs (IEnumerable<string> ids)
        {
            throw new NotSupportedException ();
        }

        /// <summary>
        /// The element type argument is ignored. Create is not reported because SetSlabInfo and
        /// DeleteSlabs both throw.
        /// </summary>
        public TElementOperation GetFeatures (TElementType aType)
        {
            return TElementOperation.Import | TElementOperation.Export;
        }

        public void GetSlabInfo (DetailsType details, ref TSlabInfo info)
        {
            // The `as` cast yields null both when the id matches no element and when it matches
            // something other than a Floor, so both cases reach the throw below. The using block
            // disposes the element when reading is done.
            using (Floor fi = baseHandler.App.ActiveUIDocument.Document.GetElement (info.Header.Id.ElementId ()) as Floor)
            {
                if (fi == null) throw new Exception ();

                // The shared host data goes through the same details flags before the
                // floor-specific sections, so it is filled even if neither flag below is set.
                DumpHostElementsCommon (details, fi, info);

                if (details.HasFlag (DetailsType.SELECT_ATTRIBUTES))
                {
                    info.Attributes.Structure.StructureId = fi.FloorType.Id.ToString ();
                    info.Attributes.Structure.StructureType = TStructureType.STUCTYPE_SLAB_FLOOR;
                }

                if (details.HasFlag (DetailsType.SELECT_QUANTITIES))
                {
                    // Top and bottom surfaces get the same net area. Index 0 of the gross array is
                    // used as area and index 1 as volume.
                    info.Quantities.TopSurface.Net = fi.BT_NetArea ();
                    info.Quantities.BottomSurface.Net = fi.BT_NetArea ();

                    double[] grossAreaVol = fi.BT_GrossAreaVolume ();

                    info.Quantities.TopSurface.Gross = grossAreaVol [0];
                    info.Quantities.BottomSurface.Gross = grossAreaVol [0];
                    info.Quantities.Volume.Net = fi.BT_NetVolume ();
                    info.Quantities.Volume.Gross = grossAreaVol [1];
                    info.Quantities.Thickness = fi.BT_Thickness ();
                    info.Quantities.Area = fi.BT_NetArea ();
                    info.Quantities.Perimeter = fi.BT_Perimeter();
                    // The edge surface is the perimeter times the thickness; for example, a
                    // perimeter of 20 and a thickness of 0.25 give 5. Gross is set to the same
                    // value as net.
                    info.Quantities.EdgeSurface.Net = info.Quantities.Perimeter * fi.BT_Thickness ();
                    info.Quantities.EdgeSurface.Gross = info.Quantities.EdgeSurface.Net;
                }
            }
        }

        public IEnumerable<String> ListSlabs ()
        {
            using (FilteredElementCollector col = new FilteredElementCollector (baseHandler.App.ActiveUIDocument.Document))
            {
                // Excluding element types keeps floor types out of the list. The method yields
                // lazily, so the collector is disposed only when enumeration finishes or the
                // enumerator is disposed.
                var collectorIds = col.WhereElementIsNotElementType ().OfClass (typeof (Floor)).ToElementIds ();
                foreach (ElementId id in collectorIds)
                {
                    yield return id.ToString ();
                }
            }
        }

        public String SetSlabInfo (DetailsType details, TSlabInfo info)
        {
            throw new NotSupportedException ();
        }
    }
}
