// Part of the Revit API stand-in: Autodesk.Revit.DB.Events, the event arguments of document events
// (opened, created, closing, closed, changed) and the UndoOperation of DocumentChanged.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Events
{
    public enum UndoOperation
    {
        TransactionCommitted = 0,
        TransactionUndone = 1,
        TransactionRedone = 2
    }

    public partial class RevitAPIEventArgs : EventArgs, IDisposable
    {
        /// <summary>
        /// Dispose does nothing here, so the arguments stay usable after it; in Revit a disposed
        /// API object is no longer valid and using it throws.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public partial class RevitAPIPreEventArgs : RevitAPIEventArgs
    {
    }

    public partial class RevitAPIPostEventArgs : RevitAPIEventArgs
    {
    }

    public partial class RevitAPIPreDocEventArgs : RevitAPIPreEventArgs
    {
        internal RevitAPIPreDocEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public partial class RevitAPIPostDocEventArgs : RevitAPIPostEventArgs
    {
        internal RevitAPIPostDocEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public partial class RevitAPISingleEventArgs : RevitAPIEventArgs
    {
    }

    public partial class DocumentOpenedEventArgs : RevitAPIPostDocEventArgs
    {
        internal DocumentOpenedEventArgs(Document document) : base(document)
        {
        }
    }

    public partial class DocumentCreatedEventArgs : RevitAPIPostDocEventArgs
    {
        internal DocumentCreatedEventArgs(Document document) : base(document)
        {
        }
    }

    public partial class DocumentClosingEventArgs : RevitAPIPreDocEventArgs
    {
        internal DocumentClosingEventArgs(Document document) : base(document)
        {
            DocumentId = document?.GetHashCode() ?? 0;
        }

        public int DocumentId { get; }
    }

    public partial class DocumentClosedEventArgs : RevitAPIPostEventArgs
    {
        internal DocumentClosedEventArgs(Document document)
        {
            DocumentId = document?.GetHashCode() ?? 0;
        }

        public int DocumentId { get; }
    }

    public partial class ApplicationInitializedEventArgs : RevitAPISingleEventArgs
    {
        internal ApplicationInitializedEventArgs()
        {
        }
    }

    /// <summary>What a committed transaction changed.</summary>
    public partial class DocumentChangedEventArgs : RevitAPISingleEventArgs
    {
        private readonly Document document;
        private readonly List<string> names;
        private readonly List<ElementId> added;
        private readonly List<ElementId> modified;
        private readonly List<ElementId> deleted;

        internal DocumentChangedEventArgs(Document document, IList<string> names, IList<ElementId> added,
            IList<ElementId> modified, IList<ElementId> deleted, UndoOperation operation)
        {
            this.document = document;
            this.names = names.ToList();
            this.added = added.ToList();
            this.modified = modified.ToList();
            this.deleted = deleted.ToList();
            Operation = operation;
        }

        public UndoOperation Operation { get; }

        public Document GetDocument() => document;

        public IList<string> GetTransactionNames() => names.ToList();

        public ICollection<ElementId> GetAddedElementIds() => added.ToList();

        public ICollection<ElementId> GetAddedElementIds(ElementFilter filter) => Filter(added, filter);

        public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();

        public ICollection<ElementId> GetModifiedElementIds(ElementFilter filter) => Filter(modified, filter);

        public ICollection<ElementId> GetDeletedElementIds() => deleted.ToList();

        private ICollection<ElementId> Filter(List<ElementId> ids, ElementFilter filter)
        {
            if (filter == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("filter");
            }
            return ids.Where(id =>
            {
                var e = document.GetElement(id);
                return e != null && filter.PassesFilter(e);
            }).ToList();
        }
    }
}
