/*
 * Dispatches element requests inside a RevitEvent.Raise callback, which resets BatchCounter and
 * stores the UIApplication before the default handling runs. Each Get*Handler call builds a new
 * per-kind handler that shares this instance and the AttributeHandler.
 */
using MelroBex.Handlers.Element;
using MelroBex.Handlers;
using Autodesk.Revit.UI;

namespace Solveria.Addon
{
    public class ElementHandler : MelroBex.Handlers.Element.ElementHandler
    {
        readonly AttributeHandler attributeHandler;
        internal int BatchCounter { get; set; }

        public new UIApplication App { get; set; }

        public ElementHandler(AttributeHandler attributeHandler) : base()
        {
            this.attributeHandler = attributeHandler;
        }

        /// <summary>
        /// The method returns true whatever the default handling does, because the callback's
        /// outcome is not returned.
        /// </summary>
        public override bool HandleRequest(HTTPRequestCallback cb, MelroBex.HTTPRequest request, System.IntPtr nativeHandler)
        {
            Solveria.Common.RevitEvent.Raise((app) =>
            {
                BatchCounter = 0;
                App = app;
                DefaultRequestHandle(cb, request, nativeHandler);

                return;
            });
            return true;
        }

        public override IWallHandler GetWallHandler() => new Element.WallHandler(this, attributeHandler);

        public override ISlabHandler GetSlabHandler() => new Solveria.Addon.Element.FloorHandler(this, attributeHandler);

        public override IRoofHandler GetRoofHandler() => new Element.RoofHandler(this, attributeHandler);

        public override IObjectHandler GetObjectHandler() => new Element.FamilyHandler(this, attributeHandler);

        public override IDoorHandler GetDoorHandler() => new Solveria.Addon.Element.DoorHandler(this, attributeHandler);

        public override IOpeningHandler GetOpeningHandler() => new Element.OpeningHandler(this, attributeHandler);

        public override IWindowHandler GetWindowHandler() => new Element.WindowHandler(this, attributeHandler);
    }
}
