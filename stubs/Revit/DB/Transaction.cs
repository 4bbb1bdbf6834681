// Part of the Revit API stand-in: Transaction, SubTransaction, TransactionStatus, the change tracking of a Document,
// the updater rounds on commit and DocumentChanged.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only the four states shown exist here. Revit's TransactionStatus also has Pending, Error and
    /// Proceed, and no method in this stub returns them.
    /// </summary>
    public enum TransactionStatus
    {
        Uninitialized = 0,
        Started = 1,
        RolledBack = 2,
        Committed = 3
    }

    /// <summary>Added / modified / deleted ids recorded while a transaction runs.</summary>
    internal sealed class ChangeSet
    {
        internal readonly List<ElementId> Added = new List<ElementId>();
        internal readonly Dictionary<long, ChangeKind> Modified = new Dictionary<long, ChangeKind>();
        internal readonly List<ElementId> Deleted = new List<ElementId>();

        internal bool IsEmpty => Added.Count == 0 && Modified.Count == 0 && Deleted.Count == 0;

        internal void NoteAdded(ElementId id)
        {
            Deleted.Remove(id);
            if (!Added.Contains(id))
            {
                Added.Add(id);
            }
        }

        internal void NoteModified(ElementId id, ChangeKind kind)
        {
            if (Added.Contains(id))
            {
                return;
            }
            Modified.TryGetValue(id.Value, out var old);
            Modified[id.Value] = old | kind;
        }

        internal void NoteDeleted(ElementId id)
        {
            Modified.Remove(id.Value);
            if (Added.Remove(id))
            {
                return;
            }
            if (!Deleted.Contains(id))
            {
                Deleted.Add(id);
            }
        }

        internal ChangeSet Clone()
        {
            var c = new ChangeSet();
            c.Added.AddRange(Added);
            foreach (var kv in Modified)
            {
                c.Modified[kv.Key] = kv.Value;
            }
            c.Deleted.AddRange(Deleted);
            return c;
        }

        internal IList<ElementId> ModifiedIds => Modified.Keys.Select(k => new ElementId(k)).ToList();
    }

    public partial class Document
    {
        internal Transaction ActiveTransaction;
        internal readonly Stack<SubTransaction> subTransactions = new Stack<SubTransaction>();
        internal ChangeSet txChanges;
        internal ChangeSet roundChanges;
        internal int runningUpdaters;

        /// <summary>Throws as Revit does when the model is changed outside a transaction.</summary>
        internal void EnsureModifiable()
        {
            if (loading > 0)
            {
                return;
            }
            if (isClosed)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is closed.");
            }
            if (!IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException(
                    "Attempt to modify the model outside of transaction.");
            }
        }

        /// <summary>EnsureModifiable for a change of an element that belongs to this document (not for loose objects).</summary>
        internal void EnsureModifiableFor(Element e)
        {
            if (e.Id != null && elements.TryGetValue(e.Id.Value, out var x) && ReferenceEquals(x, e))
            {
                EnsureModifiable();
            }
        }

        internal void NoteAdded(Element e)
        {
            if (loading > 0)
            {
                return;
            }
            txChanges?.NoteAdded(e.Id);
            roundChanges?.NoteAdded(e.Id);
        }

        internal void NoteModified(Element e, ChangeKind kind)
        {
            if (loading > 0 || e.Id == null || !elements.ContainsKey(e.Id.Value))
            {
                return;
            }
            EnsureModifiable();
            txChanges?.NoteModified(e.Id, kind);
            roundChanges?.NoteModified(e.Id, kind);
        }

        internal void NoteDeleted(Element e)
        {
            if (loading > 0)
            {
                return;
            }
            txChanges?.NoteDeleted(e.Id);
            roundChanges?.NoteDeleted(e.Id);
        }

        // --- Transaction plumbing used by Transaction / SubTransaction ---

        internal void BeginTransaction(Transaction t)
        {
            if (isClosed)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is closed.");
            }
            if (ActiveTransaction != null)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException(
                    "Starting a new transaction is not permitted: another transaction is open.");
            }
            ActiveTransaction = t;
            txChanges = new ChangeSet();
            roundChanges = new ChangeSet();
        }

        internal void EndTransaction()
        {
            ActiveTransaction = null;
            subTransactions.Clear();
            txChanges = null;
            roundChanges = null;
        }

        /// <summary>Runs the updaters whose triggers match the pending changes, round after round (bounded).</summary>
        internal void RunUpdaters()
        {
            const int maxRounds = 10;
            for (var round = 0; round < maxRounds; round++)
            {
                var pending = roundChanges;
                if (pending == null || pending.IsEmpty)
                {
                    return;
                }
                roundChanges = new ChangeSet();
                var ran = false;
                foreach (var reg in UpdaterRegistry.UpdatersFor(this))
                {
                    var data = reg.Match(this, pending);
                    if (data == null)
                    {
                        continue;
                    }
                    ran = true;
                    runningUpdaters++;
                    try
                    {
                        reg.Updater.Execute(data);
                    }
                    finally
                    {
                        runningUpdaters--;
                    }
                }
                if (!ran)
                {
                    roundChanges = new ChangeSet();
                    return;
                }
            }
            roundChanges = new ChangeSet();
        }

        internal void RaiseDocumentChanged(IList<string> names, ChangeSet changes, UndoOperation operation)
        {
            var args = new DocumentChangedEventArgs(this, names, changes.Added.ToList(), changes.ModifiedIds,
                changes.Deleted.ToList(), operation);
            Application?.RaiseDocumentChanged(args);
        }
    }

    public partial class Transaction : IDisposable
    {
        private readonly Document document;
        private string name;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions failureOptions = new FailureHandlingOptions();
        private DocumentState before;

        public Transaction(Document document)
        {
            this.document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            name = "";
        }

        public Transaction(Document document, string name) : this(document)
        {
            this.name = name ?? "";
        }

        public string GetName() => name;

        public bool HasStarted() => status == TransactionStatus.Started;

        public FailureHandlingOptions GetFailureHandlingOptions() => failureOptions;

        public void SetFailureHandlingOptions(FailureHandlingOptions options)
        {
            failureOptions = options ?? new FailureHandlingOptions();
        }

        public TransactionStatus Start() => Start(name);

        public TransactionStatus Start(string transactionName)
        {
            if (status == TransactionStatus.Started)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            }
            if (string.IsNullOrEmpty(transactionName))
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has no name.");
            }
            name = transactionName;
            document.BeginTransaction(this);
            before = document.CaptureState();
            status = TransactionStatus.Started;
            return status;
        }

        public TransactionStatus Commit() => Commit(failureOptions);

        /// <summary>
        /// The options argument is never read, and this Commit ends only in Committed or in an
        /// exception. In Revit, the FailureHandlingOptions given here steer how failures posted
        /// during the commit are processed.
        /// </summary>
        public TransactionStatus Commit(FailureHandlingOptions options)
        {
            if (status != TransactionStatus.Started)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            }
            try
            {
                document.RunUpdaters();
            }
            catch
            {
                RollBackInternal();
                throw;
            }
            var changes = document.txChanges ?? new ChangeSet();
            document.EndTransaction();
            status = TransactionStatus.Committed;
            if (!changes.IsEmpty)
            {
                document.isModified = true;
                document.RaiseDocumentChanged(new List<string> { name }, changes, UndoOperation.TransactionCommitted);
            }
            return status;
        }

        public TransactionStatus RollBack() => RollBack(failureOptions);

        /// <summary>
        /// The options argument is not read. Revit applies the given FailureHandlingOptions to the
        /// rollback.
        /// </summary>
        public TransactionStatus RollBack(FailureHandlingOptions options)
        {
            if (status != TransactionStatus.Started)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            }
            RollBackInternal();
            return status;
        }

        private void RollBackInternal()
        {
            document.RestoreState(before);
            document.EndTransaction();
            status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
            {
                RollBackInternal();
            }
        }
    }

    public partial class SubTransaction : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private DocumentState before;
        private ChangeSet txBefore;
        private ChangeSet roundBefore;

        public SubTransaction(Document document)
        {
            this.document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
        }

        public TransactionStatus Start()
        {
            if (document.ActiveTransaction == null)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException(
                    "A sub-transaction can only be started inside an open transaction.");
            }
            if (status == TransactionStatus.Started)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The sub-transaction has already been started.");
            }
            before = document.CaptureState();
            txBefore = document.txChanges?.Clone();
            roundBefore = document.roundChanges?.Clone();
            document.subTransactions.Push(this);
            status = TransactionStatus.Started;
            return status;
        }

        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The sub-transaction has not been started.");
            }
            Pop();
            status = TransactionStatus.Committed;
            return status;
        }

        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The sub-transaction has not been started.");
            }
            document.RestoreState(before);
            document.txChanges = txBefore;
            document.roundChanges = roundBefore;
            Pop();
            status = TransactionStatus.RolledBack;
            return status;
        }

        private void Pop()
        {
            if (document.subTransactions.Count > 0 && document.subTransactions.Peek() == this)
            {
                document.subTransactions.Pop();
            }
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started && document.ActiveTransaction != null)
            {
                RollBack();
            }
        }
    }
}
