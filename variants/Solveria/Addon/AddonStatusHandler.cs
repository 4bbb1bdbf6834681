/*
 * Connects the Revit add-in to the StatusHandler callbacks. It reports add-in and Revit version
 * data, exports the current selection as JSON grouped by element type, and applies a selection
 * described in JSON. GetSelection reads the selection through SelectionHandlerCommandEnabler, maps
 * each element's type to a short label with ElementTypeToString, and adds size details from
 * CollectDetails when asked. SetSelection does its document work inside a callback passed to
 * RevitEvent.RaiseSync. Localization reloads are passed straight to the RevitAddon instance given
 * to the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using MelroBex.Handlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solveria.Common;

namespace Solveria.Addon
{
    class AddonStatusHandler : StatusHandler
    {
        private readonly UIControlledApplication application;
        private readonly RevitAddon addon;

        /// <summary>
        /// Keeps the Revit application for version data and the add-in instance for plugin info,
        /// logging and localization.
        /// </summary>
        public AddonStatusHandler(UIControlledApplication application, RevitAddon addon)
        {
            this.application = application;
            this.addon = addon;
        }

        public override void ReloadLocalizations()
        {
            addon.LocalizationChanged();
        }

        /// <summary>
        /// Falls back to "SolveRia Tools" and "Revit" when no plugin is current; the SERVER_*
        /// fields come from the running Revit application.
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

        public override bool IsSelectionSupported() { return true; }

        /// <summary>
        /// The selection and the active document both come from SelectionHandlerCommandEnabler, not
        /// from the stored application.
        /// </summary>
        ICollection<ElementId> GetSelectionRevit()
        {            
            return SelectionHandlerCommandEnabler.GetSelectedIDs();
        }

        /// <summary>
        /// Category is checked before the type class, so a FamilySymbol in the Windows category
        /// maps to "window", not "object". Slab edge, ceiling and floor types all map to "slab",
        /// and a null type gives "null".
        /// </summary>
        string ElementTypeToString(Element aType)
        {
            if (aType == null)
            {
                return "null";
            }
            else
            {
                if (aType.Category != null)
                {
                    int val = aType.Category.Id.IntegerValue;
                    if (val == (int)BuiltInCategory.OST_Windows) return "window";
                    if (val == (int)BuiltInCategory.OST_Doors) return "door";
                    if (val == (int)BuiltInCategory.OST_Lights) return "lamp";
                    if (val == (int)BuiltInCategory.OST_StructuralColumns) return "column";
                }
                if (aType is WallType) return "wall";
                else if (aType is SlabEdgeType) return "slab";
                else if (aType is CeilingType) return "slab";
                else if (aType is FloorType) return "slab";
                else if (aType is BeamSystemType) return "beam";
                else if (aType is RoofType) return "roof";
                else if (aType is FamilySymbol) return "object";
                else return "unknown";
            }
        }

        UIDocument GetActiveUIDocument()
        {
            return SelectionHandlerCommandEnabler.GetUIDocument();
        }

        public override bool GetSelection(ref JObject json, bool withDetails)
        {            
            System.Console.WriteLine("Extracting selection info");
            // The caller's object is emptied first, so it is left empty on every false return.
            json.RemoveAll();
            ICollection<ElementId> selection = GetSelectionRevit();
            if (selection == null)
            {
                return false;
            }
            int count = selection.Count;
            if (count == 0)
            {
                addon.Log("Selection: EMPTY");
                return false;
            }
            if (GetActiveUIDocument() == null)
            {
                addon.Log("Element exporting failed - Document Retrieval");
                return false;
            }
            Document doc = GetActiveUIDocument().Document;
                        
            foreach (ElementId id in selection)
            {
                Element element = doc.GetElement(id);
                if (element == null)
                {
                    continue;
                }

                // Elements whose type cannot be resolved are skipped and do not appear in the
                // output.
                ElementId typeId = element.GetTypeId();
                Element typeIDElement = doc.GetElement(typeId);
                if (typeIDElement == null)
                {
                    continue;
                }
                string typeName = ElementTypeToString(typeIDElement);
                string strID = id.ToString();

                JObject data = null;

                if (withDetails)
                {
                    data = CollectDetails(typeName, element, typeIDElement, doc);
                }

                // Output groups ids under their type label: selecting wall 350 without details
                // gives {"wall": {"350": null}}.
                if (!json.ContainsKey(typeName))
                {
                    json[typeName] = new JObject();
                }
                json[typeName][strID] = data;
            }

            string res = json.ToString();
            // Returns true once a document is found, even when every selected element was skipped.
            return true;
        }
        public override void SetSelection(JObject json)
        {       
            // All document reads and the selection change run inside this callback, which receives
            // the UIApplication.
            RevitEvent.RaiseSync(
                (UIApplication app) =>
            {
                List<ElementId> ids = new List<ElementId>();
                // A missing mode means "set"; any value other than "add" or "sub" also replaces
                // the selection.
                string mode = "set";
                JToken jToken;
                if (json.TryGetValue("mode", out jToken))
                {
                    mode = jToken.ToString();
                }
                foreach (KeyValuePair<string, JToken> pair in json)
                {
                    // "mode" and "show" are control keys; every other key contributes element ids.
                    if (pair.Key.ToString() == "mode" || pair.Key.ToString() == "show")
                        continue;
                    if (pair.Value.Type == JTokenType.Object || pair.Value.Type == JTokenType.Array)
                    {
                        if (pair.Value.Type == JTokenType.Object)
                        {
                            // Object value: each of its keys is an element id.
                            foreach (KeyValuePair<string, JToken> guid in pair.Value as JObject)
                            {
                                ids.Add(new ElementId(int.Parse(guid.Key.ToString())));
                            }
                        }
                        else
                        {
                            // Array value: each item is an element id.
                            foreach (JToken guid in pair.Value as JArray)
                            {
                                ids.Add(new ElementId(int.Parse(guid.ToString())));
                            }
                        }
                    }
                    else
                    {
                        if (json.Type == JTokenType.Array)
                        {
                            ids.Add(new ElementId(int.Parse(pair.Value.ToString())));
                        }
                        else
                        {
                            // Scalar value: the key itself is the id, so {"350": true} selects
                            // 350. int.Parse throws on a non-numeric id.
                            ids.Add(new ElementId(int.Parse(pair.Key.ToString())));                        
                        }                        
                    }
                }
                if (mode == "add")
                {
                    // add: the current selection is appended to the given ids.
                    ids.AddRange(app.ActiveUIDocument.Selection.GetElementIds());
                }
                else if (mode == "sub")
                {
                    // sub: the result is the current selection minus the given ids.
                    List<ElementId> old = app.ActiveUIDocument.Selection.GetElementIds().ToList();
                    foreach (ElementId id in ids)
                    {
                        old.Remove(id);
                    }
                    ids = old;
                }
                JToken show;
                if (json.TryGetValue("show", out show))
                {
                    // Zooms to the final id list before the selection is applied.
                    if (show.ToString() == "zoom_to_fit")
                    {
                        app.ActiveUIDocument.ShowElements(ids);
                    }
                }
                app.ActiveUIDocument.Selection.SetElementIds(ids);
            });
        }
        /// <summary>
        /// Only wall, roof and slab get values; every other label gets an empty object. Walls and
        /// roofs use the key "thicknes", while slabs use "thickness".
        /// </summary>
        JObject CollectDetails(string typeName, Element el, Element typeIDElement, Document doc)
        {
            JObject json = new JObject();
            if (typeName == "wall")
            {
                Wall wall = el as Wall;
                json["thicknes"] = wall.BT_Thickness();
                json["height"] = wall.BT_Height();
                json["length"] = wall.BT_Length();

                ICollection<ElementId> inserts = wall.FindInserts(true, true, true, true);
                foreach (ElementId id in inserts)
                {
                    Element item = doc.GetElement(id);
                    Element typeElement = doc.GetElement(item.GetTypeId());
                }
            }
            else if (typeName == "roof")
            {
                RoofBase roof = el as RoofBase;
                json["thicknes"] = roof.BT_Thickness();
                json["perimeter"] = roof.BT_Perimeter();
            }
            else if (typeName == "slab")
            {
                // A slab label can also come from a slab edge type, which matches neither check
                // and stays empty.
                if (typeIDElement is FloorType)
                {
                    Floor floor = el as Floor;
                    json["thickness"] = floor.BT_Thickness();
                }
                if (typeIDElement is CeilingType)
                {
                    Ceiling ceiling = el as Ceiling;
                    json["thickness"] = ceiling.BT_Thickness();
                }
            }

            return json;
        }
    }
}
