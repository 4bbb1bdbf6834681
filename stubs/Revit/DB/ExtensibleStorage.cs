// Part of the Revit API stand-in: Autodesk.Revit.DB.ExtensibleStorage. Schemas are process-wide (Schema.Lookup);
// an Entity is a JObject of field values; Element.SetEntity stores a copy per element (persisted in the model file
// under "entities", the schema definitions under "schemas"). GetEntity without data gives an invalid Entity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>
    /// Only Public is defined here; Revit's AccessLevel also has Vendor and Application levels.
    /// </summary>
    public enum AccessLevel
    {
        Public = 1
    }

    public enum ContainerType
    {
        Simple = 0,
        Array = 1,
        Map = 2
    }

    /// <summary>The definition behind every Schema wrapper of a GUID.</summary>
    internal sealed class SchemaDefinition
    {
        internal Guid Guid;
        internal string Name = "";
        internal string Documentation = "";
        internal string VendorId = "";
        internal Guid ApplicationGuid;
        internal AccessLevel Read = AccessLevel.Public;
        internal AccessLevel Write = AccessLevel.Public;
        internal readonly List<FieldDefinition> Fields = new List<FieldDefinition>();

        internal JObject Save() => new JObject
        {
            ["guid"] = Guid.ToString(),
            ["name"] = Name,
            ["documentation"] = Documentation,
            ["vendorId"] = VendorId,
            ["applicationGuid"] = ApplicationGuid.ToString(),
            ["read"] = Read.ToString(),
            ["write"] = Write.ToString(),
            ["fields"] = new JArray(Fields.Select(f => f.Save()))
        };

        internal static SchemaDefinition Load(JObject o)
        {
            var d = new SchemaDefinition
            {
                Guid = Guid.Parse((string)o["guid"]),
                Name = (string)o["name"] ?? "",
                Documentation = (string)o["documentation"] ?? "",
                VendorId = (string)o["vendorId"] ?? ""
            };
            Guid.TryParse((string)o["applicationGuid"], out d.ApplicationGuid);
            Enum.TryParse((string)o["read"] ?? "Public", out d.Read);
            Enum.TryParse((string)o["write"] ?? "Public", out d.Write);
            if (o["fields"] is JArray fields)
            {
                foreach (var f in fields.OfType<JObject>())
                {
                    d.Fields.Add(FieldDefinition.Load(f));
                }
            }
            return d;
        }
    }

    internal sealed class FieldDefinition
    {
        internal string Name;
        internal ContainerType Container;
        internal Type ValueType;
        internal Type KeyType;
        internal string Documentation = "";
        internal ForgeTypeId Spec;

        internal JObject Save() => new JObject
        {
            ["name"] = Name,
            ["container"] = Container.ToString(),
            ["valueType"] = ValueType?.FullName,
            ["keyType"] = KeyType?.FullName,
            ["documentation"] = Documentation,
            ["spec"] = Spec?.TypeId
        };

        internal static FieldDefinition Load(JObject o)
        {
            var f = new FieldDefinition { Name = (string)o["name"], Documentation = (string)o["documentation"] ?? "" };
            Enum.TryParse((string)o["container"] ?? "Simple", out f.Container);
            f.ValueType = TypeByName((string)o["valueType"]);
            f.KeyType = TypeByName((string)o["keyType"]);
            var spec = (string)o["spec"];
            if (!string.IsNullOrEmpty(spec))
            {
                f.Spec = new ForgeTypeId(spec);
            }
            return f;
        }

        private static Type TypeByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            return Type.GetType(name) ?? typeof(ElementId).Assembly.GetType(name);
        }
    }

    public partial class Schema : IDisposable
    {
        private static readonly Dictionary<Guid, SchemaDefinition> registry = new Dictionary<Guid, SchemaDefinition>();

        internal readonly SchemaDefinition definition;

        internal Schema(SchemaDefinition definition)
        {
            this.definition = definition;
        }

        public Guid GUID => definition.Guid;

        /// <summary>The schema of that GUID in this process, or null.</summary>
        public static Schema Lookup(Guid guid) => registry.TryGetValue(guid, out var d) ? new Schema(d) : null;

        internal static void Register(SchemaDefinition d)
        {
            if (registry.ContainsKey(d.Guid))
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException(
                    "A schema with the GUID " + d.Guid + " already exists.");
            }
            registry[d.Guid] = d;
        }

        /// <summary>Schemas of a model file: registered when not known yet in this process.</summary>
        internal static void LoadDefinitions(JArray arr)
        {
            if (arr == null)
            {
                return;
            }
            foreach (var o in arr.OfType<JObject>())
            {
                var d = SchemaDefinition.Load(o);
                if (!registry.ContainsKey(d.Guid))
                {
                    registry[d.Guid] = d;
                }
            }
        }

        internal static JArray SaveDefinitions(ICollection<Guid> used)
        {
            var arr = new JArray();
            foreach (var g in used)
            {
                if (registry.TryGetValue(g, out var d))
                {
                    arr.Add(d.Save());
                }
            }
            return arr;
        }

        public override bool Equals(object obj) => obj is Schema s && s.GUID == GUID;

        public override int GetHashCode() => GUID.GetHashCode();

        public void Dispose()
        {
        }
    }

    public partial class SchemaBuilder : IDisposable
    {
        private readonly SchemaDefinition definition;

        public SchemaBuilder(Guid guid)
        {
            if (guid == Guid.Empty)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The GUID is empty.", "guid");
            }
            definition = new SchemaDefinition { Guid = guid };
        }

        public SchemaBuilder SetSchemaName(string schemaName)
        {
            if (!AcceptableName(schemaName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The schema name \"" + schemaName + "\" is not acceptable.", "schemaName");
            }
            definition.Name = schemaName;
            return this;
        }

        public SchemaBuilder SetReadAccessLevel(AccessLevel readAccessLevel)
        {
            definition.Read = readAccessLevel;
            return this;
        }

        public SchemaBuilder SetWriteAccessLevel(AccessLevel writeAccessLevel)
        {
            definition.Write = writeAccessLevel;
            return this;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => Add(fieldName, ContainerType.Simple, fieldType, null);

        /// <summary>
        /// Any Type is taken as the value type here; Revit's AddSimpleField throws for a type that
        /// extensible storage does not support (it supports types such as int, double, bool,
        /// string, Guid, ElementId, XYZ, UV and Entity).
        /// </summary>
        private FieldBuilder Add(string name, ContainerType container, Type valueType, Type keyType)
        {
            if (!AcceptableName(name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The field name \"" + name + "\" is not acceptable.", "fieldName");
            }
            if (definition.Fields.Any(f => f.Name == name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The field \"" + name + "\" already exists.", "fieldName");
            }
            var f = new FieldDefinition { Name = name, Container = container, ValueType = valueType, KeyType = keyType };
            definition.Fields.Add(f);
            // The returned builder holds no reference to the new field, so nothing done through it
            // reaches the definition; in Revit the FieldBuilder is how a field gets its
            // documentation and spec.
            return new FieldBuilder();
        }

        /// <summary>
        /// Only a missing name stops Finish here; Revit also refuses to finish a schema whose
        /// floating-point, XYZ or UV fields have no spec.
        /// </summary>
        public Schema Finish()
        {
            if (string.IsNullOrEmpty(definition.Name))
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The schema has no name.");
            }
            var existing = Schema.Lookup(definition.Guid);
            if (existing != null)
            {
                return existing;
            }
            Schema.Register(definition);
            return new Schema(definition);
        }

        /// <summary>Letters, digits and underscores, starting with a letter or underscore (as Revit requires).</summary>
        public static bool AcceptableName(string name)
        {
            if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_'))
            {
                return false;
            }
            return name.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        public void Dispose()
        {
        }
    }

    public partial class FieldBuilder : IDisposable
    {
        internal FieldBuilder()
        {
        }

        public void Dispose()
        {
        }
    }

    public partial class Entity : IDisposable
    {
        internal readonly JObject Values;

        /// <summary>An invalid entity (what GetEntity gives for an element without data).</summary>
        public Entity()
        {
            Values = new JObject();
        }

        public Entity(Schema schema)
        {
            Schema = schema ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("schema");
            Values = new JObject();
        }

        internal Entity(Schema schema, JObject values)
        {
            Schema = schema;
            Values = values;
        }

        public Schema Schema { get; }

        public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;

        public bool IsValid() => Schema != null;

        private FieldDefinition FieldOf(string name)
        {
            if (!IsValid())
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The entity is not valid.");
            }
            var f = Schema.definition.Fields.FirstOrDefault(x => x.Name == name);
            if (f == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The schema has no field \"" + name + "\".", "fieldName");
            }
            return f;
        }

        public FieldType Get<FieldType>(string fieldName) => Get<FieldType>(FieldOf(fieldName));

        /// <summary>As Revit: the type argument must be the field's type (or IList/IDictionary of it for containers).</summary>
        private static void CheckType(Type given, FieldDefinition f)
        {
            Type expected;
            switch (f.Container)
            {
                case ContainerType.Array:
                    expected = typeof(IList<>).MakeGenericType(f.ValueType);
                    break;
                case ContainerType.Map:
                    expected = typeof(IDictionary<,>).MakeGenericType(f.KeyType, f.ValueType);
                    break;
                default:
                    expected = f.ValueType;
                    break;
            }
            if (expected != null && !expected.IsAssignableFrom(given) && given != expected)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException(
                    "The field \"" + f.Name + "\" is of type " + expected.Name + ", not " + given.Name + ".");
            }
        }

        private FieldType Get<FieldType>(FieldDefinition f)
        {
            CheckType(typeof(FieldType), f);
            var token = Values[f.Name];
            return (FieldType)FromToken(typeof(FieldType), token, f);
        }

        public void Set<FieldType>(string fieldName, FieldType value) => Set(FieldOf(fieldName), value);

        private void Set<FieldType>(FieldDefinition f, FieldType value)
        {
            CheckType(typeof(FieldType), f);
            Values[f.Name] = ToToken(value);
        }

        private static JToken ToToken(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case string s:
                    return new JValue(s);
                case ElementId id:
                    return new JValue(id.Value);
                case Guid g:
                    return new JValue(g.ToString());
                case XYZ p:
                    return new JArray(p.X, p.Y, p.Z);
                case UV uv:
                    return new JArray(uv.U, uv.V);
                case Entity e:
                    return new JObject { ["$schema"] = e.SchemaGUID.ToString(), ["values"] = e.Values.DeepClone() };
                case IDictionary dict:
                    var o = new JObject();
                    foreach (DictionaryEntry kv in dict)
                    {
                        o[KeyString(kv.Key)] = ToToken(kv.Value);
                    }
                    return o;
                case IEnumerable list:
                    var a = new JArray();
                    foreach (var x in list)
                    {
                        a.Add(ToToken(x));
                    }
                    return a;
                case bool b:
                    return new JValue(b);
                case IConvertible c:
                    return new JValue(c);
                default:
                    return new JValue(value.ToString());
            }
        }

        private static string KeyString(object key)
        {
            switch (key)
            {
                case ElementId id:
                    return id.Value.ToString(CultureInfo.InvariantCulture);
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return key?.ToString() ?? "";
            }
        }

        private static object FromToken(Type type, JToken token, FieldDefinition f)
        {
            var missing = token == null || token.Type == JTokenType.Null;
            if (type == typeof(string))
            {
                return missing ? "" : (string)token;
            }
            if (type == typeof(ElementId))
            {
                return missing ? ElementId.InvalidElementId : new ElementId((long)token);
            }
            if (type == typeof(Guid))
            {
                return missing ? Guid.Empty : Guid.Parse((string)token);
            }
            if (type == typeof(XYZ))
            {
                return missing ? XYZ.Zero : new XYZ((double)token[0], (double)token[1], (double)token[2]);
            }
            if (type == typeof(UV))
            {
                return missing ? new UV(0, 0) : new UV((double)token[0], (double)token[1]);
            }
            if (type == typeof(Entity))
            {
                if (missing || !(token is JObject eo))
                {
                    return new Entity();
                }
                var schema = Schema.Lookup(Guid.Parse((string)eo["$schema"]));
                return schema == null ? new Entity() : new Entity(schema, (JObject)eo["values"].DeepClone());
            }
            if (type.IsGenericType)
            {
                var def = type.GetGenericTypeDefinition();
                var args = type.GetGenericArguments();
                if (args.Length == 1 && (def == typeof(IList<>) || def == typeof(List<>) || def == typeof(ICollection<>) || def == typeof(IEnumerable<>)))
                {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(args[0]));
                    if (!missing && token is JArray arr)
                    {
                        foreach (var x in arr)
                        {
                            list.Add(FromToken(args[0], x, f));
                        }
                    }
                    return list;
                }
                if (args.Length == 2 && (def == typeof(IDictionary<,>) || def == typeof(Dictionary<,>)))
                {
                    var dict = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
                    if (!missing && token is JObject o)
                    {
                        foreach (var p in o.Properties())
                        {
                            dict[FromToken(args[0], new JValue(p.Name), f)] = FromToken(args[1], p.Value, f);
                        }
                    }
                    return dict;
                }
            }
            if (missing)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(bool))
            {
                return token.Type == JTokenType.Boolean ? (bool)token : (long)token != 0;
            }
            if (type == typeof(ElementId))
            {
                return new ElementId(long.Parse((string)token, CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(((JValue)token).Value, type, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
        }
    }
}
