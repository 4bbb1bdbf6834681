/*
 * Handles windows by configuring OpeningHandlerBase with the Windows built-in category and passing
 * each list, delete and info call to its generic element methods. Setting window info is not
 * supported.
 */
using System;
using MelroBex.Handlers.Element;
using MelroBex.Handlers;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using MelroBex.Handlers.Element.Definitions;

namespace Solveria.Addon.Element
{
    class WindowHandler : OpeningHandlerBase, IWindowHandler
    {
        public WindowHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler, attributeHandler, BuiltInCategory.OST_Windows)
        { }



        public void DeleteWindows(IEnumerable<string> ids)
        {
            DeleteElements(ids);
        }

        public void GetWindowInfo(DetailsType details, ref TWindowInfo info)
        {
            // The attribute, placement and quantity parts of info are passed by ref, so the base
            // method fills them in place.
            GetElementInfo(details, info, ref info.Attributes, ref info.Placement, ref info.Quantities);
        }

        public IEnumerable<string> ListWindows()
        {
            return ListElements();
        }
        public string SetWindowInfo(DetailsType details, TWindowInfo info)
        {
            throw new NotSupportedException();
        }
    }
}
