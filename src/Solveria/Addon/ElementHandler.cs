/*
 * Routes element HTTP requests to the base default handling inside a RevitEvent callback. On each
 * call, it also supplies a new wall, slab, roof, object, door, opening or window handler, built
 * from this instance and the shared AttributeHandler.
 */
using Autodesk.Revit.DB;

using MelroBex;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using System;
using Solveria.Addon.Element;
using Solveria.Common;

namespace Solveria.Addon
{
	public class ElementHandler : MelroBex.Handlers.Element.ElementHandler
	{
		public Autodesk.Revit.UI.UIApplication App { get; set; }

		private readonly AttributeHandler attributeHandler;
		internal int BatchCounter { get; set; }

		public ElementHandler(AttributeHandler attributeHandler) : base()
		{
			this.attributeHandler = attributeHandler;
		}

		public override bool HandleRequest(MelroBex.Handlers.HTTPRequestCallback cb, MelroBex.HTTPRequest request, IntPtr nativeHandler)
		{
			// BatchCounter is reset to zero and App is stored before the base handling runs. The
			// method returns true as soon as Raise returns, whatever the outcome of the request.
			Common.RevitEvent.Raise((app) =>
			{
				BatchCounter = 0;
				this.App = app;
				base.DefaultRequestHandle(cb, request, nativeHandler);
			});
			return true;
		}

		public override IWallHandler GetWallHandler() => new WallHandler(this, this.attributeHandler);
		public override ISlabHandler GetSlabHandler() => new FloorHandler(this, this.attributeHandler);
		public override IRoofHandler GetRoofHandler() => new RoofHandler(this, this.attributeHandler);
		public override IObjectHandler GetObjectHandler() => new FamilyHandler(this, this.attributeHandler);

		public override IDoorHandler GetDoorHandler() => new DoorHandler(this, this.attributeHandler);
		public override IOpeningHandler GetOpeningHandler() => new OpeningHandler(this, this.attributeHandler);
		public override IWindowHandler GetWindowHandler() => new WindowHandler(this, this.attributeHandler);
	}
}
