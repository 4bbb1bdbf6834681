// Part of the Revit API stand-in: ElementTransformUtils (copy between documents with new ids and the elements they
// depend on, copy/move/rotate/mirror within a document through the elements' location hooks), CopyPasteOptions and
// IDuplicateTypeNamesHandler.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum DuplicateTypeAction
    {
        Abort = 0,
        UseDestinationTypes = 1
    }

    public partial class DuplicateTypeNamesHandlerArgs
    {
        internal DuplicateTypeNamesHandlerArgs()
        {
        }
    }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public partial class CopyPasteOptions : IDisposable
    {
        private IDuplicateTypeNamesHandler handler;

        public CopyPasteOptions()
        {
        }

        public IDuplicateTypeNamesHandler GetDuplicateTypeNamesHandler() => handler;

        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Revit, where it releases the native object
        /// behind the options.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static partial class ElementTransformUtils
    {
        /// <summary>Kinds an element copy brings along when it refers to them (as Revit copies dependent types and styles).</summary>
        private static bool IsDependentKind(Element e) =>
            e is ElementType || e is Material || e is FillPatternElement || e is AppearanceAssetElement
            || e is PropertySetElement || e.GetType().Name == "Family";

        /// <summary>Copies elements into another document: new ids, dependent types/materials/patterns copied too (or mapped to
        /// the destination's ones of the same name), and every id inside the copies remapped.</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy,
            Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            if (sourceDocument == null || destinationDocument == null || elementsToCopy == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException(sourceDocument == null ? "sourceDocument"
                    : destinationDocument == null ? "destinationDocument" : "elementsToCopy");
            }
            destinationDocument.EnsureModifiable();
            var requested = new List<Element>();
            foreach (var id in elementsToCopy)
            {
                var e = sourceDocument.GetElement(id);
                if (e == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " is not in the source document.",
                        "elementsToCopy");
                }
                requested.Add(e);
            }

            // Collect the elements to bring along.
            var toCopy = new List<Element>(requested);
            var queue = new Queue<Element>(requested);
            while (queue.Count > 0)
            {
                var e = queue.Dequeue();
                foreach (var refId in ReferencedIds(e))
                {
                    var r = sourceDocument.GetElement(new ElementId(refId));
                    if (r != null && !toCopy.Contains(r) && IsDependentKind(r))
                    {
                        toCopy.Add(r);
                        queue.Enqueue(r);
                    }
                    if (r is ElementType t && t.GetType().Name == "FamilySymbol")
                    {
                        // A symbol brings its family and the family its other symbols only when asked.
                    }
                }
            }

            // Same-named kinds in the destination: types ask the handler, other dependents use the destination's.
            var map = new Dictionary<long, long>();
            var duplicates = new List<ElementId>();
            foreach (var e in toCopy)
            {
                var same = FindSameNamed(destinationDocument, e);
                if (same == null)
                {
                    continue;
                }
                if (e is ElementType)
                {
                    duplicates.Add(e.Id);
                }
                else if (!requested.Contains(e))
                {
                    map[e.Id.Value] = same.Id.Value;
                }
            }
            if (duplicates.Count > 0)
            {
                var handler = options?.GetDuplicateTypeNamesHandler();
                var action = handler?.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs())
                    ?? DuplicateTypeAction.UseDestinationTypes;
                if (action == DuplicateTypeAction.Abort)
                {
                    throw new Autodesk.Revit.Exceptions.OperationCanceledException("The copy was cancelled (duplicate type names).");
                }
                foreach (var id in duplicates)
                {
                    map[id.Value] = FindSameNamed(destinationDocument, sourceDocument.GetElement(id)).Id.Value;
                }
            }

            // Reserve the new ids, then create each copy with its state remapped (levels and views are not copied).
            var pending = new List<Element>();
            foreach (var e in toCopy)
            {
                if (!map.ContainsKey(e.Id.Value))
                {
                    map[e.Id.Value] = destinationDocument.nextId++;
                    pending.Add(e);
                }
            }
            var created = new List<Element>();
            foreach (var e in pending)
            {
                var state = (JObject)Remap(e.SaveState(), map, sourceDocument, destinationDocument);
                state["id"] = map[e.Id.Value];
                state["uniqueId"] = null;
                var copy = Element.CreateOfClass((string)state["class"], destinationDocument);
                destinationDocument.loading++;
                try
                {
                    copy.LoadState(state);
                }
                finally
                {
                    destinationDocument.loading--;
                }
                copy.uniqueId = null;
                destinationDocument.AddElement(copy, new ElementId(map[e.Id.Value]));
                created.Add(copy);
            }
            if (transform != null)
            {
                foreach (var copy in created)
                {
                    if (requested.Any(r => map.TryGetValue(r.Id.Value, out var v) && v == copy.Id.Value))
                    {
                        ApplyTransform(copy, transform);
                    }
                }
            }
            return requested.Select(r => new ElementId(map[r.Id.Value])).ToList();
        }

        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation)
        {
            var e = Require(document, elementToMove);
            document.EnsureModifiable();
            if (e.Location == null || !e.Location.Move(translation))
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The element " + elementToMove + " cannot be moved.");
            }
        }

        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle)
        {
            var e = Require(document, elementToRotate);
            document.EnsureModifiable();
            if (e.Location == null || !e.Location.Rotate(axis, angle))
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The element " + elementToRotate + " cannot be rotated.");
            }
        }

        private static Element Require(Document document, ElementId id)
        {
            if (document == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            }
            var e = document.GetElement(id);
            if (e == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " does not exist.", "elementId");
            }
            return e;
        }

        private static void ApplyTransform(Element e, Transform t)
        {
            var loc = e.Location;
            if (loc == null)
            {
                e.TransformBy(t);
                return;
            }
            if (loc is LocationPoint lp)
            {
                lp.Point = t.OfPoint(lp.Point);
                return;
            }
            if (loc is LocationCurve lc)
            {
                lc.Curve = lc.Curve.CreateTransformed(t);
                return;
            }
            e.TransformBy(t);
        }

        private static Element FindSameNamed(Document doc, Element e)
        {
            if (e == null)
            {
                return null;
            }
            var type = e.GetType();
            return doc.AllElements().FirstOrDefault(x => x.GetType() == type && x.Name == e.Name
                && (!(x is ElementType xt) || xt.FamilyName == ((ElementType)e).FamilyName));
        }

        /// <summary>Ids an element's record refers to: type id, ids in data ("...Id"/"...Ids" keys), ElementId parameters.</summary>
        internal static IEnumerable<long> ReferencedIds(Element e)
        {
            var state = e.SaveState();
            var ids = new HashSet<long>();
            var t = (long?)state["typeId"] ?? -1;
            if (t > 0)
            {
                ids.Add(t);
            }
            CollectIds(state["data"], null, ids);
            if (state["params"] is JArray ps)
            {
                foreach (var p in ps.OfType<JObject>())
                {
                    if ((string)p["storage"] == "ElementId" && p["value"] != null && p["value"].Type == JTokenType.Integer)
                    {
                        var v = (long)p["value"];
                        if (v > 0)
                        {
                            ids.Add(v);
                        }
                    }
                }
            }
            return ids;
        }

        private static bool IsIdKey(string key) =>
            key != null && (key.EndsWith("Id", StringComparison.Ordinal) || key.EndsWith("Ids", StringComparison.Ordinal)
                || key == "id" || key == "ids");

        private static void CollectIds(JToken token, string key, HashSet<long> ids)
        {
            switch (token)
            {
                case JObject o:
                    foreach (var p in o.Properties())
                    {
                        CollectIds(p.Value, p.Name, ids);
                    }
                    break;
                case JArray a:
                    foreach (var x in a)
                    {
                        CollectIds(x, key, ids);
                    }
                    break;
                case JValue v when v.Type == JTokenType.Integer && IsIdKey(key):
                    var n = (long)v;
                    if (n > 0)
                    {
                        ids.Add(n);
                    }
                    break;
            }
        }

        /// <summary>A copy of a record with every id that has a mapping replaced (keys ending in Id/Ids, typeId, ElementId params).</summary>
        private static JToken Remap(JObject state, Dictionary<long, long> map, Document source, Document destination)
        {
            var o = (JObject)state.DeepClone();
            foreach (var key in new[] { "typeId", "levelId", "ownerViewId", "groupId" })
            {
                var v = (long?)o[key] ?? -1;
                if (v > 0)
                {
                    if (map.TryGetValue(v, out var nv))
                    {
                        o[key] = nv;
                    }
                    else if (source != destination)
                    {
                        o[key] = -1;
                    }
                }
            }
            RemapToken(o["data"], null, map);
            if (o["params"] is JArray ps)
            {
                foreach (var p in ps.OfType<JObject>())
                {
                    if ((string)p["storage"] == "ElementId" && p["value"] != null && p["value"].Type == JTokenType.Integer
                        && map.TryGetValue((long)p["value"], out var nv))
                    {
                        p["value"] = nv;
                    }
                }
            }
            return o;
        }

        private static void RemapToken(JToken token, string key, Dictionary<long, long> map)
        {
            switch (token)
            {
                case JObject o:
                    foreach (var p in o.Properties().ToList())
                    {
                        if (p.Value is JValue pv && pv.Type == JTokenType.Integer && IsIdKey(p.Name)
                            && map.TryGetValue((long)pv, out var nv))
                        {
                            p.Value = nv;
                        }
                        else
                        {
                            RemapToken(p.Value, p.Name, map);
                        }
                    }
                    break;
                case JArray a:
                    for (var i = 0; i < a.Count; i++)
                    {
                        if (a[i] is JValue av && av.Type == JTokenType.Integer && IsIdKey(key) && map.TryGetValue((long)av, out var nv))
                        {
                            a[i] = nv;
                        }
                        else
                        {
                            RemapToken(a[i], key, map);
                        }
                    }
                    break;
            }
        }
    }
}
