// Part of the Revit API stand-in: the JSON model file (.rvt .rfa .rft .rte .dwg are all read in this format) and
// the in-memory snapshots that transactions restore.
//
// { "version":1, "isFamily":bool, "title":"..", "nextId":n,
//   "elements":[ { "id":n, "class":"Wall", "name":"..", "uniqueId":"..", "category":-2000011, "typeId":n, "levelId":n,
//                  "ownerViewId":n, "groupId":n, "data":{..},
//                  "params":[ { "bip":-1001105|null, "name":"..", "guid":"..|null", "storage":"Double|Integer|String|ElementId",
//                              "value":.., "hasValue":bool, "spec":"autodesk.spec..", "group":"autodesk.parameter.group..",
//                              "readOnly":bool } ],
//                  "entities":{ "<schema guid>":{ "<field>":value } } } ],
//   "bindings":[ { "name":"..", "guid":"..|null", "spec":"..", "group":"..", "kind":"instance|type",
//                  "categories":[-2000011, ..], "visible":bool } ],
//   "subcategories":[ { "id":n, "parent":-2000151, "name":"..", "color":[r,g,b]|null, "lineWeight":n|null,
//                       "materialId":n } ],
//   "defaults":{ "group:TextNoteType":n, "cat:-2000011":n }, "activeViewId":n, "activeProjectLocationId":n,
//   "schemas":[ ..schema definitions (ExtensibleStorage)..] }
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A snapshot of a document: each element object with its serialized state, plus document-level data.</summary>
    internal sealed class DocumentState
    {
        internal readonly Dictionary<long, (Element Object, JObject State)> Elements =
            new Dictionary<long, (Element Object, JObject State)>();
        internal long NextId;
        internal JObject DocData;
    }

    public partial class Element
    {
        /// <summary>The element's record in the model file.</summary>
        internal JObject SaveState()
        {
            var o = new JObject
            {
                ["id"] = Id.Value,
                ["class"] = Data["$class"] != null && GetType() == typeof(Element) ? (string)Data["$class"] : GetType().Name,
                ["name"] = name ?? "",
                ["uniqueId"] = uniqueId,
                ["category"] = categoryId.Value,
                ["typeId"] = GetTypeIdRaw(),
                ["levelId"] = LevelId.Value,
                ["ownerViewId"] = OwnerViewId.Value,
                ["groupId"] = GroupId.Value,
                ["data"] = Data.DeepClone()
            };
            var ps = new JArray();
            foreach (var p in parameters)
            {
                ps.Add(p.Save());
            }
            o["params"] = ps;
            var ents = new JObject();
            foreach (var kv in entities)
            {
                ents[kv.Key.ToString()] = kv.Value.DeepClone();
            }
            o["entities"] = ents;
            return o;
        }

        private long GetTypeIdRaw() => (typeId ?? ElementId.InvalidElementId).Value;

        /// <summary>Replaces the element's state by a record of the model file.</summary>
        internal void LoadState(JObject o)
        {
            Id = new ElementId((long)o["id"]);
            name = (string)o["name"] ?? "";
            uniqueId = (string)o["uniqueId"];
            if (string.IsNullOrEmpty(uniqueId) && Id.Value > 0)
            {
                uniqueId = Guid.NewGuid().ToString() + "-" + ((int)Id.Value).ToString("x8");
            }
            categoryId = ReadId(o, "category");
            typeId = ReadId(o, "typeId");
            levelId = ReadId(o, "levelId");
            ownerViewId = ReadId(o, "ownerViewId");
            groupId = ReadId(o, "groupId");
            Data = o["data"] is JObject d ? (JObject)d.DeepClone() : new JObject();
            parameters.Clear();
            if (o["params"] is JArray ps)
            {
                foreach (var p in ps.OfType<JObject>())
                {
                    parameters.Add(Parameter.Load(this, p));
                }
            }
            entities.Clear();
            if (o["entities"] is JObject ents)
            {
                foreach (var prop in ents.Properties())
                {
                    if (Guid.TryParse(prop.Name, out var g) && prop.Value is JObject eo)
                    {
                        entities[g] = (JObject)eo.DeepClone();
                    }
                }
            }
            OnStateLoaded();
        }

        private static ElementId ReadId(JObject o, string key)
        {
            var t = o[key];
            return t == null || t.Type == JTokenType.Null ? ElementId.InvalidElementId : new ElementId((long)t);
        }

        /// <summary>Creates an empty element object of a stand-in class by its simple name.</summary>
        internal static Element CreateOfClass(string className, Document doc)
        {
            var type = FindElementType(className);
            Element e = null;
            if (type != null)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                var withDoc = type.GetConstructor(flags, null, new[] { typeof(Document) }, null);
                if (withDoc != null)
                {
                    e = (Element)withDoc.Invoke(new object[] { doc });
                }
                else
                {
                    var plain = type.GetConstructor(flags, null, Type.EmptyTypes, null);
                    if (plain != null)
                    {
                        e = (Element)plain.Invoke(null);
                    }
                }
            }
            if (e == null)
            {
                e = new Element();
            }
            e.Document = doc;
            return e;
        }

        private static Dictionary<string, Type> elementTypes;

        internal static Type FindElementType(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                return null;
            }
            if (elementTypes == null)
            {
                var map = new Dictionary<string, Type>();
                foreach (var t in typeof(Element).Assembly.GetTypes())
                {
                    if (!t.IsAbstract && typeof(Element).IsAssignableFrom(t))
                    {
                        // Autodesk.Revit.DB wins over sub-namespaces with the same simple name.
                        if (!map.ContainsKey(t.Name) || t.Namespace == "Autodesk.Revit.DB")
                        {
                            map[t.Name] = t;
                        }
                    }
                }
                elementTypes = map;
            }
            return elementTypes.TryGetValue(className, out var type) ? type : null;
        }
    }

    public partial class Parameter
    {
        internal JObject Save()
        {
            var o = new JObject
            {
                ["bip"] = builtIn == BuiltInParameter.INVALID ? JValue.CreateNull() : new JValue((int)builtIn),
                ["name"] = builtIn == BuiltInParameter.INVALID ? name : BuiltInParameterInfo.NameOf(builtIn),
                ["guid"] = guid.HasValue ? new JValue(guid.Value.ToString()) : JValue.CreateNull(),
                ["storage"] = storage.ToString(),
                ["value"] = ValueToken(),
                ["hasValue"] = hasValue,
                ["spec"] = spec?.TypeId,
                ["group"] = group?.TypeId,
                ["readOnly"] = readOnly
            };
            return o;
        }

        private JToken ValueToken()
        {
            switch (storage)
            {
                case StorageType.Double:
                    return new JValue((double)value);
                case StorageType.Integer:
                    return new JValue((int)value);
                case StorageType.String:
                    return new JValue((string)value);
                case StorageType.ElementId:
                    return new JValue(((ElementId)value).Value);
                default:
                    return JValue.CreateNull();
            }
        }

        internal static Parameter Load(Element owner, JObject o)
        {
            var bipToken = o["bip"];
            var bip = bipToken == null || bipToken.Type == JTokenType.Null ? BuiltInParameter.INVALID : (BuiltInParameter)(int)bipToken;
            Enum.TryParse((string)o["storage"] ?? "String", out StorageType storage);
            var p = new Parameter(owner, bip, storage)
            {
                name = (string)o["name"],
                readOnly = (bool?)o["readOnly"] ?? false,
                hasValue = (bool?)o["hasValue"] ?? true
            };
            var g = (string)o["guid"];
            if (!string.IsNullOrEmpty(g) && Guid.TryParse(g, out var guid))
            {
                p.guid = guid;
            }
            var spec = (string)o["spec"];
            if (!string.IsNullOrEmpty(spec))
            {
                p.spec = new ForgeTypeId(spec);
            }
            var group = (string)o["group"];
            if (!string.IsNullOrEmpty(group))
            {
                p.group = new ForgeTypeId(group);
            }
            var v = o["value"];
            p.value = Normalize(storage, v == null || v.Type == JTokenType.Null ? null : ((JValue)v).Value);
            return p;
        }
    }

    public partial class Document
    {
        /// <summary>Opens a model file (any extension) written by SaveToFile.</summary>
        internal static Document OpenFile(string path)
        {
            if (!File.Exists(path))
            {
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("The file \"" + path + "\" does not exist.");
            }
            JObject root;
            // Any file is parsed as JSON text. A file that Revit itself wrote is binary, so it
            // fails here with InvalidOperationException, where Revit would open it.
            try
            {
                root = JObject.Parse(File.ReadAllText(path, Encoding.UTF8));
            }
            catch (JsonException ex)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException(
                    "The file \"" + path + "\" is not a model file: " + ex.Message);
            }
            var doc = FromJson(root);
            doc.pathName = path;
            doc.title = System.IO.Path.GetFileNameWithoutExtension(path);
            return doc;
        }

        /// <summary>A document from the JSON of a model file.</summary>
        internal static Document FromJson(JObject root)
        {
            var doc = new Document
            {
                isFamily = (bool?)root["isFamily"] ?? false,
                title = (string)root["title"] ?? "Project1"
            };
            doc.loading++;
            try
            {
                Schema.LoadDefinitions(root["schemas"] as JArray);
                var state = new DocumentState { NextId = (long?)root["nextId"] ?? 1, DocData = doc.DocDataFrom(root) };
                if (root["elements"] is JArray arr)
                {
                    foreach (var eo in arr.OfType<JObject>())
                    {
                        var cls = (string)eo["class"];
                        var e = Element.CreateOfClass(cls, doc);
                        if (e.GetType() == typeof(Element) && cls != "Element")
                        {
                            var data = eo["data"] as JObject ?? new JObject();
                            data["$class"] = cls;
                            eo["data"] = data;
                        }
                        var id = (long)eo["id"];
                        state.Elements[id] = (e, eo);
                        if (id >= state.NextId)
                        {
                            state.NextId = id + 1;
                        }
                    }
                }
                doc.RestoreState(state);
                doc.EnsureStandardElements();
            }
            finally
            {
                doc.loading--;
            }
            return doc;
        }

        /// <summary>Writes the model file.</summary>
        internal void SaveToFile(string path)
        {
            var dir = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(path, ToJson().ToString(Formatting.Indented), new UTF8Encoding(false));
            isModified = false;
        }

        /// <summary>The JSON of the model file.</summary>
        internal JObject ToJson()
        {
            var root = new JObject
            {
                ["version"] = 1,
                ["isFamily"] = isFamily,
                ["title"] = title,
                ["nextId"] = nextId
            };
            var arr = new JArray();
            foreach (var e in elements.Values)
            {
                arr.Add(e.SaveState());
            }
            root["elements"] = arr;
            foreach (var prop in DocData().Properties())
            {
                root[prop.Name] = prop.Value.DeepClone();
            }
            var used = new HashSet<Guid>(elements.Values.SelectMany(e => e.entities.Keys));
            root["schemas"] = Schema.SaveDefinitions(used);
            return root;
        }

        /// <summary>Document-level data (bindings, subcategories, defaults) as JSON.</summary>
        internal JObject DocData()
        {
            var o = new JObject
            {
                ["bindings"] = ParameterBindings.Save(),
                ["subcategories"] = Settings.Categories.SaveSubcategories(),
                ["defaults"] = new JObject(defaultTypes.Select(kv => new JProperty(kv.Key, kv.Value.Value))),
                ["activeViewId"] = activeViewId?.Value ?? -1,
                ["activeProjectLocationId"] = activeProjectLocationId?.Value ?? -1
            };
            return o;
        }

        private JObject DocDataFrom(JObject root)
        {
            var o = new JObject();
            foreach (var key in new[] { "bindings", "subcategories", "defaults", "activeViewId", "activeProjectLocationId" })
            {
                if (root[key] != null)
                {
                    o[key] = root[key].DeepClone();
                }
            }
            return o;
        }

        private void LoadDocData(JObject o)
        {
            Settings.Categories.LoadSubcategories(o["subcategories"] as JArray);
            ParameterBindings.Load(o["bindings"] as JArray);
            defaultTypes.Clear();
            if (o["defaults"] is JObject defs)
            {
                foreach (var p in defs.Properties())
                {
                    defaultTypes[p.Name] = new ElementId((long)p.Value);
                }
            }
            var av = (long?)o["activeViewId"] ?? -1;
            activeViewId = av > 0 ? new ElementId(av) : null;
            var pl = (long?)o["activeProjectLocationId"] ?? -1;
            activeProjectLocationId = pl > 0 ? new ElementId(pl) : null;
        }

        internal ElementId activeViewId;

        /// <summary>Snapshot of the whole document (element objects are kept so references stay valid).</summary>
        internal DocumentState CaptureState()
        {
            var s = new DocumentState { NextId = nextId, DocData = DocData() };
            foreach (var kv in elements)
            {
                s.Elements[kv.Key] = (kv.Value, kv.Value.SaveState());
            }
            return s;
        }

        /// <summary>Brings the document back to a snapshot: the same element objects get their saved state.</summary>
        internal void RestoreState(DocumentState s)
        {
            loading++;
            try
            {
                lock (elements)
                {
                    elements.Clear();
                    foreach (var kv in s.Elements)
                    {
                        var e = kv.Value.Object;
                        e.Document = this;
                        elements[kv.Key] = e;
                    }
                }
                foreach (var kv in s.Elements)
                {
                    kv.Value.Object.LoadState(kv.Value.State);
                }
                nextId = s.NextId;
                LoadDocData(s.DocData ?? new JObject());
            }
            finally
            {
                loading--;
            }
        }

        /// <summary>Project information, site location, the internal project location and a text type exist in every project.</summary>
        internal void EnsureStandardElements()
        {
            loading++;
            try
            {
                if (!elements.Values.OfType<ProjectInfo>().Any())
                {
                    var pi = new ProjectInfo(this);
                    pi.SetCategory(BuiltInCategory.OST_ProjectInformation);
                    pi.name = "Project Information";
                    AddElement(pi);
                }
                if (!elements.Values.OfType<SiteLocation>().Any())
                {
                    var site = new SiteLocation(this);
                    site.name = "Default";
                    AddElement(site);
                }
                if (!elements.Values.OfType<ProjectLocation>().Any())
                {
                    var pl = new ProjectLocation(this);
                    pl.name = "Internal";
                    AddElement(pl);
                }
                if (!isFamily && !elements.Values.OfType<TextNoteType>().Any())
                {
                    // every Revit project has a text type
                    var tt = new TextNoteType(this);
                    tt.name = "2.5mm Arial";
                    AddElement(tt);
                }
            }
            finally
            {
                loading--;
            }
        }
    }
}
