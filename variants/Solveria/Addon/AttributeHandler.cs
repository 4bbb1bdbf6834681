/*
 * Serves attribute queries and updates for building materials, families, compound-structure types
 * and levels against the active Revit document. Each overridden base entry point runs the base
 * logic inside a RevitEvent callback, after storing the UIApplication it receives in App. The four
 * Get*Handler overrides return this same instance, so the interface methods below read the App set
 * by the enclosing call. Elements are identified by their id strings: the List methods yield them,
 * and the Get and Set methods resolve them through BT_ElementId. The getters fill the name,
 * manufacturer, description and stored user data. The setters write user data through
 * UserDataStorage and, for materials and sandwiches, import property sets.
 */
using MelroBex.Handlers.Attribute;
using MelroBex.Handlers;
using MelroBex.UserData;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.UI;


namespace Solveria.Addon
{
    public class AttributeHandler : MelroBex.Handlers.Attribute.AttributeHandler, IBuildingMaterialHandler, IObjectHandler, ISandwichHandler, IStoryHandler
    {
        /// <summary>
        /// Hides the base App. Each wrapper assigns it inside the callback before calling the base
        /// method, and every interface method below reads the document through it. It keeps its
        /// last value between calls.
        /// </summary>
        public new UIApplication App { get; set; }

        /// <summary>
        /// The callback returns the JObject that the base method produced, and Raise hands it back
        /// through aTarget.
        /// </summary>
        public override void HandleAttribute(AttributeType attributeType, string attributeId, AttributeProperty properties, out JObject aTarget)
            => Solveria.Common.RevitEvent.Raise((app) => { App = app ; base.HandleAttribute(attributeType, attributeId, properties, out var retVal); return retVal; }, out aTarget);

        public override void HandleAttributes(AttributeType attributeType, AttributeProperty properties, out JObject aTarget)
             => Solveria.Common.RevitEvent.Raise((app) => { App = app ; base.HandleAttributes(attributeType, properties, out var retVal); return retVal; }, out aTarget);

        public override void HandleSetAttribute(AttributeType type, string attributeId, JObject aData)
            => Solveria.Common.RevitEvent.RaiseSync((app) => { App = app; base.HandleSetAttribute(type, attributeId, aData); return;  });

        /// <summary>
        /// A ref parameter cannot be captured by a lambda, so the value goes through a local. It is
        /// copied back after RaiseSync so that changes made by the base method reach the caller.
        /// </summary>
        public override void GetAttributeUserData(AttributeType type, string attributeId, ref SolveriaUserData userData)
        {
            var temp = userData;
            Solveria.Common.RevitEvent.RaiseSync((app) => { App = app; base.GetAttributeUserData(type, attributeId, ref temp); return; });
            userData = temp;
        }

        public override void SetAttributeUserData(AttributeType type, string attributeId, SolveriaUserData userData)
            => Solveria.Common.RevitEvent.RaiseSync((app) => { App = app; base.SetAttributeUserData(type, attributeId, userData); return; });


        /// <summary>
        /// All four handlers are this instance, so they share App with the wrapper that triggered
        /// them.
        /// </summary>
        public override IBuildingMaterialHandler GetBuildingMaterialHandler() => this;
        public override IObjectHandler GetObjectHandler() => this;
        public override ISandwichHandler GetSandwichHandler() => this;
        public override IStoryHandler GetStoryHandler() => this;


        // ========================================
        // Building materials

        public void GetBuildingMaterialInfo(ref BuildingMaterialInfo info)
        {
            // The `as` cast yields null both when the id is missing and when the element is not a
            // Material, and either case throws. The element is disposed when the block ends.
            using (Autodesk.Revit.DB.Material material = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Material)
            {
                if (material == null)
                    throw new System.Exception(); // not found

                info.Name = material.Name;

                // attributes and userData are optional, and each is filled only when the caller
                // supplied it.
                if (info.attributes != null)
                {
                    info.attributes.Manufacturer = material.BT_GetManufacturer();
                    info.attributes.Description = material.BT_GetDescription();
                }
                if (info.userData != null)
                {
                    // The storage is bound to the active document and reads the user data saved on
                    // this element.
                    var storage = new Solveria.Common.UserDataStorage(App.ActiveUIDocument.Document);
                    info.userData.Set(storage.ReadData(material));
                }
            }
        }

        /// <summary>
        /// This is an iterator, so the collector is created only when enumeration starts and is
        /// disposed when it ends. App must therefore be valid at enumeration time, not just when
        /// the method is called.
        /// </summary>
        public IEnumerable<string> ListBuildingMaterials()
        {
            using (var col = new Autodesk.Revit.DB.FilteredElementCollector(App.ActiveUIDocument.Document))
            {
                var ids = col.WhereElementIsNotElementType().OfClass(typeof(Autodesk.Revit.DB.Material)).ToElementIds().Where(x => x != Autodesk.Revit.DB.ElementId.InvalidElementId);
                foreach (var id in ids)
                    yield return id.ToString();
            }
        }

