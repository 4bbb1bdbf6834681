// Part of the Revit API stand-in: Autodesk.Revit.UI.ExternalEvent. Raise (from any thread) queues the event; the
// host's main loop (Autodesk.Revit.Host.RevitHost) runs the queued events on its main thread as
// handler.Execute(uiApplication), in the order they were raised. An event is pending from Raise until its handler
// starts, so a handler may raise its own event again.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Autodesk.Revit.UI
{
    public enum ExternalEventRequest
    {
        Accepted = 0,
        Pending = 1,
        Denied = 2
    }

    public partial class ExternalEvent : IDisposable
    {
        static readonly object gate = new object();
        static readonly Queue<ExternalEvent> pending = new Queue<ExternalEvent>();

        /// <summary>Stand-in only: set when an event is raised (the host loop waits on it).</summary>
        internal static readonly AutoResetEvent Raised = new AutoResetEvent(false);

        readonly IExternalEventHandler handler;
        bool isPending;
        bool disposed;

        ExternalEvent(IExternalEventHandler handler)
        {
            this.handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            if (handler == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("handler");
            }
            return new ExternalEvent(handler);
        }

        public ExternalEventRequest Raise()
        {
            lock (gate)
            {
                if (disposed)
                {
                    return ExternalEventRequest.Denied;
                }
                if (isPending)
                {
                    return ExternalEventRequest.Pending;
                }
                isPending = true;
                pending.Enqueue(this);
            }
            Raised.Set();
            return ExternalEventRequest.Accepted;
        }

        public void Dispose()
        {
            lock (gate)
            {
                disposed = true;
            }
        }

        /// <summary>Stand-in only: whether any event waits to run.</summary>
        internal static bool AnyPending
        {
            get { lock (gate) { return pending.Count > 0; } }
        }

        /// <summary>
        /// Stand-in only (host main thread): runs the events raised so far, each as handler.Execute(app);
        /// a handler's exception is reported, not thrown. Returns how many ran.
        /// </summary>
        internal static int RunPending(UIApplication app, Action<ExternalEvent> afterEach = null)
        {
            List<ExternalEvent> batch;
            lock (gate)
            {
                batch = new List<ExternalEvent>(pending);
                pending.Clear();
                foreach (ExternalEvent e in batch)
                {
                    e.isPending = false;
                }
            }
            int count = 0;
            foreach (ExternalEvent e in batch)
            {
                lock (gate)
                {
                    if (e.disposed)
                    {
                        continue;
                    }
                }
                try
                {
                    e.handler.Execute(app);
                }
                catch (Exception ex)
                {
                    EventRaiser.Report("ExternalEvent " + SafeName(e.handler), null, ex);
                }
                count++;
                if (afterEach != null)
                {
                    afterEach(e);
                }
            }
            return count;
        }

        /// <summary>Stand-in only: drops every queued event (a new host session).</summary>
        internal static void ClearPending()
        {
            lock (gate)
            {
                foreach (ExternalEvent e in pending)
                {
                    e.isPending = false;
                }
                pending.Clear();
            }
        }

        static string SafeName(IExternalEventHandler h)
        {
            try
            {
                return h.GetName();
            }
            catch (Exception)
            {
                return h.GetType().FullName;
            }
        }
    }
}
