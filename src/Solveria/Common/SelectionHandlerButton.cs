/*
 * Follows the Revit selection through the availability check of a command whose button stays
 * disabled and whose Execute does nothing. Revit calls IsCommandAvailable to decide the button
 * state; each call compares the current selection IDs with the stored ones, notifies the add-in
 * when they differ, and stores the IDs and the active UI document in static fields. GetSelectedIDs
 * and GetUIDocument return those stored values.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Solveria.Common
{
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class SelectionHandlerButton : IExternalCommand
    {
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            return Result.Succeeded;
        }
    }

    ///https://help.autodesk.com/view/RVT/2019/ENU/?guid=GUID-14F3E658-7FE1-4DFA-916E-11D2034B3502
    ///
    class SelectionHandlerCommandEnabler : IExternalCommandAvailability
    {
        static ICollection<ElementId> _SelectionIDS = null;
        static UIDocument _UIDoc;

        internal static Solveria.Addon.RevitAddon Addon { get; set; }

        public bool IsCommandAvailable(UIApplication uiApp, CategorySet catSet)
        {
            _UIDoc = uiApp.ActiveUIDocument;
            // With no active document the stored selection is cleared, so the next document starts
            // from a first-call state.
            if(null == _UIDoc)
            {
                _SelectionIDS = null;
                return false;
            }

            Selection sel = _UIDoc.Selection;
            
            if(IsSelectionChanged(sel))
            {

            }
            // Stored after the comparison so the next call compares against this selection.
            _SelectionIDS = _UIDoc.Selection.GetElementIds();
            return false; //Always disabled
        }

        /// <summary>
        /// The first call after clearing returns true without notifying Addon; later differences
        /// call Addon.SelectionChanged, so Addon must be set before that happens. SequenceEqual is
        /// order-sensitive, so the same elements in a different order count as a change.
        /// </summary>
        bool IsSelectionChanged(Selection newSelection)
        {
            if(null == _SelectionIDS)
                return true;

            //Don't trigger a change (just set the current IDs)
            //if the selection is the same
            ICollection<ElementId> old_selection_ids = _SelectionIDS;
            ICollection<ElementId> new_selection_ids = newSelection.GetElementIds();
            if(old_selection_ids.SequenceEqual(new_selection_ids))
                return false;

            Addon.SelectionChanged(new_selection_ids);
            return true;
        }


        #region Shared methods

        internal static ICollection<ElementId> GetSelectedIDs()
        {
            return _SelectionIDS;
        }

        internal static UIDocument GetUIDocument()
        {
            return _UIDoc;
        }

        #endregion
    }
}
