// Part of the Revit API stand-in: Autodesk.Revit.UI UIControlledApplication (what an add-in gets at start-up),
// UIApplication, UIDocument and Autodesk.Revit.UI.Selection.Selection. They are views over the session state
// (UISession) of one Application, so every UIApplication made from the same Application agrees on the active
// document, the selection and the ribbon.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public partial class UIControlledApplication
    {
        readonly UISession session;

        /// <summary>Stand-in only: the host makes one per external application, with that add-in's id.</summary>
        internal UIControlledApplication(Autodesk.Revit.ApplicationServices.Application application, AddInId addInId)
        {
            session = application.Session;
            ActiveAddInId = addInId;
        }

        public AddInId ActiveAddInId { get; }

        public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication => session.Application.Controlled;

        public void CreateRibbonTab(string tabName) => session.CreateTab(tabName);

        /// <summary>A panel on the Add-Ins tab.</summary>
        public RibbonPanel CreateRibbonPanel(string panelName) => session.CreatePanel(UISession.AddInsTab, panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => session.CreatePanel(tabName, panelName);

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add { session.ViewActivated += value; }
            remove { session.ViewActivated -= value; }
        }
    }

    public partial class UIApplication : IDisposable
    {
        readonly UISession session;

        public UIApplication(Autodesk.Revit.ApplicationServices.Application application)
        {
            if (application == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("application");
            }
            session = application.Session;
        }

        public Autodesk.Revit.ApplicationServices.Application Application => session.Application;

        /// <summary>The document of the active view; null when no document is open.</summary>
        public UIDocument ActiveUIDocument => session.ActiveUIDocument;

        /// <summary>Opens a model file (DocumentOpened) and makes it the active document (ViewActivated).</summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            Document doc = Application.OpenDocumentFile(fileName);
            return session.Activate(doc, this);
        }

        public void Dispose()
        {
        }
    }

    public partial class UIDocument : IDisposable
    {
        readonly UISession session;

        internal UIDocument(Document document, UISession session)
        {
            Document = document;
            this.session = session;
            Selection = new Autodesk.Revit.UI.Selection.Selection(this);
        }

        public Document Document { get; }

        public Autodesk.Revit.UI.Selection.Selection Selection { get; }

        internal UISession Session => session;

        /// <summary>The document's active view; setting it makes another view of this document active (ViewActivated).</summary>
        public View ActiveView
        {
            get { return Document.ActiveView; }
            set
            {
                if (value == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
                }
                if (!ReferenceEquals(value.Document, Document))
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The view does not belong to this document.", "value");
                }
                if (Document.IsModifiable)
                {
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException(
                        "The active view cannot be changed while the document is modifiable (a transaction is open).");
                }
                View previous = Document.ActiveView;
                if (ReferenceEquals(previous, value))
                {
                    return;
                }
                Document.ActiveView = value;
                if (session != null && ReferenceEquals(session.ActiveUIDocument == null ? null : session.ActiveUIDocument.Document, Document))
                {
                    session.RaiseViewChanged(Document, previous, value);
                }
            }
        }

        /// <summary>Zooms to the elements; the stand-in checks them and notes what it would show.</summary>
        public void ShowElements(ICollection<ElementId> elementIds)
        {
            if (elementIds == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("elementIds");
            }
            if (elementIds.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("elementIds is empty.", "elementIds");
            }
            List<string> ids = new List<string>();
            foreach (ElementId id in elementIds)
            {
                if (id == null || Document.GetElement(id) == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException(
                        "The element " + id + " does not exist in the document.", "elementIds");
                }
                ids.Add(id.ToString());
            }
            if (session != null)
            {
                session.Note("ShowElements " + string.Join(",", ids));
            }
        }

        /// <summary>
        /// Interactive placement of instances of the symbol: the host queues no placement points, so the stand-in
        /// notes the placement and places nothing (as when the user presses Esc at once).
        /// </summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (familySymbol == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("familySymbol");
            }
            if (Document.IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException(
                    "PromptForFamilyInstancePlacement cannot be called while a transaction is open.");
            }
            if (!ReferenceEquals(familySymbol.Document, Document))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The family symbol does not belong to this document.", "familySymbol");
            }
            // Here this returns normally. Revit instead throws OperationCanceledException when the
            // user ends the placement with Esc, so a caller's catch for that exception never runs
            // against this stub.
            Place(familySymbol);
        }

        /// <summary>Revit starts the placement after the running command; the host runs it then (Place).</summary>
        public void PostRequestForElementTypePlacement(ElementType elementType)
        {
            if (elementType == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("elementType");
            }
            if (session != null)
            {
                session.PostPlacement(elementType);
                session.Note("PostRequestForElementTypePlacement " + elementType.Id);
            }
        }

        /// <summary>Stand-in only: notes the placement of the type; no points are ever queued, so nothing is placed.</summary>
        internal void Place(ElementType type)
        {
            if (session != null)
            {
                session.Note("Placement of " + type.Id + " at 0 point(s)");
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The selection of one document; PickObject is answered by the host (RevitHost.AnswerPick).</summary>
    public partial class Selection : IDisposable
    {
        readonly UIDocument owner;

        internal Selection(UIDocument owner)
        {
            this.owner = owner;
        }

        List<ElementId> Store
        {
            get
            {
                UISession s = owner.Session;
                if (s != null)
                {
                    return s.SelectionOf(owner.Document);
                }
                return fallback;
            }
        }

        readonly List<ElementId> fallback = new List<ElementId>();

        /// <summary>A copy of the selected ids.</summary>
        public ICollection<ElementId> GetElementIds()
        {
            List<ElementId> store = Store;
            lock (store)
            {
                return new List<ElementId>(store);
            }
        }

        /// <summary>Selects the elements (ids of elements not in the document and repeats are left out).</summary>
        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            if (elementIds == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("elementIds");
            }
            List<ElementId> store = Store;
            lock (store)
            {
                store.Clear();
                foreach (ElementId id in elementIds)
                {
                    if (id != null && !store.Contains(id) && owner.Document.GetElement(id) != null)
                    {
                        store.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the host's next queued answers ("&lt;id&gt;", "&lt;id&gt;@x,y,z" or "cancel") until one names an element
        /// of the document that the filter allows; "cancel" or no answer left throws OperationCanceledException (Esc).
        /// </summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            UISession s = owner.Session;
            Console.WriteLine("[Revit] PickObject(" + objectType + "): " + (statusPrompt ?? ""));
            while (true)
            {
                string answer = s != null ? s.NextPick() : null;
                if (answer == null || answer.Trim().Equals("cancel", StringComparison.OrdinalIgnoreCase)
                    || answer.Trim().Equals("esc", StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine("[Revit] PickObject cancelled");
                    throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
                }
                XYZ point;
                ElementId id;
                if (!ParsePick(answer, out id, out point))
                {
                    Console.WriteLine("[Revit] PickObject: unreadable answer \"" + answer + "\" skipped");
                    continue;
                }
                Element element = owner.Document.GetElement(id);
                if (element == null)
                {
                    Console.WriteLine("[Revit] PickObject: no element " + id + " in the document; skipped");
                    continue;
                }
                if (selectionFilter != null && !selectionFilter.AllowElement(element))
                {
                    Console.WriteLine("[Revit] PickObject: element " + id + " refused by the selection filter");
                    continue;
                }
                if (point == null)
                {
                    point = PickPointOf(element);
                }
                Reference reference = new Reference(element) { GlobalPoint = point };
                if (objectType != ObjectType.Element && selectionFilter != null && !selectionFilter.AllowReference(reference, point))
                {
                    Console.WriteLine("[Revit] PickObject: reference on " + id + " refused by the selection filter");
                    continue;
                }
                Console.WriteLine("[Revit] PickObject: picked " + id);
                return reference;
            }
        }

        static bool ParsePick(string answer, out ElementId id, out XYZ point)
        {
            id = null;
            point = null;
            string text = answer.Trim();
            string idPart = text;
            int at = text.IndexOf('@');
            if (at >= 0)
            {
                idPart = text.Substring(0, at);
                string[] xyz = text.Substring(at + 1).Split(',');
                double x, y, z;
                if (xyz.Length != 3
                    || !double.TryParse(xyz[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x)
                    || !double.TryParse(xyz[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y)
                    || !double.TryParse(xyz[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out z))
                {
                    return false;
                }
                point = new XYZ(x, y, z);
            }
            long value;
            if (!long.TryParse(idPart.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return false;
            }
            id = new ElementId(value);
            return true;
        }

        /// <summary>Where the user clicked when the host gave no point: on the element's location, else its box centre.</summary>
        static XYZ PickPointOf(Element element)
        {
            Location location = element.Location;
            LocationPoint lp = location as LocationPoint;
            if (lp != null && lp.Point != null)
            {
                return lp.Point;
            }
            LocationCurve lc = location as LocationCurve;
            if (lc != null && lc.Curve != null)
            {
                return lc.Curve.Evaluate(0.5, true);
            }
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            if (box != null && box.Min != null && box.Max != null)
            {
                return (box.Min + box.Max) / 2.0;
            }
            return XYZ.Zero;
        }

        public void Dispose()
        {
        }
    }
}
