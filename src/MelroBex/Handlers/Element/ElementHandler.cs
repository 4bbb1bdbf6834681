// Managed MelroBex bridge: namespace MelroBex.Handlers.Element, the element handler and its per-kind interfaces.
//
// Exchange with the core (AddonBase_RegisterElementHandler):
// - Kinds: int TElementType = wall slab roof shell door window skylight lamp beam column object opening, from 0.
// - ListElements(kind, vector) appends the ids (StringVector_Append); DeleteElements(kind, vector) reads them.
// - Get<Kind>Handler(out T<Kind>Handler_CB) gives five function pointers that stay valid for the process: they call
//   the kind's current handler object. A new handler object (ElementHandler.Get<Kind>Handler()) is taken at each
//   Get<Kind>Handler call, except while a SetInfo batch of that kind is open (from its first to its last item), so
//   one batch shares one handler. A kind without a handler lists nothing, deletes nothing, GetInfo/SetInfo fail.
// - GetInfo(details, slot): before the call the slot (one pointer) holds NULL or a BSTR with the wanted element: its id,
//   or a JSON record such as {"Header":{"Id":"12"}}; the core keeps and frees that input. After the call the slot holds
//   a BSTR (Marshal.StringToBSTR) with the record's JSON, which the core frees, or NULL if the handler failed.
// - SetInfo(details, slot): the slot holds a BSTR with the record's JSON (the core frees it after the call);
//   returns a BSTR with the new id ("" if none), or NULL if the handler failed.
// - Features(kind) = (int)GetFeatures(kind), 0 without a handler.
// - HandleRequest(native handler, request, completable id): the virtual HandleRequest answers true when it answers
//   the request itself (now or later, e.g. through DefaultRequestHandle = ElementHandler_DefaultRequestHandle),
//   false to let the core do its default; an exception answers 500.
namespace MelroBex.Handlers.Element
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using MelroBex.Handlers.Element.Definitions;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Each per-kind interface has the same five members and is wired by one Kind&lt;H, I&gt; entry
    /// in the constructor. The Get…Info method receives a record already filled from the core's
    /// input (an id in Header.Id, or a parsed JSON record) and may change or replace it through
    /// ref. The Set…Info method returns the new id, and null becomes "". GetFeatures receives the
    /// kind the core asked about.
    /// </summary>
    public interface IWallHandler
    {
        IEnumerable<string> ListWalls();
        void DeleteWalls(IEnumerable<string> ids);
        void GetWallInfo(DetailsType details, ref TWallInfo info);
        string SetWallInfo(DetailsType details, TWallInfo info);
        TElementOperation GetFeatures(TElementType aType);
    }

    public interface ISlabHandler
    {
        IEnumerable<string> ListSlabs();
        void DeleteSlabs(IEnumerable<string> ids);
        void GetSlabInfo(DetailsType details, ref TSlabInfo info);
        string SetSlabInfo(DetailsType details, TSlabInfo info);
        TElementOperation GetFeatures(TElementType aType);
    }

    public interface IRoofHandler
    {
        IEnumerable<string> ListRoofs();
        void DeleteRoofs(IEnumerable<string> ids);
        void GetRoofInfo(DetailsType details, ref TRoofInfo info);
        string SetRoofInfo(DetailsType details, TRoofInfo info);
        TElementOperation GetFeatures(TElementType aType);
    }

    public interface IDoorHandler
    {
        IEnumerable<string> ListDoors();
        void DeleteDoors(IEnumerable<string> ids);
        void GetDoorInfo(DetailsType details, ref TDoorInfo info);
        string SetDoorInfo(DetailsType details, TDoorInfo info);
        TElementOperation GetFeatures(TElementType aType);
    }

    public interface IWindowHandler
    {
        IEnumerable<string> ListWindows();
        void DeleteWindows(IEnumerable<string> ids);
        void GetWindowInfo(DetailsType details, ref TWindowInfo info);
        string SetWindowInfo(DetailsType details, TWindowInfo info);
        TElementOperation GetFeatures(TElementType aType);
    }

    public interface IOpeningHandler
    {
        IEnumerable<string> ListOpenings();
        void DeleteOpenings(IEnumerable<string> ids);
        void GetOpeningInfo(DetailsType details, ref TOpeningInfo info);
        string SetOpeningInfo(DetailsType details, TOpeningInfo info);
        TElementOperation GetFeatures(TElementType aType);
    }

    public interface IObjectHandler
    {
        IEnumerable<string> ListObjects();
        void DeleteObjects(IEnumerable<string> ids);
        void GetObjectInfo(DetailsType details, ref TObjectInfo info);
        string SetObjectInfo(DetailsType details, TObjectInfo info);
        TElementOperation GetFeatures(TElementType aType);
    }

    // Answers the web UI's element requests through the per-kind handlers.
    public abstract class ElementHandler : IElementHandler
    {
        /// <summary>
        /// StringEnumConverter writes and reads enums by name. ObjectCreationHandling.Auto lets
        /// PopulateObject fill the nested objects a new record already holds instead of replacing
        /// them.
        /// </summary>
        internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Auto
        };

        /// <summary>
        /// Indexed by the TElementType value: 0 wall, 1 slab, 2 roof, 4 door, 5 window, 10 object,
        /// 11 opening. Slots 3 and 6 to 9 hold one shared empty Kind.
        /// </summary>
        readonly Kind[] kinds;
        /// <summary>
        /// The delegates handed to the core are kept in fields so they stay reachable as long as
        /// this object does. A delegate referenced only from native code can be collected, and a
        /// later native call through its pointer would then fail.
        /// </summary>
        readonly SolveriaCommon.ElementHandler_ListElements listElements;
        readonly SolveriaCommon.ElementHandler_DeleteElements deleteElements;
        readonly SolveriaCommon.ElementHandler_HandleRequest handleRequest;
        /// <summary>
        /// Each callback struct points at the OnList, OnDelete, OnGetInfo, OnSetInfo and OnFeatures
        /// methods of one fixed Kind object. This is why the same pointers keep working while the
        /// handler object behind them changes.
        /// </summary>
        readonly SolveriaCommon.TWallHandler_CB wallCB;
        readonly SolveriaCommon.TSlabHandler_CB slabCB;
        readonly SolveriaCommon.TRoofHandler_CB roofCB;
        readonly SolveriaCommon.TShellHandler_CB shellCB;
        readonly SolveriaCommon.TDoorHandler_CB doorCB;
        readonly SolveriaCommon.TWindowHandler_CB windowCB;
        readonly SolveriaCommon.TSkylightHandler_CB skylightCB;
        readonly SolveriaCommon.TLampHandler_CB lampCB;
        readonly SolveriaCommon.TBeamHandler_CB beamCB;
        readonly SolveriaCommon.TColumnHandler_CB columnCB;
        readonly SolveriaCommon.TObjectHandler_CB objectCB;
        readonly SolveriaCommon.TOpeningHandler_CB openingCB;
        /// <summary>
        /// The core calls these getter delegates to obtain a kind's callbacks, and each call first
        /// renews that kind's handler object through Take.
        /// </summary>
        readonly SolveriaCommon.ElementHandler_GetWallHandler getWall;
        readonly SolveriaCommon.ElementHandler_GetSlabHandler getSlab;
        readonly SolveriaCommon.ElementHandler_GetRoofHandler getRoof;
        readonly SolveriaCommon.ElementHandler_GetShellHandler getShell;
        readonly SolveriaCommon.ElementHandler_GetDoorHandler getDoor;
        readonly SolveriaCommon.ElementHandler_GetWindowHandler getWindow;
        readonly SolveriaCommon.ElementHandler_GetSkylightHandler getSkylight;
        readonly SolveriaCommon.ElementHandler_GetLampHandler getLamp;
        readonly SolveriaCommon.ElementHandler_GetBeamHandler getBeam;
        readonly SolveriaCommon.ElementHandler_GetColumnHandler getColumn;
        readonly SolveriaCommon.ElementHandler_GetObjectHandler getObject;
        readonly SolveriaCommon.ElementHandler_GetOpeningHandler getOpening;

        protected ElementHandler()
        {
            // One empty Kind serves all five unsupported slots. Sharing it holds no state, because
            // its handler stays null and its batch flag is never changed.
            Kind none = null;
            this.kinds = new Kind[]
            {
                new Kind<IWallHandler, TWallInfo>(this.GetWallHandler, h => h.ListWalls(), (h, ids) => h.DeleteWalls(ids),
                    (IWallHandler h, DetailsType d, ref TWallInfo i) => h.GetWallInfo(d, ref i), (h, d, i) => h.SetWallInfo(d, i), (h, t) => h.GetFeatures(t)),
                new Kind<ISlabHandler, TSlabInfo>(this.GetSlabHandler, h => h.ListSlabs(), (h, ids) => h.DeleteSlabs(ids),
                    (ISlabHandler h, DetailsType d, ref TSlabInfo i) => h.GetSlabInfo(d, ref i), (h, d, i) => h.SetSlabInfo(d, i), (h, t) => h.GetFeatures(t)),
                new Kind<IRoofHandler, TRoofInfo>(this.GetRoofHandler, h => h.ListRoofs(), (h, ids) => h.DeleteRoofs(ids),
                    (IRoofHandler h, DetailsType d, ref TRoofInfo i) => h.GetRoofInfo(d, ref i), (h, d, i) => h.SetRoofInfo(d, i), (h, t) => h.GetFeatures(t)),
                none = Kind.None(),
                new Kind<IDoorHandler, TDoorInfo>(this.GetDoorHandler, h => h.ListDoors(), (h, ids) => h.DeleteDoors(ids),
                    (IDoorHandler h, DetailsType d, ref TDoorInfo i) => h.GetDoorInfo(d, ref i), (h, d, i) => h.SetDoorInfo(d, i), (h, t) => h.GetFeatures(t)),
                new Kind<IWindowHandler, TWindowInfo>(this.GetWindowHandler, h => h.ListWindows(), (h, ids) => h.DeleteWindows(ids),
                    (IWindowHandler h, DetailsType d, ref TWindowInfo i) => h.GetWindowInfo(d, ref i), (h, d, i) => h.SetWindowInfo(d, i), (h, t) => h.GetFeatures(t)),
                none, none, none, none,
                new Kind<IObjectHandler, TObjectInfo>(this.GetObjectHandler, h => h.ListObjects(), (h, ids) => h.DeleteObjects(ids),
                    (IObjectHandler h, DetailsType d, ref TObjectInfo i) => h.GetObjectInfo(d, ref i), (h, d, i) => h.SetObjectInfo(d, i), (h, t) => h.GetFeatures(t)),
                new Kind<IOpeningHandler, TOpeningInfo>(this.GetOpeningHandler, h => h.ListOpenings(), (h, ids) => h.DeleteOpenings(ids),
                    (IOpeningHandler h, DetailsType d, ref TOpeningInfo i) => h.GetOpeningInfo(d, ref i), (h, d, i) => h.SetOpeningInfo(d, i), (h, t) => h.GetFeatures(t))
            };
            // A list request renews the kind's handler and then lists through the new object. An
            // out-of-range type reaches a fresh empty Kind and appends nothing. For example, type
            // 7 maps to the shared empty slot, so the vector stays as it was.
            this.listElements = (type, vector) => this.Take((TElementType)type, this.KindOf(type)).OnList(vector);
            // Delete renews the same way, so the ids go to a new handler object unless a SetInfo
            // batch of that kind is open.
            this.deleteElements = (type, vector) => this.Take((TElementType)type, this.KindOf(type)).OnDelete(vector);
            this.handleRequest = this.OnHandleRequest;
            // The callback structs read the kinds array, so it has to be filled before these lines
            // run.
            Kind k = this.kinds[0];
            this.wallCB = new SolveriaCommon.TWallHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            k = this.kinds[1];
            this.slabCB = new SolveriaCommon.TSlabHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            k = this.kinds[2];
            this.roofCB = new SolveriaCommon.TRoofHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            k = this.kinds[3];
            this.shellCB = new SolveriaCommon.TShellHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            k = this.kinds[4];
            this.doorCB = new SolveriaCommon.TDoorHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            k = this.kinds[5];
            this.windowCB = new SolveriaCommon.TWindowHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            k = this.kinds[6];
            this.skylightCB = new SolveriaCommon.TSkylightHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            k = this.kinds[7];
            this.lampCB = new SolveriaCommon.TLampHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            k = this.kinds[8];
            this.beamCB = new SolveriaCommon.TBeamHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            k = this.kinds[9];
            this.columnCB = new SolveriaCommon.TColumnHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            k = this.kinds[10];
            this.objectCB = new SolveriaCommon.TObjectHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            k = this.kinds[11];
            this.openingCB = new SolveriaCommon.TOpeningHandler_CB { List = k.OnList, Delete = k.OnDelete, GetInfo = k.OnGetInfo, SetInfo = k.OnSetInfo, Features = k.OnFeatures };
            // Each getter renews before returning, so the core's Get<Kind>Handler call is the
            // point where a kind switches to a fresh handler object.
            this.getWall = (out SolveriaCommon.TWallHandler_CB cb) => cb = this.Take(TElementType.Wall, this.wallCB);
            this.getSlab = (out SolveriaCommon.TSlabHandler_CB cb) => cb = this.Take(TElementType.Slab, this.slabCB);
            this.getRoof = (out SolveriaCommon.TRoofHandler_CB cb) => cb = this.Take(TElementType.Roof, this.roofCB);
            this.getShell = (out SolveriaCommon.TShellHandler_CB cb) => cb = this.Take(TElementType.Shell, this.shellCB);
            this.getDoor = (out SolveriaCommon.TDoorHandler_CB cb) => cb = this.Take(TElementType.Door, this.doorCB);
            this.getWindow = (out SolveriaCommon.TWindowHandler_CB cb) => cb = this.Take(TElementType.Window, this.windowCB);
            this.getSkylight = (out SolveriaCommon.TSkylightHandler_CB cb) => cb = this.Take(TElementType.Skylight, this.skylightCB);
            this.getLamp = (out SolveriaCommon.TLampHandler_CB cb) => cb = this.Take(TElementType.Lamp, this.lampCB);
            this.getBeam = (out SolveriaCommon.TBeamHandler_CB cb) => cb = this.Take(TElementType.Beam, this.beamCB);
            this.getColumn = (out SolveriaCommon.TColumnHandler_CB cb) => cb = this.Take(TElementType.Column, this.columnCB);
            this.getObject = (out SolveriaCommon.TObjectHandler_CB cb) => cb = this.Take(TElementType.Object, this.objectCB);
            this.getOpening = (out SolveriaCommon.TOpeningHandler_CB cb) => cb = this.Take(TElementType.Opening, this.openingCB);
        }

        // Handles one element request; true = answered here (now or later), false = the core's default.
        public virtual bool HandleRequest(HTTPRequestCallback cb, HTTPRequest request, IntPtr nativeHandler)
        {
            // Returning false leaves every request to the core's default handling.
            return false;
        }

        // The core's default handling of the request (it calls back the kind handlers and answers).
        protected void DefaultRequestHandle(HTTPRequestCallback cb, HTTPRequest request, IntPtr nativeHandler)
        {
            try
            {
                // Any exception from this native call is caught below and turned into a failed
                // answer on cb, so the request does not stay unanswered.
                SolveriaCommon.ElementHandler_DefaultRequestHandle(nativeHandler, request.Handle);
            }
            catch (Exception ex)
            {
                BridgeErrors.Log("element request", ex);
                cb.Fail(ex);
            }
        }

        /// <summary>
        /// Called on each renew of its kind. Whatever it returns becomes the kind's current handler
        /// until the next renew, and null, the default, means no handler.
        /// </summary>
        public virtual IWallHandler GetWallHandler() => null;
        public virtual ISlabHandler GetSlabHandler() => null;
        public virtual IRoofHandler GetRoofHandler() => null;
        public virtual IObjectHandler GetObjectHandler() => null;
        public virtual IDoorHandler GetDoorHandler() => null;
        public virtual IOpeningHandler GetOpeningHandler() => null;
        public virtual IWindowHandler GetWindowHandler() => null;

        internal void Register(IntPtr addon)
        {
            // Registers all fifteen delegates at once: list, delete, the twelve per-kind getters
            // in TElementType order, and the request handler.
            SolveriaCommon.AddonBase_RegisterElementHandler(addon, this.listElements, this.deleteElements, this.getWall, this.getSlab, this.getRoof, this.getShell,
                                                            this.getDoor, this.getWindow, this.getSkylight, this.getLamp, this.getBeam, this.getColumn,
                                                            this.getObject, this.getOpening, this.handleRequest);
        }

        Kind KindOf(int type)
        {
            // A negative or too-large type gets a fresh empty Kind that is never stored, so it
            // lists and deletes nothing.
            return type >= 0 && type < this.kinds.Length ? this.kinds[type] : Kind.None();
        }

        // Gives the kind a fresh handler object, unless a batch of it is open; returns its callbacks.
        T Take<T>(TElementType type, T callbacks)
        {
            try
            {
                // Renew is skipped inside an open batch. A factory that throws is logged here and
                // leaves the kind without a handler, because Renew clears the old one first.
                this.KindOf((int)type).Renew();
            }
            catch (Exception ex)
            {
                BridgeErrors.Log("element handler of " + type, ex);
            }
            // The callbacks are returned even after a failed renew, so the core still receives its
            // pointers. Calls through them then behave as for a kind without a handler.
            return callbacks;
        }

        bool OnHandleRequest(IntPtr nativeHandler, IntPtr request, int requestId)
        {
            // Created before the try so the catch can still fail the request under the same id.
            HTTPRequestCallback cb = new HTTPRequestCallback(requestId);
            try
            {
                return this.HandleRequest(cb, new HTTPRequest(request), nativeHandler);
            }
            catch (Exception ex)
            {
                BridgeErrors.Log("element request", ex);
                cb.Fail(ex);
                // Returning true tells the core the request counts as answered, so its default
                // handling does not run after the failure answer.
                return true;
            }
        }

        // The native callbacks of one element kind, calling its current handler object.
        abstract class Kind
        {
            /// <summary>
            /// In the empty kind, the factory returns null and the other delegates are null. They
            /// are never invoked, because every path that would call them either checks the handler
            /// field first or throws through Handler before the call.
            /// </summary>
            internal static Kind None()
            {
                return new Kind<object, TElementInfo>(() => null, null, null, null, null, null);
            }

            internal abstract void Renew();

            protected abstract IEnumerable<string> DoList();

            protected abstract void DoDelete(List<string> ids);

            protected abstract string DoGet(DetailsType details, string input);

            protected abstract string DoSet(DetailsType details, string json);

            protected abstract int DoFeatures(int type);

            /// <summary>
            /// Appends ids as the handler yields them. If enumeration throws part-way, the ids
            /// already appended stay in the vector and the rest are missing, and the error is only
            /// logged.
            /// </summary>
            internal void OnList(IntPtr vector)
            {
                try
                {
                    foreach (string id in this.DoList())
                    {
                        SolveriaCommon.StringVector_Append(vector, id);
                    }
                }
                catch (Exception ex)
                {
                    BridgeErrors.Log("list elements", ex);
                }
            }

            internal void OnDelete(IntPtr vector)
            {
                try
                {
                    // All ids are read into a list first, so a failure while reading the vector
                    // deletes nothing.
                    List<string> ids = new List<string>();
                    int n = SolveriaCommon.StringVector_GetSize(vector);
                    for (int i = 0; i < n; i++)
                    {
                        ids.Add(SolveriaCommon.StringVector_Get(vector, i));
                    }
                    this.DoDelete(ids);
                }
                catch (Exception ex)
                {
                    BridgeErrors.Log("delete elements", ex);
                }
            }

            internal void OnGetInfo(DetailsType details, IntPtr slot)
            {
                try
                {
                    // The slot's incoming BSTR is only read, never freed or reused, and the slot
                    // is then overwritten with a new BSTR.
                    IntPtr input = Marshal.ReadIntPtr(slot);
                    string json = this.DoGet(details, input == IntPtr.Zero ? null : Marshal.PtrToStringBSTR(input));
                    Marshal.WriteIntPtr(slot, Marshal.StringToBSTR(json));
                }
                catch (Exception ex)
                {
                    BridgeErrors.Log("element info", ex);
                    // On failure the slot is set to NULL, even when DoGet threw after the input
                    // was read, so the input pointer is never handed back as the result.
                    Marshal.WriteIntPtr(slot, IntPtr.Zero);
                }
            }

            internal string OnSetInfo(DetailsType details, IntPtr slot)
            {
                try
                {
                    IntPtr input = Marshal.ReadIntPtr(slot);
                    // A null id from the handler becomes "", so only a failure produces null.
                    return this.DoSet(details, input == IntPtr.Zero ? null : Marshal.PtrToStringBSTR(input)) ?? "";
                }
                catch (Exception ex)
                {
                    BridgeErrors.Log("set element info", ex);
                    return null;
                }
            }

            internal int OnFeatures(int type)
            {
                try
                {
                    return this.DoFeatures(type);
                }
                catch (Exception ex)
                {
                    BridgeErrors.Log("element features", ex);
                    // Returning 0 on failure gives the same result as for a kind with no handler.
                    return 0;
                }
            }
        }

        /// <summary>
        /// A custom delegate is needed because Func and Action cannot declare ref parameters. The
        /// ref lets a handler replace the record outright.
        /// </summary>
        delegate void GetInfoCall<H, I>(H handler, DetailsType details, ref I info);

        sealed class Kind<H, I> : Kind where H : class where I : TElementInfo, new()
        {
            readonly Func<H> create;
            readonly Func<H, IEnumerable<string>> list;
            readonly Action<H, IEnumerable<string>> delete;
            readonly GetInfoCall<H, I> get;
            readonly Func<H, DetailsType, I, string> set;
            readonly Func<H, TElementType, TElementOperation> features;
            /// <summary>
            /// The current handler object. It is null before the first renew, when the factory
            /// returns null, and after a factory exception.
            /// </summary>
            H handler;
            /// <summary>
            /// True from the first SetInfo of a batch until its last; Renew leaves the handler
            /// alone while it is set.
            /// </summary>
            bool batchOpen;

            internal Kind(Func<H> create, Func<H, IEnumerable<string>> list, Action<H, IEnumerable<string>> delete, GetInfoCall<H, I> get,
                          Func<H, DetailsType, I, string> set, Func<H, TElementType, TElementOperation> features)
            {
                this.create = create;
                this.list = list;
                this.delete = delete;
                this.get = get;
                this.set = set;
                this.features = features;
            }

            /// <summary>
            /// Throws when there is no handler, which is how GetInfo and SetInfo fail (NULL to the
            /// core). List, delete and features read the field directly and quietly do nothing.
            /// </summary>
            H Handler => this.handler ?? throw new NotSupportedException("No handler for this kind of elements");

            internal override void Renew()
            {
                if (!this.batchOpen)
                {
                    // Cleared before calling the factory, so a throwing factory cannot leave the
                    // previous object in place.
                    this.handler = null;
                    this.handler = this.create();
                }
            }

            protected override IEnumerable<string> DoList()
            {
                // A kind with no handler lists an empty sequence rather than failing.
                return this.handler == null ? new string[0] : this.list(this.handler);
            }

            protected override void DoDelete(List<string> ids)
            {
                if (this.handler != null)
                {
                    this.delete(this.handler, ids);
                }
            }

            protected override string DoGet(DetailsType details, string input)
            {
                I info = new I();
                // There are three input cases. Text starting with '{' after leading whitespace,
                // e.g. "  {\"Header\":{\"Id\":\"12\"}}", is parsed as a record. Any other
                // non-empty text, e.g. "12", becomes Header.Id. Null or "" leaves a new empty
                // record.
                if (input != null && input.TrimStart().StartsWith("{"))
                {
                    JsonConvert.PopulateObject(input, info, Json);
                }
                else if (!string.IsNullOrEmpty(input))
                {
                    info.Header.Id = input;
                }
                // The handler gets the prepared record by ref. Whatever info holds afterwards is
                // serialised, with enums written as names.
                this.get(this.Handler, details, ref info);
                return JsonConvert.SerializeObject(info, Json);
            }

            protected override string DoSet(DetailsType details, string json)
            {
                I info = new I();
                // The record is built before the handler is looked up, so malformed JSON fails
                // before any batch state changes.
                if (!string.IsNullOrEmpty(json))
                {
                    JsonConvert.PopulateObject(json, info, Json);
                }
                // Taken before the batch flag is updated, so a kind without a handler throws
                // without changing batchOpen.
                H h = this.Handler;
                // Batch trace: a single item has both bits, so the flag stays false. In a batch of
                // three, item 1 (first) sets it true, item 2 (neither bit) keeps it true, item 3
                // (last) clears it, and the next Get call renews the handler. The flag is updated
                // before the handler runs, so an exception from set still advances the batch
                // state.
                this.batchOpen = !details.IsLastInBatch() && (details.IsFirstInBatch() || this.batchOpen);
                return this.set(h, details, info);
            }

            protected override int DoFeatures(int type)
            {
                // The core's int is cast to TElementType and passed on; a kind with no handler
                // reports 0.
                return this.handler == null ? 0 : (int)this.features(this.handler, (TElementType)type);
            }
        }
    }
}