        // ========================================
        // Objects

        public void GetObjectInfo(ref ObjectInfo info)
        {
            using (Autodesk.Revit.DB.Family family = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Family)
            {
                if (family == null)
                    throw new System.Exception(); // not found
                info.Name = family.Name;
                if (info.attributes != null)
                {
                    info.attributes.Manufacturer = family.BT_GetManufacturer();
                    info.attributes.Description = family.BT_GetDescription();
                    // Doors, windows and structural framing map to their own ObjectType. Every
                    // other family category becomes Generic.
                    if (family.FamilyCategory.Id.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_Doors)
                        info.attributes.ObjectType = ObjectType.Door;
                    else if (family.FamilyCategory.Id.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_Windows)
                        info.attributes.ObjectType = ObjectType.Window;
                    else if (family.FamilyCategory.Id.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming)
                        info.attributes.ObjectType = ObjectType.StructuralFraming;
                    else
                        info.attributes.ObjectType = ObjectType.Generic;
                    // Appends the name of each of the family's symbols to Symbols.
                    foreach (var id in family.GetFamilySymbolIds())
                    {
                        var fs = App.ActiveUIDocument.Document.GetElement(id) as Autodesk.Revit.DB.FamilySymbol;
                        info.attributes.Symbols.Add(fs.Name);
                    }
                }
                if (info.userData != null)
                {
                    var storage = new Solveria.Common.UserDataStorage(App.ActiveUIDocument.Document);
                    info.userData.Set(storage.ReadData(family));
                }
            }
        }

        public IEnumerable<string> ListObjects()
        {
            using (var col = new Autodesk.Revit.DB.FilteredElementCollector(App.ActiveUIDocument.Document))
            {
                var ids = col.WhereElementIsNotElementType().OfClass(typeof(Autodesk.Revit.DB.Family)).ToElementIds().Where(x => x != Autodesk.Revit.DB.ElementId.InvalidElementId);
                foreach (var id in ids)
                    yield return id.ToString();
            }
        }

        // ========================================
        // Sandwiches

        public void GetSandwichInfo(ref SandwichInfo info)
        {
            // HostObjAttributes covers the wall, roof, ceiling and floor types that ListSandwiches
            // returns.
            using (Autodesk.Revit.DB.HostObjAttributes ho = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.HostObjAttributes)
            {
                if (ho == null)
                    throw new System.Exception(); // not found
                info.Name = ho.Name;

                if (info.attributes != null)
                {
                    info.attributes.Manufacturer = ho.BT_GetManufacturer();
                    info.attributes.Description = ho.BT_GetDescription();

                    // An existing Layers list is kept, and new layers are appended to it.
                    if (info.attributes.Layers == null)
                    {
                        info.attributes.Layers = new List<SandwichLayer>();
                    }

                    // A type without a compound structure yields null here, and no layers are
                    // added.
                    using (Autodesk.Revit.DB.CompoundStructure cs = ho.GetCompoundStructure())
                    {
                        if (cs != null)
                        {
                            IList<Autodesk.Revit.DB.CompoundStructureLayer> layers = cs.GetLayers();
                            int from = cs.GetFirstCoreLayerIndex();
                            int to = cs.GetLastCoreLayerIndex();

                            int layerIdx = 0;

                            foreach (var aLayer in layers)
                            {
                                // A layer gets Structure when its index lies within the inclusive
                                // core range [from, to]. It gets LoadBearing when its function is
                                // Structure, and both flags can be set together. For example, with
                                // five layers and a core of 1..3, layers 1, 2 and 3 are flagged
                                // Structure.
                                info.attributes.Layers.Add(new SandwichLayer()
                                {
                                    BuildingMaterial = aLayer.MaterialId.ToString(),
                                    Thickness = aLayer.BT_WidthInMeters(),
                                    Flags = (layerIdx >= from && layerIdx <= to ? LayerFlags.Structure : 0) |
                                            (aLayer.Function == Autodesk.Revit.DB.MaterialFunctionAssignment.Structure ? LayerFlags.LoadBearing : 0)
                                });

                                layerIdx++;
                            }
                        }
                    }
                }
                if (info.userData != null)
                {
                    var storage = new Solveria.Common.UserDataStorage(App.ActiveUIDocument.Document);
                    info.userData.Set(storage.ReadData(ho));
                }
            }
        }

