/*
 * Reports the floors of the active Revit document to the handler framework. ListSlabs yields the
 * id string of every Floor instance. GetSlabInfo resolves one such id from info.Header.Id, fills
 * the shared header data through DumpHostElementsCommon and then, as the DetailsType flags ask,
 * the structure attributes and the quantities. GetFeatures tells callers which operations they may
 * request for floors.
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
    class FloorHandler : BaseTypeHandler, ISlabHandler
    {
        public FloorHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler, attributeHandler)
        {

        }

        public void DeleteSlabs(IEnumerable<string> ids)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The flag set does not depend on aType, so every element type gets reading from an object
        /// plus reading info.
        /// </summary>
        public TElementOperation GetFeatures(TElementType aType)
        {
            return TElementOperation.GetFromObject | TElementOperation.GetInfo;
        }

        public void GetSlabInfo(DetailsType details, ref TSlabInfo info)
        {
            // An unknown id, or an id naming an element that is not a floor, gives null from the
            // as cast, which the check below turns into an exception; the using block disposes the
            // element when the method ends.
            using (var floor = baseHandler.App.ActiveUIDocument.Document.GetElement(((string)info.Header.Id).ElementId()) as Floor)
            {
                if (floor == null) throw new Exception();

                DumpHostElementsCommon(details, floor, info);

                if (details.HasFlag(DetailsType.Attributes))
                {
                    // The floor type's id string serves as the structure reference, and every
                    // floor is given structure type Single however its type is built.
                    info.Attributes.Structure.StructureId = floor.FloorType.Id.ToString();
                    info.Attributes.Structure.StructureType = TStructureType.Single;                   
                }

                if (details.HasFlag(DetailsType.Quantities))
                {
                    //StandardArea is not enough. removal of holes needed
                    info.Quantities.TopSurface.Net = floor.BT_NetArea();
                    info.Quantities.BottomSurface.Net = floor.BT_NetArea();

                    //solved from geometry
                    double[] gavolume = floor.BT_GrossAreaVolume();
                    info.Quantities.TopSurface.Gross = gavolume[0];
                    info.Quantities.BottomSurface.Gross = gavolume[0];

                    info.Quantities.Volume.Net = floor.BT_NetVolume();
                    info.Quantities.Volume.Gross = gavolume[1];
                    info.Quantities.Thickness = floor.BT_Thickness();

                    info.Quantities.Area = floor.BT_NetArea();
                    info.Quantities.Perimeter = floor.BT_Perimeter();

                    // Edge surface is perimeter times thickness: a perimeter of 40 and a thickness
                    // of 0.3 give 12. Gross is set equal to net.
                    info.Quantities.EdgeSurface.Net = info.Quantities.Perimeter * floor.BT_Thickness();
                    info.Quantities.EdgeSurface.Gross = info.Quantities.EdgeSurface.Net;
                }
            }
        }

        public IEnumerable<string> ListSlabs()
        {
            // Because this is an iterator, the collector is created only when enumeration starts
            // and is disposed when enumeration finishes or the enumerator is disposed.
            using (var col = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                var elements = col
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(Floor))
                    .ToElementIds();

                foreach (var element in elements)
                    yield return element.ToString();
            }
        }

        public string SetSlabInfo(DetailsType details, TSlabInfo info)
        {
            throw new NotImplementedException();
        }
    }
}
