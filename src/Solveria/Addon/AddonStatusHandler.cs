/*
 * Reports add-on and host version details, and converts the Revit selection to and from JSON.
 * GetSelection takes the selected ids from SelectionHandlerCommandEnabler and resolves each
 * element and its type element. ElementTypeToString sorts each one into a category key, and
 * CollectDetails can attach measurements for walls, roofs and slabs. The result is grouped as
 * category → element id → details. SetSelection reads ids back from that same shape, applies the
 * "mode" and "show" keys, and sets the selection inside a RevitEvent.RaiseSync callback that
 * receives the UIApplication.
 */
using System.Collections.Generic;
using System.Linq;
using MelroBex;
using MelroBex.Handlers;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.UI;

namespace Solveria.Addon
{
    class AddonStatusHandler : StatusHandler
    {
        /// <summary>
        /// Host application handle; it is used only to read language and version data in
        /// GetAddonInfo.
        /// </summary>
        private readonly Autodesk.Revit.UI.UIControlledApplication application;
        /// <summary>
        /// Supplies currentPlugin, which may be null, and receives localization-change
        /// notifications.
        /// </summary>
        private readonly RevitAddon addon;

        public AddonStatusHandler(Autodesk.Revit.UI.UIControlledApplication application, RevitAddon addon) : base()
        {
            this.application = application;
            this.addon = addon;
        }

        public override void ReloadLocalizations()
        {
            addon.LocalizationChanged();
        }

        /// <summary>
        /// Fills json in place. Name and product come from the current plugin, with fixed defaults
        /// when there is none; language, build, release and version come from
        /// ControlledApplication. It always returns true.
        /// </summary>
        public override bool GetAddonInfo(ref JObject json)
        {
            json["NAME"] = addon.currentPlugin != null ? addon.currentPlugin.Name : "SolveRia Tools";
            json["SERVER"] = addon.currentPlugin != null ? addon.currentPlugin.AutodeskProduct : "Revit";
            json["SERVER_LANGUAGE"] = application.ControlledApplication.Language.ToString();
            json["SERVER_BUILD"] = application.ControlledApplication.VersionBuild;
            json["SERVER_RELEASE"] = application.ControlledApplication.VersionName;
            json["SERVER_VERSION"] = application.ControlledApplication.VersionNumber;
 
            return true;
        }
 

        // ========================================
        // Selection

        public override bool IsSelectionSupported()
        {
            return true;
        }

        /// <summary>
        /// The selection comes from SelectionHandlerCommandEnabler rather than a UIApplication. The
        /// result may be null or empty, and GetSelection treats both as no selection.
        /// </summary>
        ICollection<Autodesk.Revit.DB.ElementId> GetSelectionRevit()
        {
            return Solveria.Common.SelectionHandlerCommandEnabler.GetSelectedIDs();
        }

        /// <summary>
        /// Builds the category key used to group selection JSON. Category checks run before the
        /// class checks, so a FamilySymbol in the Doors category gives "door", not "object". Null
        /// input gives "null" and anything unmatched gives "unknown". Slab edge, ceiling and floor
        /// types all map to "slab", and CollectDetails later tells them apart by their concrete
        /// type.
        /// </summary>
        private string ElementTypeToString(Autodesk.Revit.DB.Element aType)
        {
            if (aType == null)
                return "null";
            if (aType.Category != null)
            {
                switch (aType.Category.Id.IntegerValue)
                {
                    case (int)Autodesk.Revit.DB.BuiltInCategory.OST_Windows:
                        return "window";
                    case (int)Autodesk.Revit.DB.BuiltInCategory.OST_Doors:
                        return "door";
                    case (int)Autodesk.Revit.DB.BuiltInCategory.OST_Lights:
                        return "lamp";
                    case (int)Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns:
                        return "column";
                }
            }

            if (aType is Autodesk.Revit.DB.WallType)
                return "wall";
            if (aType is Autodesk.Revit.DB.SlabEdgeType)
                return "slab";
            if (aType is Autodesk.Revit.DB.CeilingType)
                return "slab";
            if (aType is Autodesk.Revit.DB.FloorType)
                return "slab";
            if (aType is Autodesk.Revit.DB.BeamSystemType)
                return "beam";
            if (aType is Autodesk.Revit.DB.RoofType)
                return "roof";
            if (aType is Autodesk.Revit.DB.FamilySymbol)
                return "object";

            return "unknown";
        }