        /// <summary>
        /// Unlike materials and families, sandwiches are element types, so the filter keeps types
        /// matching any of the four classes. Enumeration is deferred as in ListBuildingMaterials.
        /// </summary>
        public IEnumerable<string> ListSandwiches()
        {
            using (var col = new Autodesk.Revit.DB.FilteredElementCollector(App.ActiveUIDocument.Document))
            {
                List<System.Type> types = new List<System.Type>()
                {
                    typeof(Autodesk.Revit.DB.WallType),
                    typeof(Autodesk.Revit.DB.RoofType),
                    typeof(Autodesk.Revit.DB.CeilingType),
                    typeof(Autodesk.Revit.DB.FloorType)
                };

                using (var filter = new Autodesk.Revit.DB.ElementMulticlassFilter(types))
                {
                    var ids = col.WhereElementIsElementType().WherePasses(filter).ToElementIds().Where(x => x != Autodesk.Revit.DB.ElementId.InvalidElementId);
                    foreach (var id in ids)
                        yield return id.ToString();
                }
            }
        }

        // ========================================
        // Setters

        public void SetBuildingMaterialInfo(BuildingMaterialInfo info)
        {
            // Only user data is written here; the attribute fields of info are not applied to the
            // material.
            using (Autodesk.Revit.DB.Material material = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Material)
            {
                if (material == null)
                    throw new System.Exception(); // not found
                
                var attributes = info.attributes;

                if (info.userData != null)
                {
                    var document = App.ActiveUIDocument.Document;
                    var storage = new Solveria.Common.UserDataStorage(document);
                    // The serialized user data is stored on the material before any property-set
                    // import.
                    storage.WriteData(material, info.userData.ToString());

                    var psets = info.userData.GetPropertySets();

                    // Property sets are imported only when the user data holds at least one, and
                    // ImportCommon is disposed afterwards. Materials pass true here, while
                    // sandwiches pass false.
                    if (psets != null && psets.Count() > 0)
                        using(var com = new Solveria.Common.ImportCommon(App))
                            com.ImportPsetProperties(document, material, psets, true);
                }
            }
        }

        public void SetObjectInfo(ObjectInfo info)
        {
            using (Autodesk.Revit.DB.Family family = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Family)
            {
                if (family == null)
                    throw new System.Exception(); // not found

                var attributes = info.attributes;

                if (info.userData != null)
                {
                    var storage = new Solveria.Common.UserDataStorage(App.ActiveUIDocument.Document);
                    // Families get only the raw user data written, with no property-set import.
                    storage.WriteData(family, info.userData.ToString());
                }
            }
        }

        public void SetSandwichInfo(SandwichInfo info)
        {
            using (Autodesk.Revit.DB.HostObjAttributes ho = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.HostObjAttributes)
            {
                if (ho == null)
                    throw new System.Exception(); // not found
                var attributes = info.attributes;

                if (info.userData != null)
                {
                    var document = App.ActiveUIDocument.Document;

                    var storage = new Solveria.Common.UserDataStorage(document);
                    // The serialized user data is stored on the host type, and property sets
                    // follow under the same non-empty condition as for materials.
                    storage.WriteData(ho, info.userData.ToString());

                    var psets = info.userData.GetPropertySets();
                    
                    if (psets != null && psets.Count() > 0)
                        using (var com = new Solveria.Common.ImportCommon(App))
                            com.ImportPsetProperties(document, ho, psets, false);
                }

            }
        }

        /// <summary>
        /// This is an explicit interface implementation, so it is reached only through
        /// IStoryHandler. Height comes from BT_LevelHeight, and Level is the project elevation
        /// converted to meters.
        /// </summary>
        void IStoryHandler.GetStoryInfo(ref StoryInfo info)
        {
            using (Autodesk.Revit.DB.Level level = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Level)
            {
                if (level == null)
                    throw new System.Exception(); // not found

                info.Name = level.Name;
                info.Height = level.BT_LevelHeight();
                info.Level = level.ProjectElevation.ConvertToMeters();
            }
        }

        /// <summary>
        /// Yields every Level in the document, with no InvalidElementId filtering. Enumeration is
        /// deferred until the caller iterates.
        /// </summary>
        IEnumerable<string> IStoryHandler.ListStories()
        {
            using (var col = new Autodesk.Revit.DB.FilteredElementCollector(App.ActiveUIDocument.Document))
            {
                var ids = col.OfClass(typeof(Autodesk.Revit.DB.Level)).ToElementIds();
                foreach (var id in ids)
                    yield return id.ToString();
            }
        }

        /// <summary>
        /// Writing story data is not supported and always throws.
        /// </summary>
        public void SetStoryInfo(StoryInfo info)
        {
            throw new System.NotSupportedException();
        }
    }
}
