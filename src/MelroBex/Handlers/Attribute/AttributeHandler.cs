// Managed MelroBex bridge: namespace MelroBex.Handlers.Attribute, the attribute handler (materials, objects,
// sandwiches, stories). JSON of an attribute: its info record by field name ("Id", "Name", "attributes" or null,
// "userData" = the user-data XML or null); of a list: {"<id>": record, ...}. Types, flags, return codes: Addon.cs.
namespace MelroBex.Handlers.Attribute
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using MelroBex.UserData;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public enum AttributeType
    {
        BuildingMaterial = 0,
        Object = 1,
        Sandwich = 2,
        Story = 3
    }

    [Flags]
    public enum AttributeProperty
    {
        None = 0,
        Attributes = 1,
        UserData = 2
    }

    [Flags]
    public enum LayerFlags
    {
        None = 0,
        IsLoadBearing = 1,
        IsInsulation = 2
    }

    public enum ObjectType
    {
        Door,
        Window,
        StructuralFraming,
        Generic
    }

    public interface IBuildingMaterialHandler
    {
        IEnumerable<string> ListBuildingMaterials();
        void GetBuildingMaterialInfo(ref BuildingMaterialInfo info);
        void SetBuildingMaterialInfo(BuildingMaterialInfo info);
    }

    public interface IObjectHandler
    {
        IEnumerable<string> ListObjects();
        void GetObjectInfo(ref ObjectInfo info);
        void SetObjectInfo(ObjectInfo info);
    }

    public interface ISandwichHandler
    {
        IEnumerable<string> ListSandwiches();
        void GetSandwichInfo(ref SandwichInfo info);
        void SetSandwichInfo(SandwichInfo info);
    }

    public interface IStoryHandler
    {
        IEnumerable<string> ListStories();
        void GetStoryInfo(ref StoryInfo info);
        void SetStoryInfo(StoryInfo info);
    }

    public class BuildingMaterialAttributes
    {
        public string Manufacturer;
        public string Description;
    }

    public class BuildingMaterialInfo : AttributeHandler.AttributeInfo
    {
        public BuildingMaterialAttributes attributes;
    }

    public class ObjectAttributes
    {
        public string Manufacturer;
        public string Description;
        public ObjectType ObjectType;
        public List<string> Symbols = new List<string>();
    }

    public class ObjectInfo : AttributeHandler.AttributeInfo
    {
        public ObjectAttributes attributes;
    }

    public class SandwichLayer
    {
        public string BuildingMaterial;
        public double Thickness;
        public LayerFlags Flags;
    }

    public class SandwichAttributes
    {
        public string Manufacturer;
        public string Description;
        public List<SandwichLayer> Layers = new List<SandwichLayer>();
    }

    public class SandwichInfo : AttributeHandler.AttributeInfo
    {
        public SandwichAttributes attributes;
    }

    public class StoryInfo : AttributeHandler.AttributeInfo
    {
        public double Height;
        public double Level;
    }

    // Answers the web UI's attribute requests through the four attribute handlers.
    public class AttributeHandler : IAttributeHandler
    {
        /// <summary>
        /// The six callback delegates are kept in readonly fields for the handler's lifetime. The
        /// delegates passed to native code in Register must stay reachable, or the garbage
        /// collector could collect one while the core still holds its function pointer.
        /// </summary>
        readonly SolveriaCommon.AttributeHandler_HandleAttribute handleAttribute;
        readonly SolveriaCommon.AttributeHandler_HandleSetAttribute handleSetAttribute;
        readonly SolveriaCommon.AttributeHandler_HandleAttributes handleAttributes;
        readonly SolveriaCommon.AttributeHandler_GetSupportedAttributes getSupportedAttributes;
        readonly SolveriaCommon.AttributeHandler_GetAttributeUserData getAttributeUserData;
        readonly SolveriaCommon.AttributeHandler_SetAttributeUserData setAttributeUserData;

        /// <summary>
        /// Binds each field once to its On* method, so Register always hands the core the same six
        /// delegate instances.
        /// </summary>
        public AttributeHandler()
        {
            this.handleAttribute = this.OnHandleAttribute;
            this.handleSetAttribute = this.OnHandleSetAttribute;
            this.handleAttributes = this.OnHandleAttributes;
            this.getSupportedAttributes = this.OnGetSupportedAttributes;
            this.getAttributeUserData = this.OnGetAttributeUserData;
            this.setAttributeUserData = this.OnSetAttributeUserData;
        }

        // What every attribute info has; attributes and userData are null when not asked for.
        public class AttributeInfo
        {
            public string Id;
            public string Name;
            public SolveriaUserData userData;
        }

        /// <summary>
        /// A null from any of these four getters means that attribute type is not handled.
        /// Handler&lt;T&gt; then throws UnsupportedAttributeException, which Code maps to 404, and
        /// OnGetSupportedAttributes leaves that type's bit clear.
        /// </summary>
        public virtual IBuildingMaterialHandler GetBuildingMaterialHandler() => null;
        public virtual IObjectHandler GetObjectHandler() => null;
        public virtual ISandwichHandler GetSandwichHandler() => null;
        public virtual IStoryHandler GetStoryHandler() => null;

        /// <summary>
        /// Serializes the typed info from Get with the shared element JSON settings. A part not
        /// asked for in properties stays null in the JSON rather than being left out, unless those
        /// settings say otherwise.
        /// </summary>
        public virtual void HandleAttribute(AttributeType attributeType, string attributeId, AttributeProperty properties, out JObject aTarget)
        {
            aTarget = JObject.FromObject(this.Get(attributeType, attributeId, properties, null), JsonSerializer.Create(Element.ElementHandler.Json));
        }

        /// <summary>
        /// Runs one Get per id the handler lists, so a failure on any id fails the whole call. A
        /// repeated id overwrites its earlier entry, because the JObject indexer replaces existing
        /// keys.
        /// </summary>
        public virtual void HandleAttributes(AttributeType attributeType, AttributeProperty properties, out JObject aTarget)
        {
            JsonSerializer serializer = JsonSerializer.Create(Element.ElementHandler.Json);
            aTarget = new JObject();
            foreach (string id in this.List(attributeType))
            {
                aTarget[id] = JObject.FromObject(this.Get(attributeType, id, properties, null), serializer);
            }
        }

        /// <summary>
        /// Builds an empty info of the concrete type and fills only the fields present in aData.
        /// Fields absent from the JSON keep their defaults (attributes and userData null, numbers
        /// 0).
        /// </summary>
        public virtual void HandleSetAttribute(AttributeType type, string attributeId, JObject aData)
        {
            AttributeInfo info = NewInfo(type);
            if (aData != null)
            {
                JsonConvert.PopulateObject(aData.ToString(Formatting.None), info, Element.ElementHandler.Json);
            }
            // Set after populating, so the id in the request always wins over any "Id" field in
            // the JSON body.
            info.Id = attributeId;
            this.Set(type, info);
        }

        /// <summary>
        /// Passes AttributeProperty.None with a non-null userData, so Get neither requests
        /// attributes nor replaces the caller's object. The handler fills that object, or may swap
        /// in another through the ref info. A null argument is replaced by a fresh instance first.
        /// </summary>
        public virtual void GetAttributeUserData(AttributeType type, string attributeId, ref SolveriaUserData userData)
        {
            userData = this.Get(type, attributeId, AttributeProperty.None, userData ?? new SolveriaUserData()).userData;
        }

        /// <summary>
        /// Sends the handler a partial info: only Id and userData are set, attributes stay null,
        /// and for a story Height and Level are 0.
        /// </summary>
        public virtual void SetAttributeUserData(AttributeType type, string attributeId, SolveriaUserData userData)
        {
            AttributeInfo info = NewInfo(type);
            info.Id = attributeId;
            info.userData = userData;
            this.Set(type, info);
        }

        internal void Register(IntPtr addon)
        {
            SolveriaCommon.AddonBase_RegisterAttributeHandler(addon, this.handleAttribute, this.handleSetAttribute, this.handleAttributes,
                                                              this.getSupportedAttributes, this.getAttributeUserData, this.setAttributeUserData);
        }

        /// <summary>
        /// Maps each type to its concrete info subclass, so Set's casts always match. An
        /// out-of-range int cast from the core throws a plain NotSupportedException, which Code
        /// reports as 500 rather than 404.
        /// </summary>
        static AttributeInfo NewInfo(AttributeType type)
        {
            switch (type)
            {
                case AttributeType.BuildingMaterial:
                    return new BuildingMaterialInfo();
                case AttributeType.Object:
                    return new ObjectInfo();
                case AttributeType.Sandwich:
                    return new SandwichInfo();
                case AttributeType.Story:
                    return new StoryInfo();
                default:
                    throw new NotSupportedException("Attribute type " + type);
            }
        }

        // The info of one attribute, with the parts asked for (userData: the object to fill, if given).
        AttributeInfo Get(AttributeType type, string id, AttributeProperty properties, SolveriaUserData userData)
        {
            bool attributes = (properties & AttributeProperty.Attributes) != 0;
            // A userData passed in is always used, whatever the flags. One is created only when
            // none was given and the UserData bit is set. For example, properties 3 asks for both
            // parts, properties 1 only attributes, leaving userData null.
            if (userData == null && (properties & AttributeProperty.UserData) != 0)
            {
                userData = new SolveriaUserData();
            }
            switch (type)
            {
                case AttributeType.BuildingMaterial:
                    // The info is pre-filled with the id and empty part objects for the handler to
                    // fill. It is passed by ref, so the handler may also return a different
                    // instance.
                    BuildingMaterialInfo material = new BuildingMaterialInfo { Id = id, userData = userData, attributes = attributes ? new BuildingMaterialAttributes() : null };
                    Handler(this.GetBuildingMaterialHandler()).GetBuildingMaterialInfo(ref material);
                    return material;
                case AttributeType.Object:
                    ObjectInfo obj = new ObjectInfo { Id = id, userData = userData, attributes = attributes ? new ObjectAttributes() : null };
                    Handler(this.GetObjectHandler()).GetObjectInfo(ref obj);
                    return obj;
                case AttributeType.Sandwich:
                    SandwichInfo sandwich = new SandwichInfo { Id = id, userData = userData, attributes = attributes ? new SandwichAttributes() : null };
                    Handler(this.GetSandwichHandler()).GetSandwichInfo(ref sandwich);
                    return sandwich;
                case AttributeType.Story:
                    // StoryInfo has no attributes object, so the Attributes flag has no effect for
                    // stories.
                    StoryInfo story = new StoryInfo { Id = id, userData = userData };
                    Handler(this.GetStoryHandler()).GetStoryInfo(ref story);
                    return story;
                default:
                    throw new NotSupportedException("Attribute type " + type);
            }
        }

        /// <summary>
        /// Has no default case. Both callers build info with NewInfo first, which already throws
        /// for an unknown type.
        /// </summary>
        void Set(AttributeType type, AttributeInfo info)
        {
            switch (type)
            {
                case AttributeType.BuildingMaterial:
                    Handler(this.GetBuildingMaterialHandler()).SetBuildingMaterialInfo((BuildingMaterialInfo)info);
                    break;
                case AttributeType.Object:
                    Handler(this.GetObjectHandler()).SetObjectInfo((ObjectInfo)info);
                    break;
                case AttributeType.Sandwich:
                    Handler(this.GetSandwichHandler()).SetSandwichInfo((SandwichInfo)info);
                    break;
                case AttributeType.Story:
                    Handler(this.GetStoryHandler()).SetStoryInfo((StoryInfo)info);
                    break;
            }
        }

        /// <summary>
        /// The handler is fetched before anything is enumerated, so a missing handler throws here,
        /// not during the caller's foreach.
        /// </summary>
        IEnumerable<string> List(AttributeType type)
        {
            switch (type)
            {
                case AttributeType.BuildingMaterial:
                    return Handler(this.GetBuildingMaterialHandler()).ListBuildingMaterials();
                case AttributeType.Object:
                    return Handler(this.GetObjectHandler()).ListObjects();
                case AttributeType.Sandwich:
                    return Handler(this.GetSandwichHandler()).ListSandwiches();
                case AttributeType.Story:
                    return Handler(this.GetStoryHandler()).ListStories();
                default:
                    throw new NotSupportedException("Attribute type " + type);
            }
        }

        /// <summary>
        /// Turns a missing handler into the one exception type that Code reports as 404.
        /// </summary>
        static T Handler<T>(T handler) where T : class
        {
            return handler ?? throw new UnsupportedAttributeException();
        }

        class UnsupportedAttributeException : NotSupportedException
        {
            public UnsupportedAttributeException() : base("This attribute type is not handled")
            {
            }
        }

        // Native callbacks: 0 = done, 404 = type not handled, 500 = the handler failed (the JSON then is {"error": ..}).

        static int Code(Exception ex, out string json)
        {
            // Every failing callback goes through here: the exception is logged, and its message
            // is wrapped as {"error": message} for the core.
            BridgeErrors.Log("attributes", ex);
            json = new JObject { ["error"] = BridgeErrors.Message(ex) }.ToString(Formatting.None);
            // GetBaseException walks InnerException to the innermost exception, so an
            // UnsupportedAttributeException wrapped by another exception still gives 404. Any
            // other failure gives 500.
            return ex.GetBaseException() is UnsupportedAttributeException ? 404 : 500;
        }

        int OnHandleAttribute(int type, string id, int properties, ref string json)
        {
            try
            {
                JObject target;
                this.HandleAttribute((AttributeType)type, id, (AttributeProperty)properties, out target);
                // A null target from an override is sent as "{}", so the core never receives a
                // null JSON string on success.
                json = (target ?? new JObject()).ToString(Formatting.None);
                return 0;
            }
            catch (Exception ex)
            {
                return Code(ex, out json);
            }
        }

        int OnHandleAttributes(int type, int properties, ref string json)
        {
            try
            {
                JObject target;
                this.HandleAttributes((AttributeType)type, (AttributeProperty)properties, out target);
                json = (target ?? new JObject()).ToString(Formatting.None);
                return 0;
            }
            catch (Exception ex)
            {
                return Code(ex, out json);
            }
        }

        int OnHandleSetAttribute(int type, string id, string json)
        {
            try
            {
                // A null or empty json reaches HandleSetAttribute as null, which stores an info
                // carrying only the id.
                this.HandleSetAttribute((AttributeType)type, id, string.IsNullOrEmpty(json) ? null : JObject.Parse(json));
                return 0;
            }
            catch (Exception ex)
            {
                // json is a by-value parameter here, so only the return code reaches the core from
                // this callback.
                return Code(ex, out json);
            }
        }

        int OnGetSupportedAttributes()
        {
            try
            {
                // Each handled type sets bit 1 << its enum value. For example, material and story
                // handlers only give 1 | 8 = 9.
                return (this.GetBuildingMaterialHandler() != null ? 1 << (int)AttributeType.BuildingMaterial : 0)
                    | (this.GetObjectHandler() != null ? 1 << (int)AttributeType.Object : 0)
                    | (this.GetSandwichHandler() != null ? 1 << (int)AttributeType.Sandwich : 0)
                    | (this.GetStoryHandler() != null ? 1 << (int)AttributeType.Story : 0);
            }
            catch (Exception ex)
            {
                BridgeErrors.Log("attributes", ex);
                // On failure the core is told that no attribute types are supported.
                return 0;
            }
        }

        // The slot receives a BSTR of the user-data XML (the core frees it).
        int OnGetAttributeUserData(int type, string id, IntPtr slot)
        {
            try
            {
                SolveriaUserData userData = new SolveriaUserData();
                this.GetAttributeUserData((AttributeType)type, id, ref userData);
                // Marshal.StringToBSTR allocates a new BSTR whose pointer is written into the
                // slot. A null userData from an override is sent as the XML of an empty one.
                Marshal.WriteIntPtr(slot, Marshal.StringToBSTR((userData ?? new SolveriaUserData()).ToString()));
                return 0;
            }
            catch (Exception ex)
            {
                string json;
                // The error JSON is discarded; this callback reports only its code.
                return Code(ex, out json);
            }
        }

        // The slot holds a BSTR of the user-data XML (the core frees it).
        int OnSetAttributeUserData(int type, string id, IntPtr slot)
        {
            try
            {
                // The slot holds a pointer to the BSTR. IntPtr.Zero is passed on to Set as a null
                // string rather than being read.
                IntPtr text = Marshal.ReadIntPtr(slot);
                SolveriaUserData userData = new SolveriaUserData();
                userData.Set(text == IntPtr.Zero ? null : Marshal.PtrToStringBSTR(text));
                this.SetAttributeUserData((AttributeType)type, id, userData);
                return 0;
            }
            catch (Exception ex)
            {
                string json;
                return Code(ex, out json);
            }
        }
    }
}
