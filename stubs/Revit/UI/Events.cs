// Part of the Revit API stand-in: Autodesk.Revit.UI.Events (the ViewActivated event arguments)
// and the helper that raises any stand-in event the way Revit does: every handler is called, and an exception
// thrown by one handler is reported (stderr) without stopping the others or the caller.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public partial class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document, View previousActiveView, View currentActiveView)
        {
            Document = document;
            PreviousActiveView = previousActiveView;
            CurrentActiveView = currentActiveView;
        }

        public Document Document { get; }
        public View PreviousActiveView { get; }
        public View CurrentActiveView { get; }
    }
}

namespace Autodesk.Revit.UI
{
    /// <summary>Stand-in only: raises an event as Revit does (each handler in turn; a handler's exception is reported).</summary>
    internal static class EventRaiser
    {
        internal static void Raise<T>(EventHandler<T> handlers, object sender, T args, string eventName)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try
                {
                    ((EventHandler<T>)d)(sender, args);
                }
                catch (Exception ex)
                {
                    Report(eventName, d, ex);
                }
            }
        }

        internal static void Report(string what, Delegate handler, Exception ex)
        {
            Exception shown = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
            string owner = handler != null && handler.Method != null && handler.Method.DeclaringType != null
                ? handler.Method.DeclaringType.FullName + "." + handler.Method.Name
                : "?";
            Console.Error.WriteLine("[Revit] " + what + ": a handler (" + owner + ") threw " + shown.GetType().FullName + ": " + shown.Message);
            Console.Error.WriteLine(shown.StackTrace);
        }
    }
}
