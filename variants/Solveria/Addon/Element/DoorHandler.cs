/*
 * Door handling as a thin layer over OpeningHandlerBase fixed to the doors category: listing,
 * deleting and reading door info all forward to the generic element methods.
 */
using Autodesk.Revit.DB;
using MelroBex.SolveriaGeometry;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Collections.Generic;

namespace Solveria.Addon.Element
{
    class DoorHandler : OpeningHandlerBase, IDoorHandler
    {
        public DoorHandler(ElementHandler baseHandler, AttributeHandler attributeHandler):base(baseHandler, attributeHandler, BuiltInCategory.OST_Doors)
        {
        }

        public void DeleteDoors(IEnumerable<string> ids)
        {
            DeleteElements(ids);
        }

        public void GetDoorInfo(DetailsType details, ref TDoorInfo info)
        {
            // The door info is passed both as the element info and as its attribute, placement and
            // quantity fields by reference.
            GetElementInfo(details, info, ref info.Attributes, ref info.Placement, ref info.Quantities);
        }

        public IEnumerable<string> ListDoors()
        {
            return ListElements();
        }
    }
}
