/*
 * Reports the roofs of the active Revit document. ListRoofs yields the id string of each element
 * derived from RoofBase, so footprint and extrusion roofs alike. GetRoofInfo resolves one id from
 * info.Header.Id, fills shared header data through DumpHostElementsCommon, then adds structure
 * attributes and quantities as the DetailsType flags request. GetFeatures tells callers which
 * operations exist for roofs.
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
    class RoofHandler : BaseTypeHandler, IRoofHandler
    {
        public RoofHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler, attributeHandler)
        {

        }

        public void DeleteRoofs(IEnumerable<string> ids)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// aType is not read, so the same pair of flags is returned for any type.
        /// </summary>
        public TElementOperation GetFeatures(TElementType aType)
        {
            return TElementOperation.GetFromObject | TElementOperation.GetInfo;
        }

        public void GetRoofInfo(DetailsType details, ref TRoofInfo info)
        {
            // A null from the as cast, for an unknown id or an element that is not a roof, is
            // turned into an exception below; the using block disposes the element on exit.
            using (var roof = baseHandler.App.ActiveUIDocument.Document.GetElement(((string)info.Header.Id).ElementId()) as RoofBase)
            {
                if (roof == null) throw new Exception();

                DumpHostElementsCommon(details, roof, info);

                if (details.HasFlag(DetailsType.Attributes))
                {
                    info.Attributes.Structure.StructureId = roof.RoofType.Id.ToString();
                    info.Attributes.Structure.StructureType = TStructureType.Single;

                    // Every roof is reported as Flat; the roof's actual slope is not examined.
                    info.Attributes.RoofType = TRoofType.Flat;
                }

                if (details.HasFlag(DetailsType.Quantities))
                {
                    //StandardArea is not enough. removal of holes needed
                    info.Quantities.BottomSurface.Net = roof.BT_NetArea();
                    // Top and bottom net areas share one value. Their gross values below also
                    // share one, taken from gavolume[0], while gavolume[1] supplies the gross
                    // volume.
                    info.Quantities.TopSurface.Net = info.Quantities.BottomSurface.Net;

                    info.Quantities.Volume.Net = roof.BT_NetVolume();

                    //solved from geometry
                    double[] gavolume = roof.BT_GrossAreaVolume();
                    info.Quantities.BottomSurface.Gross = gavolume[0];
                    info.Quantities.TopSurface.Gross = info.Quantities.BottomSurface.Gross;
                    info.Quantities.Volume.Gross = gavolume[1];

                    info.Quantities.Perimeter = roof.BT_Perimeter();
                    info.Quantities.Area = roof.BT_NetArea();
                    info.Quantities.Thickness = roof.BT_Thickness();
                    // Edge surface is perimeter times thickness, with gross equal to net: a
                    // perimeter of 30 and a thickness of 0.25 give 7.5.
                    info.Quantities.EdgeSurface.Net = info.Quantities.Perimeter * roof.BT_Thickness();
                    info.Quantities.EdgeSurface.Gross = info.Quantities.EdgeSurface.Net;
                }
            }
        }

        public IEnumerable<string> ListRoofs()
        {
            // The collector exists only while the iterator runs and is disposed when enumeration
            // ends.
            using (var col = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                var elements = col
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(RoofBase))
                    .ToElementIds();

                foreach (var element in elements)
                    yield return element.ToString();
            }
        }

        public string SetRoofInfo(DetailsType details, TRoofInfo info)
        {
            throw new NotImplementedException();
        }
    }
}
