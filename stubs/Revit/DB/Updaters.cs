// Part of the Revit API stand-in: dynamic model updaters (IUpdater, UpdaterId, AddInId, UpdaterData, ChangeType,
// ChangePriority, UpdaterRegistry). Registered updaters whose triggers match the changes of a transaction run inside
// it when it commits (Transaction.Commit -> Document.RunUpdaters).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only three members exist here, while Revit's ChangePriority has many more (for example
    /// priorities for MEP elements, rooms and annotations), so code naming those others cannot
    /// build against this stub.
    /// </summary>
    public enum ChangePriority
    {
        GridsLevelsReferencePlanes = 0,
        Views = 1,
        FloorsRoofsStructuralWalls = 2
    }

    public partial class AddInId : IEquatable<AddInId>, IDisposable
    {
        private readonly Guid guid;

        public AddInId(Guid val)
        {
            guid = val;
        }

        public bool Equals(AddInId other) => other != null && other.guid == guid;

        public override bool Equals(object obj) => Equals(obj as AddInId);

        public override int GetHashCode() => guid.GetHashCode();

        public void Dispose()
        {
        }
    }

    public partial class UpdaterId : IEquatable<UpdaterId>, IDisposable
    {
        private readonly AddInId addInId;
        private readonly Guid guid;

        public UpdaterId(AddInId addInId, Guid updaterGuid)
        {
            this.addInId = addInId ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("addInId");
            guid = updaterGuid;
        }

        public bool Equals(UpdaterId other) => other != null && other.guid == guid && other.addInId.Equals(addInId);

        public override bool Equals(object obj) => Equals(obj as UpdaterId);

        public override int GetHashCode() => guid.GetHashCode();

        public void Dispose()
        {
        }
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        UpdaterId GetUpdaterId();
        ChangePriority GetChangePriority();
        string GetUpdaterName();
        string GetAdditionalInformation();
    }

    /// <summary>A kind of change a trigger reacts to.</summary>
    public partial class ChangeType : IDisposable
    {
        internal enum Kind
        {
            Any,
            Addition,
            Deletion,
            Geometry
        }

        internal readonly Kind kind;

        private ChangeType(Kind kind)
        {
            this.kind = kind;
        }

        internal static ChangeType Any => new ChangeType(Kind.Any);
        internal static ChangeType ElementAddition => new ChangeType(Kind.Addition);
        internal static ChangeType ElementDeletion => new ChangeType(Kind.Deletion);
        internal static ChangeType Geometry => new ChangeType(Kind.Geometry);

        public void Dispose()
        {
        }
    }

    public partial class UpdaterData : IDisposable
    {
        private readonly Document document;
        private readonly List<ElementId> added;
        private readonly List<ElementId> modified;
        private readonly List<ElementId> deleted;

        internal UpdaterData(Document document, List<ElementId> added, List<ElementId> modified, List<ElementId> deleted)
        {
            this.document = document;
            this.added = added;
            this.modified = modified;
            this.deleted = deleted;
        }

        public Document GetDocument() => document;

        public ICollection<ElementId> GetAddedElementIds() => added.ToList();

        public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();

        public ICollection<ElementId> GetDeletedElementIds() => deleted.ToList();

        public void Dispose()
        {
        }
    }

    /// <summary>Process-wide registry of updaters and their triggers.</summary>
    public partial class UpdaterRegistry
    {
        internal sealed class Trigger
        {
            internal ElementFilter Filter;
            internal ChangeType Change;
        }

        internal sealed class Registration
        {
            internal IUpdater Updater;
            internal UpdaterId Id;
            internal Document Document;
            internal readonly List<Trigger> Triggers = new List<Trigger>();
            internal int Order;

            /// <summary>The data for a run when some trigger matches the pending changes, else null.</summary>
            internal UpdaterData Match(Document doc, ChangeSet pending)
            {
                var added = new List<ElementId>();
                var modified = new List<ElementId>();
                var deleted = new List<ElementId>();
                foreach (var t in Triggers)
                {
                    foreach (var id in pending.Added)
                    {
                        if (!added.Contains(id) && Passes(t, doc, id) && Matches(t.Change, id, pending))
                        {
                            added.Add(id);
                        }
                    }
                    foreach (var id in pending.ModifiedIds)
                    {
                        if (!modified.Contains(id) && Passes(t, doc, id) && Matches(t.Change, id, pending))
                        {
                            modified.Add(id);
                        }
                    }
                    if (t.Change.kind == ChangeType.Kind.Deletion || t.Change.kind == ChangeType.Kind.Any)
                    {
                        foreach (var id in pending.Deleted)
                        {
                            if (!deleted.Contains(id) && t.Change.kind == ChangeType.Kind.Deletion)
                            {
                                deleted.Add(id);
                            }
                        }
                    }
                }
                if (added.Count == 0 && modified.Count == 0 && deleted.Count == 0)
                {
                    return null;
                }
                return new UpdaterData(doc, added, modified, deleted);
            }

            private static bool Passes(Trigger t, Document doc, ElementId id)
            {
                var e = doc.GetElement(id);
                return e != null && (t.Filter == null || t.Filter.PassesFilter(e));
            }
        }

        private static readonly List<Registration> registrations = new List<Registration>();
        private static int order;

        internal static bool Matches(ChangeType change, ElementId id, ChangeSet changes)
        {
            switch (change.kind)
            {
                case ChangeType.Kind.Any:
                    return changes.Added.Contains(id) || changes.Modified.ContainsKey(id.Value);
                case ChangeType.Kind.Addition:
                    return changes.Added.Contains(id);
                case ChangeType.Kind.Deletion:
                    return changes.Deleted.Contains(id);
                case ChangeType.Kind.Geometry:
                    return changes.Modified.TryGetValue(id.Value, out var k) && (k & ChangeKind.Geometry) != 0;
                default:
                    return false;
            }
        }

        /// <summary>The updaters for a document, by priority then registration order.</summary>
        internal static IEnumerable<Registration> UpdatersFor(Document doc) =>
            registrations.Where(r => r.Document == null || r.Document == doc)
                .OrderBy(r => (int)r.Updater.GetChangePriority()).ThenBy(r => r.Order).ToList();

        private static Registration Find(UpdaterId id, Document doc = null) =>
            registrations.FirstOrDefault(r => r.Id.Equals(id) && (doc == null || r.Document == null || r.Document == doc));

        private static Registration Require(UpdaterId id)
        {
            var r = Find(id);
            if (r == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is not registered.", "id");
            }
            return r;
        }

        public static void RegisterUpdater(IUpdater updater, bool isOptional) => RegisterUpdater(updater, null, isOptional);

        /// <summary>
        /// The isOptional argument is ignored in this stub and no optional flag is stored, whereas
        /// Revit records whether the registered updater is optional.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, Document document, bool isOptional)
        {
            if (updater == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("updater");
            }
            var id = updater.GetUpdaterId();
            if (registrations.Any(r => r.Id.Equals(id) && r.Document == document))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(
                    "The updater " + updater.GetUpdaterName() + " is already registered.", "updater");
            }
            registrations.Add(new Registration { Updater = updater, Id = id, Document = document, Order = order++ });
        }

        public static void UnregisterUpdater(UpdaterId id)
        {
            if (registrations.RemoveAll(r => r.Id.Equals(id)) == 0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is not registered.", "id");
            }
        }

        public static bool IsUpdaterRegistered(UpdaterId id) => Find(id) != null;

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            if (filter == null || change == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException(filter == null ? "filter" : "change");
            }
            Require(id).Triggers.Add(new Trigger { Filter = filter, Change = change });
        }

        /// <summary>
        /// The isOptional argument is ignored in this stub: the call only throws when the id is not
        /// registered, whereas Revit changes the updater's optional setting.
        /// </summary>
        public static void SetIsUpdaterOptional(UpdaterId id, bool isOptional) => Require(id);
    }
}
