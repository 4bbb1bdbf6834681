/*
 * Lets code on any thread run against the Revit API by queuing work items and draining them in
 * Revit's ExternalEvent callback on the main thread. RevitTask records completion and any
 * exception under a lock on itself and wakes waiting threads with Monitor.PulseAll; VoidTask and
 * JsonTask wrap a delegate with no result or a JObject result. RevitEvent is a singleton created
 * by Initialize; its static Raise methods enqueue a task and raise the external event, or run it
 * at once when the caller is already on the main thread inside an event context counted by
 * ProcessingEventLevel. Shutdown aborts queued tasks and refuses new ones.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using System;
using Newtonsoft.Json.Linq;

namespace Solveria.Common
{
    public abstract class RevitTask
    {
        /// <summary>
        /// Exception thrown by Execute, or a cancellation set by Abort; rethrown to the waiter by
        /// WaitCompleted.
        /// </summary>
        Exception exception;
        public bool Completed { get; private set; }

        public abstract void Execute(UIApplication app);

        /// <summary>
        /// Marks a still-pending task complete with a cancellation exception so a thread in
        /// WaitCompleted wakes and throws instead of blocking forever.
        /// </summary>
        public void Abort()
        {
            lock (this)
            {
                if (Completed)
                {
                    // Already done, nothing to abort
                    return;
                }

                Completed = true;
                exception = new TaskCanceledException("Task is aborted due to exit");
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Exceptions from Execute are stored, not thrown into Revit's callback; Completed is set
        /// and waiters woken only after Execute has returned.
        /// </summary>
        public void Perform(UIApplication app)
        {
            try
            {
                Execute(app);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            lock (this)
            {
                Completed = true;
                Monitor.PulseAll(this);
            }
        }

        public void WaitCompleted()
        {
            // The main thread cannot block here, because queued tasks only run on that same thread
            // when Revit calls Execute; a task that already finished inline is allowed through.
            if (RevitEvent.IsMainThread() && !Completed)
            {
                throw new SynchronizationLockException(
                    "Main UI thread can't wait for asynchronous event");
            }

            lock (this)
            {
                while (!Completed)
                {
                    Monitor.Wait(this);
                }
            }
            // A stored exception, including the cancellation from Abort, is rethrown wrapped so
            // the caller sees the failure.
            if (exception != null)
            {
                throw new Exception("Task failed", exception);
            }
        }
    }

    class VoidTask : RevitTask
    {
        readonly Action<UIApplication> voidHandler;

        public VoidTask(Action<UIApplication> handler)
        {
            voidHandler = handler;
        }

        public override void Execute(UIApplication app)
        {
            voidHandler(app);
        }
    }

    class JsonTask : RevitTask
    {
        readonly Func<UIApplication, JObject> attributesAction;
        /// <summary>
        /// Filled by Execute and read by the caller only after WaitCompleted returns.
        /// </summary>
        public JObject result;

        public JsonTask(Func<UIApplication, JObject> attributesAction)
        {
            this.attributesAction = attributesAction;
        }

        public override void Execute(UIApplication app)
        {
            result = attributesAction(app);
        }
    }

    public class RevitEvent : IExternalEventHandler
    {
        private readonly ExternalEvent ExternalEvent;
        private static RevitEvent self;
        /// <summary>
        /// Throws until Initialize has created the single instance.
        /// </summary>
        public static RevitEvent Self
        {
            get 
            {
                if (self == null) throw new Exception("Revit event not initialized");
                return self;
            }
        }

        readonly Queue<RevitTask> revitTasks
          = new Queue<RevitTask>();
        public bool IsShutdown { get; private set; }

        /// <summary>
        /// Last UIApplication passed to Execute or StartEventContext; inline tasks run against it.
        /// </summary>
        public static UIApplication App { get; set; }

        /// <summary>
        /// Event processing level. Non-zero for main thread when inside event context
        /// </summary>
        private static int ProcessingEventLevel { get; set; }

        private RevitEvent() 
        {
            ExternalEvent = ExternalEvent.Create(this);
        }

        public static void Initialize()
        {
            if (self != null)
            {
                throw new Exception("RevitEvent already initialized");
            }
            self = new RevitEvent();
        }

        /// <summary>
        /// Any thread with a SynchronizationContext is treated as the main UI thread.
        /// </summary>
        public static bool IsMainThread()
        {
            return SynchronizationContext.Current != null;
        }

        static void PerformRevitTask(RevitTask t)
        {
            Self.DoPerformTask(t);
        }

        void DoPerformTask(RevitTask t)
        {
            // Inline execution is used only on the main thread inside an event context; every
            // other call queues the task and asks Revit to call Execute later.
            if (IsMainThread() &&
                ProcessingEventLevel > 0)
            {
                // Already in Execute context, can perform
                // directly without external event trick
                t.Perform(App);
            }
            else
            {
                lock (this)
                {
                    if (IsShutdown)
                    {
                        throw new ThreadStateException(
                          "Revit event queue is already shutdowned");
                    }

                    revitTasks.Enqueue(t);
                }
                try
                {
                    ExternalEvent.Raise();
                }
                catch
                {
                    // Revit environment is already disposed
                }
            }
        }

        /// <summary>
        /// Fire and forget: the caller does not wait, and any exception from the handler stays
        /// stored in the task and is never surfaced.
        /// </summary>
        public static void Raise(Action<UIApplication> handler)
        {
            RevitTask task = new VoidTask(handler);
            PerformRevitTask(task);
        }

        /// <summary>
        /// Blocks until the handler has run; called from the main thread outside an event context,
        /// WaitCompleted throws while the task stays queued and still runs later.
        /// </summary>
        public static void RaiseSync(Action<UIApplication> handler)
        {
            RevitTask t = new VoidTask(handler);
            PerformRevitTask(t);
            t.WaitCompleted();
        }

        /// <summary>
        /// Same flow as RaiseSync, but hands back the JObject produced by the handler.
        /// </summary>
        public static void Raise(Func<UIApplication, JObject> handler, out JObject aOut)
        {
            JsonTask task = new JsonTask(handler);
            PerformRevitTask(task);
            task.WaitCompleted();
            aOut = task.result;
        }

        public void Shutdown()
        {
            // Under the same lock as enqueueing, so no task can slip in between the abort and the
            // IsShutdown flag.
            lock (this)
            {
                // Abort all pending tasks
                foreach (var t in revitTasks)
                {
                    t.Abort();
                }

                revitTasks.Clear();

                // Don't allow any new tasks
                IsShutdown = true;
            }
        }

        public void Execute(UIApplication app)
        {
            App = app;
            // Raising the level lets tasks that themselves call Raise on this thread run inline
            // instead of being queued behind the current one.
            ProcessingEventLevel++;
            while (true)
            {
                RevitTask t;
                // The lock covers only the dequeue, so Perform runs without holding the queue lock
                // and other threads can keep enqueueing; tasks added meanwhile are drained by this
                // same loop.
                lock (this)
                {
                    if (revitTasks.Count == 0)
                    {
                        ProcessingEventLevel--;
                        return;
                    }
                    t = revitTasks.Dequeue();
                }
                t.Perform(app);
            }
        }

        /// <summary>
        /// Mark thread as external for Revit API. Any operation
        /// which requires Revit state change must be performed
        /// using RevitEvents or RaiseSync.
        /// </summary>
        public static IDisposable StartEventContext(UIApplication app)
        {
            // The returned object must be disposed to lower ProcessingEventLevel again; otherwise
            // later calls on this thread keep running inline.
            App = app;
            ProcessingEventLevel++;
            return new EventContext();
        }

        /// <summary>
        /// Utility class for processing event context
        /// </summary>
        private class EventContext : IDisposable
        {
            public void Dispose()
            {
                ProcessingEventLevel--;
            }
        }

        public string GetName()
        {
            // Name Revit reports for this external event handler.
            return "BT Revit event";
        }
    }
}