        private Autodesk.Revit.UI.UIDocument GetActiveUIDocument()
        {
            return Solveria.Common.SelectionHandlerCommandEnabler.GetUIDocument();
        }

        /// <summary>
        /// Rebuilds json as category → (element id string → details, or null when withDetails is
        /// false). For example, a selected wall 1234 gives {"wall":{"1234":null}}. It returns false
        /// with json left empty when nothing is selected or there is no active UI document.
        /// </summary>
        public override bool GetSelection(ref JObject json, bool withDetails)
        {
            System.Console.WriteLine("Extracting selection info");
            // Clearing happens before any early return, so a false result never leaves earlier
            // entries behind.
            json.RemoveAll();

            ICollection<Autodesk.Revit.DB.ElementId> ids = GetSelectionRevit();
            if (ids == null)
                return false;
            if (ids.Count == 0)
                return false;
            if (GetActiveUIDocument() == null)
                return false;

            Autodesk.Revit.DB.Document doc = GetActiveUIDocument().Document;

            foreach (Autodesk.Revit.DB.ElementId id in ids)
            {
                Autodesk.Revit.DB.Element el = doc.GetElement(id);
                // Ids that no longer resolve to an element are skipped.
                if (el == null)
                    continue;
                
                Autodesk.Revit.DB.ElementId typeID = el.GetTypeId();
                Autodesk.Revit.DB.Element typeIDElement = doc.GetElement(typeID);
                // An element whose type id does not resolve to an element has no category, so it
                // is left out of json entirely.
                if (typeIDElement == null)
                    continue;

                string typeName = ElementTypeToString(typeIDElement);
                string aGuid = id.ToString();

                JObject details = null;
                if (withDetails)
                {
                    details = CollectDetails(typeName, el, typeIDElement, doc);
                }

                // The per-category object is created when the first element of that category
                // appears.
                if (!json.ContainsKey(typeName))
                    json[typeName] = new JObject();

                // The key is the id's text form, which SetSelection parses back with int.Parse, so
                // GetSelection output can be passed straight to SetSelection.
                json[typeName][aGuid] = details;

            }

            var aString = json.ToString();

            return true;
        }


        /// <summary>
        /// Every key except "mode" and "show" contributes ids. A nested object contributes its
        /// keys, an array contributes its items, and a scalar value contributes the key itself. So
        /// {"wall":{"1234":null},"mode":"add"} adds element 1234 to the selection. int.Parse throws
        /// FormatException on any id text that is not an integer.
        /// </summary>
        public override void SetSelection(JObject json)
        {
            Solveria.Common.RevitEvent.RaiseSync((Autodesk.Revit.UI.UIApplication app) =>
            {
                List<Autodesk.Revit.DB.ElementId> ids = new List<Autodesk.Revit.DB.ElementId>();
                // With the default "set" mode, or any mode other than "add" and "sub", the parsed
                // ids replace the current selection.
                string mode = "set";

                JToken modeVal;
                if (json.TryGetValue("mode", out modeVal))
                {
                    mode = modeVal.ToString();
                }

                foreach (var i in json)
                {
                    if (i.Key.ToString() == "mode")
                        continue;
                    if (i.Key.ToString() == "show")
                        continue;
                    // Nested values are handled here, and continue keeps them from also being
                    // treated as scalar ids below.
                    if (i.Value.Type == JTokenType.Object || i.Value.Type == JTokenType.Array)
                    {
                        // get elements from the nested object/array
                        if (i.Value.Type == JTokenType.Object)
                        {
                            var obj = i.Value as JObject;
                            foreach (var o in obj)
                            {
                                ids.Add(new Autodesk.Revit.DB.ElementId(int.Parse(o.Key.ToString())));
                            }
                        }
                        else
                        {
                            var obj = i.Value as JArray;
                            foreach (var o in obj)
                            {
                                ids.Add(new Autodesk.Revit.DB.ElementId(int.Parse(o.ToString())));
                            }
                        }
                        continue;
                    }

                    Autodesk.Revit.DB.ElementId el;
                    if (json.Type == JTokenType.Array)
                        el = new Autodesk.Revit.DB.ElementId(int.Parse(i.Value.ToString()));
                    else
                        el = new Autodesk.Revit.DB.ElementId(int.Parse(i.Key.ToString()));

                    ids.Add(el);
                }

                // In "add" mode, the current selection is appended to the parsed ids, so both end
                // up selected.
                if (mode == "add")
                {
                    ids.AddRange(app.ActiveUIDocument.Selection.GetElementIds());
                }
                else if (mode == "sub")
                {
                    // In "sub" mode, the code starts from the current selection and removes each
                    // parsed id. List.Remove drops only the first match and ignores ids that are
                    // not present. For example, current {1,2,3} with json ids {2,4} gives {1,3}.
                    List<Autodesk.Revit.DB.ElementId> current_selection = app.ActiveUIDocument.Selection.GetElementIds().ToList();
                    foreach (Autodesk.Revit.DB.ElementId selected_id in ids)
                    {
                        current_selection.Remove(selected_id);
                    }
                    ids = current_selection;

                }


                // "zoom_to_fit" shows the final id list before it is applied as the selection. Any
                // other "show" value is ignored.
                JToken showVal;
                if (json.TryGetValue("show", out showVal))
                {
                    string aShow = showVal.ToString();
                    if (aShow == "zoom_to_fit")
                    {
                        app.ActiveUIDocument.ShowElements(ids);
                    }
                }


                app.ActiveUIDocument.Selection.SetElementIds(ids);
            }
            );
        }
        

