// Part of the Revit API stand-in: Autodesk.Revit.DB.Element, the base of every element. Its per-class state is the
// JObject `Data` (persisted as is in the model file); subclasses override the virtual hooks below.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>What kind of change an element went through (for updater triggers).</summary>
    [Flags]
    internal enum ChangeKind
    {
        Parameter = 1,
        Geometry = 2,
        Other = 4,
        All = 7
    }

    public partial class Element : IDisposable
    {
        /// <summary>Per-class state, persisted as is.</summary>
        internal JObject Data = new JObject();

        internal string name = "";
        internal ElementId categoryId = ElementId.InvalidElementId;
        internal ElementId typeId = ElementId.InvalidElementId;
        internal ElementId levelId = ElementId.InvalidElementId;
        internal ElementId ownerViewId = ElementId.InvalidElementId;
        internal ElementId groupId = ElementId.InvalidElementId;
        internal string uniqueId;
        internal readonly List<Parameter> parameters = new List<Parameter>();
        internal readonly Dictionary<Guid, JObject> entities = new Dictionary<Guid, JObject>();

        internal Element()
        {
            Id = ElementId.InvalidElementId;
        }

        internal Element(Document document) : this()
        {
            Document = document;
        }

        public ElementId Id { get; internal set; }

        public Document Document { get; internal set; }

        public bool IsValidObject => Document != null && Document.ContainsObject(this);

        public virtual string Name
        {
            get => name ?? "";
            // Null is stored as an empty name in this stub, unlike Revit, which throws
            // ArgumentNullException when the name is set to null.
            set
            {
                Document?.EnsureModifiableFor(this);
                name = value ?? "";
                Touch(ChangeKind.Parameter);
            }
        }

        public virtual Category Category => Document?.GetCategory(categoryId);

        public ElementId LevelId => levelId ?? ElementId.InvalidElementId;

        public ElementId GroupId => groupId ?? ElementId.InvalidElementId;

        public ElementId OwnerViewId => ownerViewId ?? ElementId.InvalidElementId;

        public ElementId CreatedPhaseId
        {
            get => GetDataId("createdPhaseId");
            set
            {
                Document?.EnsureModifiableFor(this);
                Data["createdPhaseId"] = value?.Value ?? -1;
                Touch(ChangeKind.Parameter);
            }
        }

        public ElementId DemolishedPhaseId
        {
            get => GetDataId("demolishedPhaseId");
            set
            {
                Document?.EnsureModifiableFor(this);
                Data["demolishedPhaseId"] = value?.Value ?? -1;
                Touch(ChangeKind.Parameter);
            }
        }

        public virtual ElementId GetTypeId() => typeId ?? ElementId.InvalidElementId;

        public virtual ElementId ChangeTypeId(ElementId newTypeId)
        {
            Document?.EnsureModifiableFor(this);
            typeId = newTypeId ?? ElementId.InvalidElementId;
            Touch(ChangeKind.Parameter | ChangeKind.Geometry);
            return null;
        }

        // --- Geometry hooks (H4 overrides) ---

        public GeometryElement get_Geometry(Options options) => BuildGeometry(options);

        internal virtual GeometryElement BuildGeometry(Options options) => null;

        public Location Location => GetLocation();

        internal virtual Location GetLocation() => null;

        public BoundingBoxXYZ get_BoundingBox(View view) => GetBoundingBox(view);

        internal virtual BoundingBoxXYZ GetBoundingBox(View view) => null;

        /// <summary>Ids deleted together with this element (instances of a type, view-owned elements, ...).</summary>
        internal virtual IEnumerable<ElementId> GetDependentIds()
        {
            if (Document == null)
            {
                yield break;
            }
            foreach (var e in Document.AllElements())
            {
                if (e == this)
                {
                    continue;
                }
                if (e.GetTypeId() == Id || e.OwnerViewId == Id || e.GroupId == Id)
                {
                    yield return e.Id;
                }
            }
        }

        /// <summary>Called after the element was added to its document (id assigned).</summary>
        internal virtual void OnAdded()
        {
        }

        /// <summary>Called after the element state was reloaded (open, rollback); subclasses drop caches.</summary>
        internal virtual void OnStateLoaded()
        {
        }

        // --- Change tracking ---

        /// <summary>Records a modification of this element in the running transaction.</summary>
        internal void Touch(ChangeKind kind = ChangeKind.All)
        {
            Document?.NoteModified(this, kind);
        }

        public static ChangeType GetChangeTypeAny() => ChangeType.Any;

        public static ChangeType GetChangeTypeElementAddition() => ChangeType.ElementAddition;

        public static ChangeType GetChangeTypeElementDeletion() => ChangeType.ElementDeletion;

        public static ChangeType GetChangeTypeGeometry() => ChangeType.Geometry;

        // --- Parameters ---

        public ParameterSet Parameters
        {
            get
            {
                var set = new ParameterSet();
                foreach (var p in AllParameters())
                {
                    set.Insert(p);
                }
                return set;
            }
        }

        public ParameterMap ParametersMap
        {
            get
            {
                var map = new ParameterMap();
                foreach (var p in AllParameters())
                {
                    var key = p.Definition?.Name;
                    if (key != null && !map.Contains(key))
                    {
                        map.Insert(key, p);
                    }
                }
                return map;
            }
        }

        /// <summary>Stored parameters plus the ones that bound shared/project parameters add.</summary>
        internal IEnumerable<Parameter> AllParameters()
        {
            EnsureBoundParameters();
            BuiltInParameterInfo.EnsureImplicit(this);
            var list = parameters.ToList();
            foreach (var bip in ComputedParameterIds())
            {
                if (list.Any(p => p.builtIn == bip))
                {
                    continue;
                }
                var p = get_Parameter(bip);
                if (p != null)
                {
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>The built-in parameters ComputeParameter answers (listed in Parameters); H4 overrides.</summary>
        internal virtual IEnumerable<BuiltInParameter> ComputedParameterIds()
        {
            yield break;
        }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            if (parameterId == BuiltInParameter.INVALID)
            {
                return null;
            }
            var stored = parameters.FirstOrDefault(p => p.builtIn == parameterId);
            if (stored != null)
            {
                return stored;
            }
            var computed = ComputeParameter(parameterId);
            if (computed != null)
            {
                computed.owner = this;
                computed.builtIn = parameterId;
                computed.computed = true;
                return computed;
            }
            var common = CommonParameter(parameterId);
            if (common != null)
            {
                return common;
            }
            return BuiltInParameterInfo.CreateImplicit(this, parameterId);
        }

        public Parameter get_Parameter(Guid guid)
        {
            EnsureBoundParameters();
            return parameters.FirstOrDefault(p => p.guid == guid);
        }

        public Parameter LookupParameter(string name)
        {
            if (name == null)
            {
                return null;
            }
            return AllParameters().FirstOrDefault(p => p.Definition.Name == name)
                ?? BuiltInParameterInfo.LookupByName(this, name);
        }

        public IList<Parameter> GetParameters(string name)
        {
            var list = AllParameters().Where(p => p.Definition.Name == name).ToList();
            if (list.Count == 0)
            {
                var p = BuiltInParameterInfo.LookupByName(this, name);
                if (p != null)
                {
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>Parameters a built-in value gives every element (type, family, category, level...).</summary>
        internal Parameter CommonParameter(BuiltInParameter bip)
        {
            switch (bip)
            {
                case BuiltInParameter.ELEM_TYPE_PARAM:
                case BuiltInParameter.SYMBOL_ID_PARAM:
                case BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM:
                    if (this is ElementType || GetTypeId() == ElementId.InvalidElementId)
                    {
                        return null;
                    }
                    return Parameter.CreateComputed(this, bip, StorageType.ElementId, GetTypeId(), false);
                case BuiltInParameter.ELEM_FAMILY_PARAM:
                    if (this is ElementType || GetTypeId() == ElementId.InvalidElementId)
                    {
                        return null;
                    }
                    return Parameter.CreateComputed(this, bip, StorageType.ElementId, GetTypeId(), true);
                case BuiltInParameter.ELEM_CATEGORY_PARAM:
                case BuiltInParameter.ELEM_CATEGORY_PARAM_MT:
                    if (categoryId == ElementId.InvalidElementId)
                    {
                        return null;
                    }
                    return Parameter.CreateComputed(this, bip, StorageType.ElementId, categoryId, true);
                case BuiltInParameter.SYMBOL_NAME_PARAM: // = ALL_MODEL_TYPE_NAME
                    if (this is ElementType)
                    {
                        return Parameter.CreateComputed(this, bip, StorageType.String, Name, true);
                    }
                    var t = Document?.GetElement(GetTypeId());
                    return t == null ? null : Parameter.CreateComputed(this, bip, StorageType.String, t.Name, true);
                case BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM: // = ALL_MODEL_FAMILY_NAME
                    var et = this as ElementType ?? Document?.GetElement(GetTypeId()) as ElementType;
                    return et == null ? null : Parameter.CreateComputed(this, bip, StorageType.String, et.FamilyName, true);
                case BuiltInParameter.PHASE_CREATED:
                    return Data["createdPhaseId"] == null ? null
                        : Parameter.CreateComputed(this, bip, StorageType.ElementId, CreatedPhaseId, false);
                case BuiltInParameter.PHASE_DEMOLISHED:
                    return Data["demolishedPhaseId"] == null ? null
                        : Parameter.CreateComputed(this, bip, StorageType.ElementId, DemolishedPhaseId, false);
                default:
                    return null;
            }
        }

        /// <summary>Computed parameters (areas, lengths, heights...) from the element's own data; H4 overrides.</summary>
        internal virtual Parameter ComputeParameter(BuiltInParameter bip) => null;

        /// <summary>Setting a computed parameter; return true when the element took the value.</summary>
        internal virtual bool SetComputedParameter(BuiltInParameter bip, object value)
        {
            switch (bip)
            {
                case BuiltInParameter.ELEM_TYPE_PARAM:
                case BuiltInParameter.SYMBOL_ID_PARAM:
                case BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM:
                    if (value is ElementId id)
                    {
                        ChangeTypeId(id);
                        return true;
                    }
                    return false;
                case BuiltInParameter.PHASE_CREATED:
                    CreatedPhaseId = value as ElementId;
                    return true;
                case BuiltInParameter.PHASE_DEMOLISHED:
                    DemolishedPhaseId = value as ElementId;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Adds (or replaces) a stored built-in parameter; used by creators and subclasses.</summary>
        internal Parameter SetBuiltInParameter(BuiltInParameter bip, StorageType storage, object value,
            bool readOnly = false, ForgeTypeId spec = null)
        {
            var p = parameters.FirstOrDefault(x => x.builtIn == bip);
            if (p == null)
            {
                p = new Parameter(this, bip, storage);
                parameters.Add(p);
            }
            p.storage = storage;
            p.readOnly = readOnly;
            if (spec != null)
            {
                p.spec = spec;
            }
            p.value = Parameter.Normalize(storage, value);
            return p;
        }

        /// <summary>Stored value of a built-in parameter, or null.</summary>
        internal object GetStoredValue(BuiltInParameter bip)
        {
            return parameters.FirstOrDefault(x => x.builtIn == bip)?.value;
        }

        /// <summary>Makes sure the parameters of bindings in the document's BindingMap exist on this element.</summary>
        internal void EnsureBoundParameters()
        {
            var doc = Document;
            if (doc == null || categoryId == ElementId.InvalidElementId)
            {
                return;
            }
            var isType = this is ElementType;
            foreach (var entry in doc.ParameterBindings.Entries())
            {
                var binding = entry.Value as ElementBinding;
                if (binding == null || (binding is TypeBinding) != isType)
                {
                    continue;
                }
                if (!binding.Categories.ContainsId(categoryId))
                {
                    continue;
                }
                var def = entry.Key;
                var guid = (def as ExternalDefinition)?.GUID ?? (def as InternalDefinition)?.guid;
                var exists = guid.HasValue
                    ? parameters.Any(p => p.guid == guid)
                    : parameters.Any(p => p.builtIn == BuiltInParameter.INVALID && p.guid == null && p.name == def.Name);
                if (exists)
                {
                    continue;
                }
                var spec = def.GetDataType();
                var np = new Parameter(this, BuiltInParameter.INVALID, Parameter.StorageOf(spec))
                {
                    name = def.Name,
                    guid = guid,
                    spec = spec,
                    group = def.GetGroupTypeId(),
                    hasValue = false
                };
                np.value = Parameter.Normalize(np.storage, null);
                parameters.Add(np);
            }
        }

        // --- Extensible storage ---

        public Entity GetEntity(Schema schema)
        {
            if (schema == null)
            {
                throw new ArgumentNullException(nameof(schema));
            }
            if (entities.TryGetValue(schema.GUID, out var data))
            {
                return new Entity(schema, (JObject)data.DeepClone());
            }
            return new Entity();
        }

        /// <summary>
        /// This stub stores the entity whatever the schema's write access level, unlike Revit,
        /// which throws when that level does not let the calling add-in write the schema's
        /// entities.
        /// </summary>
        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid())
            {
                throw new ArgumentException("The entity is not valid.", nameof(entity));
            }
            Document?.EnsureModifiable();
            entities[entity.Schema.GUID] = (JObject)entity.Values.DeepClone();
            Touch(ChangeKind.Other);
        }

        // --- Helpers for subclasses ---

        internal ElementId GetDataId(string key)
        {
            var t = Data[key];
            return t == null || t.Type == JTokenType.Null ? ElementId.InvalidElementId : new ElementId((long)t);
        }

        internal void SetDataId(string key, ElementId id)
        {
            Data[key] = id?.Value ?? -1;
        }

        internal void SetCategory(BuiltInCategory category)
        {
            categoryId = new ElementId(category);
        }

        internal void SetCategoryId(ElementId id)
        {
            categoryId = id ?? ElementId.InvalidElementId;
        }

        internal void SetLevelId(ElementId id)
        {
            levelId = id ?? ElementId.InvalidElementId;
        }

        internal void SetOwnerViewId(ElementId id)
        {
            ownerViewId = id ?? ElementId.InvalidElementId;
        }

        internal void SetGroupId(ElementId id)
        {
            groupId = id ?? ElementId.InvalidElementId;
        }

        internal void SetTypeIdRaw(ElementId id)
        {
            typeId = id ?? ElementId.InvalidElementId;
        }

        public virtual void Dispose()
        {
        }

        public override string ToString() => GetType().FullName;
    }
}
