// Part of the Revit API stand-in: the UI state of one Revit session (not a Revit type). One per Application: the
// ribbon as the API created it (tabs, panels, buttons; mirrored in Autodesk.Windows.ComponentManager), the UI event
// ViewActivated, the active document and one UIDocument and selection per document, and
// the answers the host queued for the interactive calls (PickObject, TaskDialog).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    internal sealed partial class UISession
    {
        /// <summary>The session the host runs (TaskDialog and PickObject read their answers from it).</summary>
        internal static UISession Current;

        internal const string AddInsTab = "Add-Ins";

        readonly object gate = new object();
        readonly List<string> tabs = new List<string>();
        readonly List<RibbonPanel> panels = new List<RibbonPanel>();
        readonly List<PushButton> buttons = new List<PushButton>();
        readonly Dictionary<Document, UIDocument> uiDocuments = new Dictionary<Document, UIDocument>(ReferenceComparer<Document>.Instance);
        readonly ConditionalWeakTable<Document, List<ElementId>> selections = new ConditionalWeakTable<Document, List<ElementId>>();
        readonly Queue<string> pickAnswers = new Queue<string>();
        readonly Queue<TaskDialogResult> dialogAnswers = new Queue<TaskDialogResult>();
        readonly List<ElementType> postedPlacements = new List<ElementType>();

        internal UISession(Autodesk.Revit.ApplicationServices.Application application)
        {
            Application = application;
        }

        internal Autodesk.Revit.ApplicationServices.Application Application { get; }

        internal UIDocument ActiveUIDocument { get; private set; }

        /// <summary>Set while the host closes a document as the user would (the API may not close the active one).</summary>
        internal bool ClosingByUser { get; set; }

        /// <summary>The add-in id of the add-in whose code runs now (set by the host around each call).</summary>
        internal Autodesk.Revit.DB.AddInId ActiveAddInId { get; set; }

        // ---- UI events (UIControlledApplication.ViewActivated) ----

        internal EventHandler<ViewActivatedEventArgs> ViewActivated;

        // ---- ribbon ----

        internal void CreateTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The tab name cannot be empty.", "tabName");
            }
            lock (gate)
            {
                if (tabs.Contains(tabName) || Autodesk.Windows.ComponentManager.Ribbon.FindTab(tabName) != null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("Tab \"" + tabName + "\" already exists.", "tabName");
                }
                // This stub sets no limit on the number of tabs. Revit throws
                // InvalidOperationException once the maximum number of custom tabs is reached.
                tabs.Add(tabName);
            }
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Name = tabName, Title = tabName });
        }

        internal RibbonPanel CreatePanel(string tabName, string panelName)
        {
            if (string.IsNullOrEmpty(panelName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The panel name cannot be empty.", "panelName");
            }
            RibbonPanel panel;
            lock (gate)
            {
                if (tabName == AddInsTab && !tabs.Contains(AddInsTab))
                {
                    tabs.Add(AddInsTab);
                    Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = AddInsTab, Name = AddInsTab, Title = AddInsTab });
                }
                if (!tabs.Contains(tabName))
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("Tab \"" + tabName + "\" does not exist.", "tabName");
                }
                foreach (RibbonPanel p in panels)
                {
                    if (p.TabName == tabName && p.Name == panelName)
                    {
                        throw new Autodesk.Revit.Exceptions.ArgumentException(
                            "Panel \"" + panelName + "\" already exists in tab \"" + tabName + "\".", "panelName");
                    }
                }
                Autodesk.Windows.RibbonTab winTab = Autodesk.Windows.ComponentManager.Ribbon.FindTab(tabName);
                Autodesk.Windows.RibbonPanel winPanel = new Autodesk.Windows.RibbonPanel
                {
                    Source = new Autodesk.Windows.RibbonPanelSource { Id = "CustomCtrl_%" + tabName + "%" + panelName, Name = panelName, Title = panelName },
                    Tab = winTab
                };
                if (winTab != null)
                {
                    winTab.Panels.Add(winPanel);
                }
                panel = new RibbonPanel(this, tabName, panelName, winPanel);
                panels.Add(panel);
            }
            return panel;
        }

        internal void RegisterButton(PushButton button)
        {
            lock (gate)
            {
                buttons.Add(button);
            }
        }

        /// <summary>Every push button the add-ins created (also those moved out of the ribbon, e.g. to the toolbar).</summary>
        internal List<PushButton> Buttons
        {
            get
            {
                lock (gate)
                {
                    return new List<PushButton>(buttons);
                }
            }
        }

        // ---- documents, views, selection ----

        internal UIDocument GetUIDocument(Document doc)
        {
            if (doc == null)
            {
                return null;
            }
            lock (gate)
            {
                UIDocument uidoc;
                if (!uiDocuments.TryGetValue(doc, out uidoc))
                {
                    uidoc = new UIDocument(doc, this);
                    uiDocuments[doc] = uidoc;
                }
                return uidoc;
            }
        }

        /// <summary>Makes the document active (its UIDocument becomes ActiveUIDocument) and raises ViewActivated.</summary>
        internal UIDocument Activate(Document doc, UIApplication sender)
        {
            UIDocument uidoc = GetUIDocument(doc);
            UIDocument previous = ActiveUIDocument;
            if (previous == uidoc)
            {
                return uidoc;
            }
            View previousView = previous != null ? previous.ActiveView : null;
            if (doc.ActiveView == null)
            {
                doc.ActiveView = StartingView(doc);
            }
            View view = uidoc.ActiveView;
            ActiveUIDocument = uidoc;
            EventRaiser.Raise(ViewActivated, sender, new ViewActivatedEventArgs(doc, previousView, view), "ViewActivated");
            return uidoc;
        }

        /// <summary>The view Revit shows when a document without an active view opens: a floor plan, else any view.</summary>
        static View StartingView(Document doc)
        {
            View first = null;
            foreach (Element e in doc.AllElements())
            {
                View v = e as View;
                if (v == null || v.IsTemplate)
                {
                    continue;
                }
                if (v.ViewType == ViewType.FloorPlan)
                {
                    return v;
                }
                if (first == null)
                {
                    first = v;
                }
            }
            return first;
        }

        /// <summary>A view of the active document was made active (UIDocument.ActiveView).</summary>
        internal void RaiseViewChanged(Document doc, View previousView, View view)
        {
            UIApplication sender = new UIApplication(Application);
            EventRaiser.Raise(ViewActivated, sender, new ViewActivatedEventArgs(doc, previousView, view), "ViewActivated");
        }

        internal void OnDocumentClosed(Document doc)
        {
            lock (gate)
            {
                uiDocuments.Remove(doc);
            }
            if (ActiveUIDocument != null && ReferenceEquals(ActiveUIDocument.Document, doc))
            {
                ActiveUIDocument = null;
                foreach (Document other in Application.Documents)
                {
                    if (!ReferenceEquals(other, doc))
                    {
                        Activate(other, new UIApplication(Application));
                        break;
                    }
                }
            }
        }

        internal List<ElementId> SelectionOf(Document doc)
        {
            return selections.GetValue(doc, d => new List<ElementId>());
        }

        // ---- host answers ----

        internal void EnqueuePick(string answer)
        {
            lock (gate)
            {
                pickAnswers.Enqueue(answer);
            }
        }

        /// <summary>The next queued PickObject answer, or null when none is queued (the user pressed Esc).</summary>
        internal string NextPick()
        {
            lock (gate)
            {
                return pickAnswers.Count > 0 ? pickAnswers.Dequeue() : null;
            }
        }

        internal void EnqueueDialogAnswer(TaskDialogResult answer)
        {
            lock (gate)
            {
                dialogAnswers.Enqueue(answer);
            }
        }

        internal bool TryNextDialogAnswer(out TaskDialogResult answer)
        {
            lock (gate)
            {
                if (dialogAnswers.Count > 0)
                {
                    answer = dialogAnswers.Dequeue();
                    return true;
                }
                answer = TaskDialogResult.None;
                return false;
            }
        }

        internal void PostPlacement(ElementType type)
        {
            lock (gate)
            {
                postedPlacements.Add(type);
            }
        }

        internal List<ElementType> TakePostedPlacements()
        {
            lock (gate)
            {
                List<ElementType> list = new List<ElementType>(postedPlacements);
                postedPlacements.Clear();
                return list;
            }
        }

        /// <summary>What the stand-in did instead of showing something (shown elements, placements); read by the host.</summary>
        internal readonly List<string> Log = new List<string>();

        internal void Note(string line)
        {
            lock (gate)
            {
                Log.Add(line);
            }
        }
    }

    /// <summary>Compares by reference (a Document is one open document, whatever its Equals says).</summary>
    internal sealed class ReferenceComparer<T> : IEqualityComparer<T> where T : class
    {
        internal static readonly ReferenceComparer<T> Instance = new ReferenceComparer<T>();

        public bool Equals(T x, T y) => ReferenceEquals(x, y);

        public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
