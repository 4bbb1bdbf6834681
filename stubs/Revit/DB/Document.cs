// Part of the Revit API stand-in: Autodesk.Revit.DB.Document, an in-memory set of elements keyed by ElementId,
// with transactions, change tracking and the JSON model file (see DocumentFile.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public partial class Document : IDisposable
    {
        internal readonly SortedDictionary<long, Element> elements = new SortedDictionary<long, Element>();
        internal long nextId = 1;
        internal bool isFamily;
        internal string title = "Project1";
        internal string pathName = "";
        internal bool isClosed;
        internal bool isModified;
        /// <summary>Set while the model is being loaded or restored: no transaction is required.</summary>
        internal int loading;

        internal Document()
        {
            ParameterBindings = new BindingMap(this);
            Settings = new DocumentSettings(this);
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; internal set; }

        public bool IsFamilyDocument => isFamily;

        public string Title => title;

        public string PathName => pathName;

        public bool IsValidObject => !isClosed;

        public bool IsModifiable => ActiveTransaction != null || runningUpdaters > 0;

        public DocumentSettings Settings { get; }

        public BindingMap ParameterBindings { get; }

        public ProjectInfo ProjectInformation => AllElements().OfType<ProjectInfo>().FirstOrDefault();

        public SiteLocation SiteLocation => AllElements().OfType<SiteLocation>().FirstOrDefault();

        public ProjectLocation ActiveProjectLocation
        {
            get
            {
                var id = activeProjectLocationId;
                var pl = id == null ? null : GetElement(id) as ProjectLocation;
                return pl ?? AllElements().OfType<ProjectLocation>().FirstOrDefault();
            }
            set => activeProjectLocationId = value?.Id;
        }

        internal ElementId activeProjectLocationId;

        /// <summary>The document's active view (set by UIDocument.ActiveView / the host); null when none.</summary>
        public View ActiveView
        {
            get
            {
                var v = activeViewId == null ? null : GetElement(activeViewId) as View;
                return v;
            }
            internal set => activeViewId = value?.Id;
        }

        // --- Elements ---

        public Element GetElement(ElementId id)
        {
            if (id == null)
            {
                return null;
            }
            lock (elements)
            {
                return elements.TryGetValue(id.Value, out var e) ? e : null;
            }
        }

        // The product also reads the model from the core's threads: the element table is read and written under a lock.
        internal IEnumerable<Element> AllElements()
        {
            lock (elements)
            {
                return elements.Values.ToList();
            }
        }

        internal bool ContainsObject(Element e) => e.Id != null && elements.TryGetValue(e.Id.Value, out var x) && ReferenceEquals(x, e);

        /// <summary>Adds a new element: assigns the next id (or keeps a given one), records the addition.</summary>
        internal T AddElement<T>(T element, ElementId forcedId = null) where T : Element
        {
            EnsureModifiable();
            long id;
            if (forcedId != null && forcedId.Value > 0 && !elements.ContainsKey(forcedId.Value))
            {
                id = forcedId.Value;
            }
            else
            {
                id = nextId;
            }
            if (id >= nextId)
            {
                nextId = id + 1;
            }
            element.Id = new ElementId(id);
            element.Document = this;
            if (element.uniqueId == null)
            {
                element.uniqueId = Guid.NewGuid().ToString() + "-" + ((int)id).ToString("x8");
            }
            lock (elements)
            {
                elements[id] = element;
            }
            NoteAdded(element);
            element.OnAdded();
            return element;
        }

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            return Delete(new List<ElementId> { elementId });
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            if (elementIds == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("elementIds");
            }
            EnsureModifiable();
            var result = new List<ElementId>();
            var queue = new Queue<ElementId>(elementIds.Where(i => i != null));
            foreach (var id in elementIds)
            {
                if (id == null || !elements.ContainsKey(id.Value))
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException(
                        "The element " + id + " does not exist in the document.", "elementIds");
                }
            }
            while (queue.Count > 0)
            {
                var id = queue.Dequeue();
                if (!elements.TryGetValue(id.Value, out var e))
                {
                    continue;
                }
                if (e is ProjectInfo || e is SiteLocation)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " cannot be deleted.", "elementIds");
                }
                foreach (var dep in e.GetDependentIds().ToList())
                {
                    if (!result.Contains(dep))
                    {
                        queue.Enqueue(dep);
                    }
                }
                lock (elements)
                {
                    elements.Remove(id.Value);
                }
                result.Add(id);
                NoteDeleted(e);
            }
            return result;
        }

        // --- Categories and parameters ---

        internal Category GetCategory(ElementId id) => Settings.Categories.GetById(id);

        /// <summary>Id of the project/shared parameter element behind a non built-in parameter.</summary>
        internal ElementId GetParameterElementId(string name, Guid? guid)
        {
            foreach (var e in AllElements().OfType<ParameterElement>())
            {
                if (guid.HasValue ? e.guid == guid : e.Name == name)
                {
                    return e.Id;
                }
            }
            return ElementId.InvalidElementId;
        }

        // --- Defaults ---

        internal readonly Dictionary<string, ElementId> defaultTypes = new Dictionary<string, ElementId>();

        public ElementId GetDefaultElementTypeId(ElementTypeGroup group)
        {
            if (defaultTypes.TryGetValue("group:" + group, out var id) && GetElement(id) != null)
            {
                return id;
            }
            var className = ElementTypeGroupInfo.ClassNameOf(group);
            var first = AllElements().OfType<ElementType>().FirstOrDefault(t => t.GetType().Name == className);
            return first?.Id ?? ElementId.InvalidElementId;
        }

        public ElementId GetDefaultFamilyTypeId(ElementId familyCategoryId)
        {
            if (familyCategoryId != null && defaultTypes.TryGetValue("cat:" + familyCategoryId.Value, out var id)
                && GetElement(id) != null)
            {
                return id;
            }
            return ElementId.InvalidElementId;
        }

        public void SetDefaultFamilyTypeId(ElementId familyCategoryId, ElementId familyTypeId)
        {
            if (familyCategoryId == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("familyCategoryId");
            }
            // Any pair of ids is stored without checking that the type belongs to the category;
            // Revit throws ArgumentException when the type is not a valid default for that
            // category.
            defaultTypes["cat:" + familyCategoryId.Value] = familyTypeId ?? ElementId.InvalidElementId;
        }

        // --- Life cycle ---

        public bool Close(bool saveModified)
        {
            // A document that is already closed returns true again here; in Revit a closed
            // Document is no longer a valid object, and calls on it throw.
            if (isClosed)
            {
                return true;
            }
            if (ActiveTransaction != null)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document has an open transaction: " + ActiveTransaction.GetName());
            }
            if (saveModified && isModified && !string.IsNullOrEmpty(pathName))
            {
                SaveToFile(pathName);
            }
            ClosingHook?.Invoke(this);
            isClosed = true;
            ClosedHook?.Invoke(this);
            return true;
        }

        /// <summary>Called before a document closes (H5 raises DocumentClosing).</summary>
        internal static Action<Document> ClosingHook;

        /// <summary>Called after a document closed (H5 removes it from the application's documents).</summary>
        internal static Action<Document> ClosedHook;

        public void SaveAs(string filepath) => SaveAs(filepath, new SaveAsOptions());

        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (string.IsNullOrEmpty(filepath))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("filepath");
            }
            if (System.IO.File.Exists(filepath) && (options == null || !options.OverwriteExistingFile))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(
                    "The file \"" + filepath + "\" already exists.");
            }
            // Unlike Revit, this stub does not refuse to save while a transaction is open, since
            // Revit throws when SaveAs is called on a modifiable document. The file written is
            // this stub's JSON model, not an RVT file.
            SaveToFile(filepath);
            pathName = filepath;
            title = System.IO.Path.GetFileNameWithoutExtension(filepath);
        }

        public void Dispose()
        {
        }

        public override string ToString() => GetType().FullName;
    }

    public partial class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    public partial class DocumentSettings
    {
        internal DocumentSettings(Document doc)
        {
            Categories = new Categories(doc);
        }

        public Categories Categories { get; }
    }
}
