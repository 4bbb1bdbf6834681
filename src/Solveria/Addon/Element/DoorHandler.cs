/*
 * Exposes door operations by passing each call to the shared opening base, fixed to the Revit
 * doors category; listing, deleting and reading go through the base methods, while writing door
 * data is rejected.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;
using System;
using System.Collections.Generic;
using Solveria.Common;

namespace Solveria.Addon.Element
{
    class DoorHandler : OpeningHandlerBase, IDoorHandler
    {
        public DoorHandler(ElementHandler baseHandler, AttributeHandler attributeHandler)
            : base(baseHandler, attributeHandler, BuiltInCategory.OST_Doors)
        { }

        /// <inheritdoc/>
        public void DeleteDoors(IEnumerable<string> ids)
        {
            DeleteElements(ids);
        }

        /// <inheritdoc/>
        public void GetDoorInfo(DetailsType details, ref TDoorInfo info)
        {
            // Hands the info object together with its own attribute, placement and quantity fields
            // by reference, so the base fills them in place.
            GetElementInfo(details, info, ref info.Attributes, ref info.Placement, ref info.Quantities);
        }

        /// <inheritdoc/>
        public IEnumerable<string> ListDoors()
        {
            return ListElements();
        }

        /// <inheritdoc/>
        public string SetDoorInfo(DetailsType details, TDoorInfo info)
        {
            throw new NotSupportedException();
        }
    }

}