        // ========================================
        // Collect Element Details

        private JObject CollectDetails(string typeName, Autodesk.Revit.DB.Element el, Autodesk.Revit.DB.Element typeIDElement, Autodesk.Revit.DB.Document doc)
        {
            // Returns a property object for the given category key. Categories other than wall,
            // roof and slab get an empty object.
            JObject aProps = new JObject();

            // Wall values come from the wall's BT_Thickness, BT_Height and BT_Length extension
            // methods.
            if (typeName == "wall")
            {
                Autodesk.Revit.DB.Wall aSelectedWall = el as Autodesk.Revit.DB.Wall;
                aProps["thicknes"] = aSelectedWall.BT_Thickness();
                aProps["height"] = aSelectedWall.BT_Height();
                aProps["length"] = aSelectedWall.BT_Length();


                ICollection<Autodesk.Revit.DB.ElementId> aInserts = aSelectedWall.FindInserts(true, true, true, true);
                foreach (Autodesk.Revit.DB.ElementId insertid in aInserts)
                {
                    Autodesk.Revit.DB.Element aInsert = doc.GetElement(insertid);
                    Autodesk.Revit.DB.ElementId aType = aInsert.GetTypeId();
                    Autodesk.Revit.DB.Element aTypeEl = doc.GetElement(aType);
                }
            }
            else if (typeName == "roof")
            {
                // Roofs store BT_Thickness and BT_Perimeter.
                Autodesk.Revit.DB.RoofBase aSelectedRoof = el as Autodesk.Revit.DB.RoofBase;
                aProps["thicknes"] = aSelectedRoof.BT_Thickness();
                aProps["perimeter"] = aSelectedRoof.BT_Perimeter();
            }
            else if (typeName == "slab")
            {

                // "slab" covers several type classes, so the concrete type element decides which
                // cast is made. Slab edges match neither branch and get no properties.
                if (typeIDElement is Autodesk.Revit.DB.FloorType)
                {
                    Autodesk.Revit.DB.Floor aSelectedFloor = el as Autodesk.Revit.DB.Floor;
                    aProps["thickness"] = aSelectedFloor.BT_Thickness();
                }
                if (typeIDElement is Autodesk.Revit.DB.CeilingType)
                {
                    Autodesk.Revit.DB.Ceiling aSelectedCeiling = el as Autodesk.Revit.DB.Ceiling;
                    aProps["thickness"] = aSelectedCeiling.BT_Thickness();
                }
            }

            return aProps;
        }

    }

}
