/*
 * Creates and refreshes multi-category tags that list the compound-structure layers of walls,
 * floors, roofs and ceilings. Both paths resolve the element's host type and write one text
 * parameter per layer on that type, named layer_0, layer_1 and so on, each holding a padded
 * material name and a width in millimetres. They then pick a tag type by the two-digit layer count
 * in its name. CreateIndependentTag opens and commits its own transaction. UpdateTag opens none,
 * so its parameter writes and type changes need a transaction the caller has already started.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Solveria;
using Solveria.Common;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TalriTor.LayersTag
{
    class TagHandler
    {
        private const string UNITS_SUFFIX = " mm";
        private const string PARAM_NAME_PREFIX = "layer_";
        /// <summary>
        /// Used both as the padded length, in characters, of the width column and as the count
        /// below which the layer count gets a leading zero.
        /// </summary>
        private const int MAX_TAG_LAYERS = 10;

        /// <summary>
        /// Localized placeholder wrapped in angle brackets, written for layers with no material;
        /// its length also counts toward the name column width.
        /// </summary>
        private string byCategory;

        public TagHandler()
        {
            byCategory = $"<{LocalizedStrings.ByCategory}>";
        }

        public IndependentTag CreateIndependentTag(Document document, Reference reference, XYZ basePoint)
        {
            Element element = document.GetElement(reference.ElementId);
            Autodesk.Revit.DB.View view = document.ActiveView;

            IndependentTag independentTag = null;

            TagMode tagMode = TagMode.TM_ADDBY_MULTICATEGORY;
            TagOrientation tagOrientation = TagOrientation.Horizontal;

            // Get the HostObjAttributes
            HostObjAttributes hostObj = null;
            // Floor derives from CeilingAndFloor in the Revit API, so a floor also reaches the
            // last branch, which looks its type up by id. Later matches overwrite earlier ones.
            if (element is Wall)
            {
                hostObj = (element as Wall).WallType;
            }
            if (element is Floor)
            {
                hostObj = (element as Floor).FloorType;
            }
            if (element is RoofBase)
            {
                hostObj = (element as RoofBase).RoofType;
            }
            if (element is CeilingAndFloor)
            {
                CeilingAndFloor caf = element as CeilingAndFloor;
                hostObj = document.GetElement(caf.GetTypeId()) as HostObjAttributes;
            }

            // If not applicable => no tag
            if (hostObj == null)
                return null;

            using (Transaction tx = new Transaction(document))
            {
                tx.Start("SolveRia - Creating layers tag");

                // Initial update: set the tag parameters
                CompoundStructure structure = hostObj.GetCompoundStructure();
                // Returning here leaves the using block without Commit, so disposing the started
                // transaction rolls it back.
                if (structure == null)
                {
                    TaskDialog.Show(LocalizedStrings.Caution, LocalizedStrings.ErrLayerNotTag);
                    return null;
                }
                IList<CompoundStructureLayer> layers = structure.GetLayers();

                int strMaxLen = 0;
                // Finds the longest material name, or the placeholder length, so every layer name
                // can be padded to the same width.
                foreach (CompoundStructureLayer layer in layers)
                {
                    int layerLength;
                    Element material = document.GetElement(layer.MaterialId);
                    if(material == null)
                        layerLength = byCategory.Length;
                    else
                        layerLength = material.Name.Length;
                    if (strMaxLen < layerLength)
                    {
                        strMaxLen = layerLength;
                    }
                }

                // i counts down while j counts up, so the first layer writes layer_{n-1} and the
                // last writes layer_0. With three layers, j = 0, 1, 2 map to layer_2, layer_1,
                // layer_0. Layers with no matching parameter on the type are skipped.
                int i = layers.Count;
                for (int j = 0; j < layers.Count; j++)
                {
                    Parameter param = hostObj.LookupParameter(PARAM_NAME_PREFIX + (i - 1).ToString());
                    if (param != null)
                    {
                        Element layerMat = document.GetElement(layers[j].MaterialId);
                        if (layerMat == null)
                        {
                            // Example: with a longest name of 10 characters and a width converting
                            // to 150, the value is the name padded to 10, followed by "150 mm"
                            // left-padded to 10 (four leading spaces). This keeps the widths lined
                            // up in a monospaced column.
                            param.Set($"{byCategory.PadRight(strMaxLen) + (Utils.ConvertToMillimeters(layers[j].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS)}");
                        }
                        else
                        {
                            param.Set($"{ layerMat.Name.PadRight(strMaxLen) + (Utils.ConvertToMillimeters(layers[j].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS) }");
                        }
                    }
                    i--;
                }
                //Search right tag FamilyType
                FamilySymbol type = null;
                FilteredElementCollector col = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_MultiCategoryTags);
                // Pads counts below 10 to two digits: 3 layers gives "03", 12 gives "12".
                string layerCount = layers.Count < MAX_TAG_LAYERS ? "0" + layers.Count.ToString() : layers.Count.ToString();
                foreach (Element candidate in col)
                {
                    // Takes the first multi-category tag element whose name starts with the count
                    // and is a FamilySymbol; type stays null if none matches.
                    if (candidate.Name.StartsWith(layerCount))
                    {
                        type = candidate as FamilySymbol;
                        if (type != null)
                        {
                            break;
                        }
                    }
                }

                try
                {
                    // Places the tag in the active view with a leader, its head at the picked
                    // point and the leader attached, then switches it to the chosen type.
                    independentTag = IndependentTag.Create(document, view.Id, reference, true, tagMode, tagOrientation, basePoint);
                    independentTag.LeaderEndCondition = LeaderEndCondition.Attached;
                    independentTag.TagHeadPosition = basePoint;
                    independentTag.ChangeTypeId(type.Id);
                }
                catch (System.Exception exc)
                {
                    // When no tag type matched, type is null and type.Id throws
                    // NullReferenceException, which is shown as the layer-count limit message. On
                    // any exception the method returns null and the transaction rolls back
                    // uncommitted.
                    if (exc is System.NullReferenceException)
                    {
                        MessageBox.Show(LocalizedStrings.ErrorMaxLayers, LocalizedStrings.Caution, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        TaskDialog.Show(LocalizedStrings.Error, exc.Message);
                    }
                    return null;
                }
                tx.Commit();
            }

            return independentTag;
        }

        public void UpdateTag(Document document, Element element)
        {
            // Writes the layer parameters first. Null means the host type has no compound
            // structure, and 0 means the element is not one of the supported hosts.
            int? layerCount = SetStructureLayers(document, element);
            // element doesnt have layers
            if (layerCount == null || layerCount == 0)
                return;
            string layerCountDesc = layerCount < MAX_TAG_LAYERS ? "0" + layerCount.ToString() : layerCount.ToString();

            FilteredElementCollector filteredTypeCol = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_MultiCategoryTags).OfClass(typeof(FamilySymbol));
            FamilySymbol type = null;
            foreach (Element candidate in filteredTypeCol)
            {
                // Unlike CreateIndependentTag, the name only has to contain the padded count, and
                // only FamilySymbol elements are collected.
                if (candidate.Name.Contains(layerCountDesc))
                {
                    type = candidate as FamilySymbol;
                    if (type != null)
                    {
                        break;
                    }
                }
            }

            if (type != null)
            {
                // Scans every multi-category tag in the document, in all views, and retypes only
                // those that tag this element.
                FilteredElementCollector filteredCol = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_MultiCategoryTags).OfClass(typeof(IndependentTag));
                foreach (Element tagElement in filteredCol)
                {
                    if (tagElement is IndependentTag tag)
                    {
                        if (tag.GetTaggedLocalElementIds().Contains(element.Id))
                        {
                            // The tag BuiltInParameter.RELATED_ELEMENTS raise UNKNOWNERROR exception
                            Parameter param = tag.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM);
                            // The type parameter gives the tag's current type. Only tags of the
                            // family named by Settings.RealLayerTagFamilyName are switched, so
                            // other multi-category tags on the element keep theirs.
                            if (param != null && param.AsElementId() != ElementId.InvalidElementId)
                            {
                                FamilySymbol familySym = document.GetElement(param.AsElementId()) as FamilySymbol;
                                if (familySym != null && familySym.Family.Name == Solveria.Common.Settings.RealLayerTagFamilyName)
                                {
                                    tag.ChangeTypeId(type.Id);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Set tag attributes by compound structure and return count of layers
        /// </summary>
        private int? SetStructureLayers(Document document, Element element)
        {
            // Stays 0 when the element is none of the four host kinds, which UpdateTag treats as
            // nothing to update.
            int layersCount = 0;
            // Get the HostObjAttributes
            HostObjAttributes hostObj = null;
            if (element is Wall)
            {
                hostObj = (element as Wall).WallType;
            }
            if (element is Floor)
            {
                hostObj = (element as Floor).FloorType;
            }
            if (element is RoofBase)
            {
                hostObj = (element as RoofBase).RoofType;
            }
            if (element is CeilingAndFloor)
            {
                CeilingAndFloor caf = element as CeilingAndFloor;
                hostObj = document.GetElement(caf.GetTypeId()) as HostObjAttributes;
            }
            if (hostObj != null)
            {
                CompoundStructure structure = hostObj.GetCompoundStructure();
                if (structure == null)
                    return null;
                IList<CompoundStructureLayer> layers = structure.GetLayers();
                layersCount = layers.Count;

                int layersMaxNameLength = 0;
                foreach (CompoundStructureLayer layer in layers)
                {
                    int layerLength;
                    Element material = document.GetElement(layer.MaterialId);
                    if (material == null)
                        layerLength = byCategory.Length;
                    else
                        layerLength = material.Name.Length;
                    if (layersMaxNameLength < layerLength)
                    {
                        layersMaxNameLength = layerLength;
                    }
                }

                // Add description to tags value parameters
                int i = layers.Count;
                // Same reverse parameter order and padding as in CreateIndependentTag, but run
                // inside the caller's transaction.
                for (int j = 0; j < layers.Count; j++)
                {
                    Parameter param = hostObj.LookupParameter(PARAM_NAME_PREFIX + (i - 1).ToString());
                    if (param != null)
                    {
                        Element layerMat = document.GetElement(layers[j].MaterialId);
                        if (layerMat == null)
                        {
                            param.Set($"{byCategory.PadRight(layersMaxNameLength) + (Utils.ConvertToMillimeters(layers[j].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS)}");
                        }
                        else
                        {
                            param.Set($"{ layerMat.Name.PadRight(layersMaxNameLength) + (Utils.ConvertToMillimeters(layers[j].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS) }");
                        }                        
                    }
                    i--;
                }
            }
            return layersCount;
        }

    }
}
