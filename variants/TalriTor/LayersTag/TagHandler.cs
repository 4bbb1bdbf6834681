using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TalriTor.LayersTag
{
    /// <summary>
    /// Trida TagHandler pro formatovani nazvu a vytvoreni novych vrstevnatych tagu.
    /// </summary>
    class TagHandler
    {
        /// <summary>
        /// Retezec reprezentuji kategorii materialu.
        /// </summary>
        private readonly string byCategory;

        /// <summary>
        /// Retezec reprezentuji za cislem je jednote (mm).
        /// </summary>
        private const string UNITS_SUFFIX = " mm";

        /// <summary>
        /// Prefix parametru.
        /// </summary>
        private const string PARAM_NAME_PREFIX = "layer_" ;

        /// <summary>
        /// Maximalni pocet vrstev v tagu.
        /// </summary>
        private const int MAX_TAG_LAYERS = 10;

        /// <summary>
        /// Konstruktor tridy TagHandler.
        /// </summary>
        public TagHandler()
        {
            // Shown in place of a material name when a layer has no material. Its length also
            // counts toward the alignment width.
            byCategory = string.Format("<{0}>", Solveria.LocalizedStrings.ByCategory);
        }

        /// <summary>
        /// Vytrvori novy tag.
        /// </summary>
        /// <param name="document">Dokument Revitu.</param>
        /// <param name="reference">Reference na element (wall, floor, roof ,..).</param>
        /// <param name="basePoint">Bod, kam se ma dat tag.</param>
        /// <returns>Vrati novy tag nebo null v pripade chyby</returns>
        public IndependentTag CreateIndependentTag(Document document, Reference reference, XYZ basePoint)
        {
            // Writes the layer texts to the type's layer_N parameters, then places a tag whose
            // type is picked by layer count. Everything happens in one transaction.
            Element element = document.GetElement(reference.ElementId);
            View view = document.ActiveView;
            IndependentTag tag = null;
            TagMode tagMode = TagMode.TM_ADDBY_CATEGORY;
            TagOrientation orientation = TagOrientation.Horizontal;
            HostObjAttributes type = null;

            if (element is Wall)
            {
                type = (element as Wall).WallType;
            }

            if (element is Floor)
            {
                type = (element as Floor).FloorType;
            }

            if (element is RoofBase)
            {
                type = (element as RoofBase).RoofType;
            }

            // Floor derives from CeilingAndFloor, so a floor also passes this check and its type
            // is read again through its type id.
            if (element is CeilingAndFloor)
            {
                CeilingAndFloor ceilingAndFloor = element as CeilingAndFloor;
                type = document.GetElement(ceilingAndFloor.GetTypeId()) as HostObjAttributes;
            }

            // Elements other than walls, floors, roofs and ceilings get no tag.
            if (type == null)
            {
                return null;
            }

            using (Transaction transaction = new Transaction(document))
            {
                transaction.Start("SolveRia - Creating layers tag");
                CompoundStructure structure = type.GetCompoundStructure();

                if (structure == null)
                {
                    TaskDialog.Show(Solveria.LocalizedStrings.Caution, Solveria.LocalizedStrings.ErrLayerNotTag);
                    // Returning without Commit rolls the transaction back when it is disposed.
                    return null;
                }

                // Pocet vrstev. 
                IList<CompoundStructureLayer> layers = structure.GetLayers();
                
                // Nasledujici cyklus zajisti zarovnani vrstev podle maximalni delky nazvu.
                int maxLength = 0;
                // The width is the longest material name. For example, "Brick" (5) and
                // "Insulation" (10) give maxLength 10, so "Brick" is padded with five spaces.
                foreach (CompoundStructureLayer layer in layers)
                {
                    var material = document.GetElement(layer.MaterialId);
                    var nameLength = material == null ? byCategory.Length : material.Name.Length;
                    if (maxLength < nameLength)
                    {
                        maxLength = nameLength;
                    }
                }

                int numberOfParameters = layers.Count;

                for (int i = 0; i < layers.Count; i++)
                {
                    Parameter param = type.LookupParameter(PARAM_NAME_PREFIX + (numberOfParameters - 1).ToString());
                    if (param != null)
                    {
                        var material = document.GetElement(layers[i].MaterialId);
                        if (material == null)
                        {
                            // The text is the name padded right to maxLength, followed by the
                            // thickness plus " mm" padded left to 10 characters. For example, "300
                            // mm" becomes "    300 mm". MAX_TAG_LAYERS is reused here as that
                            // column width.
                            param.Set((byCategory.PadRight(maxLength) + (Solveria.Common.Utils.ConvertToMillimeters(layers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS)));
                        }
                        else
                        {
                            param.Set((material.Name.PadRight(maxLength) + (Solveria.Common.Utils.ConvertToMillimeters(layers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS)));
                        }
                        
                    }
                    numberOfParameters--;
                }

                FamilySymbol familySymbol = null;

                // Ziskani vzoru tagu.
                var wallTags = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_WallTags);
                // The layer count is zero-padded to two digits, for example 3 becomes "03" and 12
                // stays "12". Type names are expected to start with it.
                var padLeftLayers = layers.Count < MAX_TAG_LAYERS ? "0" + layers.Count .ToString() : layers.Count.ToString();
                // Vyber tag podle poctu vrstev
                foreach (var candidate in wallTags)
                {
                    // The collector returns instances as well as types. The cast keeps only
                    // FamilySymbols, and the first match wins.
                    if (candidate.Name.StartsWith(padLeftLayers))
                    {
                        familySymbol = candidate as FamilySymbol;
                        if (familySymbol != null)
                        {
                            break;
                        }
                    }
                }

                try
                {
                    // Vytvoreni tagu.
                    tag =  IndependentTag.Create(document, view.Id, reference, true, tagMode, orientation, basePoint);
                    tag.LeaderEndCondition = LeaderEndCondition.Attached;
                    tag.TagHeadPosition = basePoint;
                    // When no type name matched, familySymbol is null and this line throws
                    // NullReferenceException, which is handled below.
                    tag.ChangeTypeId(familySymbol.Id);
                }
                catch (NullReferenceException)
                {
                    System.Windows.Forms.MessageBox.Show(Solveria.LocalizedStrings.ErrorMaxLayers, Solveria.LocalizedStrings.Caution, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    // Returning here rolls back the written parameters and the created tag
                    // together.
                    return null;
                }
                catch (Exception exc)
                {
                    TaskDialog.Show(Solveria.LocalizedStrings.Error, exc.Message);
                    return null;
                }

                transaction.Commit();
            }

            return tag;
        }

        /// <summary>
        /// Updatuje zadany tag podle poctu vrstev.
        /// </summary>
        /// <param name="document">Dokument.</param>
        /// <param name="element">Element pro zmenu vrstvenych tagu.</param>
        public void UpdateTag(Document document, Element element)
        {
            // Ziskani poctu vrstev.
            int? numberOfLayers = SetStructureLayers(document, element);

            // Pokud se element nemuzou dostat vrstvy (SetStructureLayers vraci null)
            // nebo je jejich pocet 0, tak dal se jit nemuze.
            if (numberOfLayers == null || numberOfLayers == 0)
            {
                return;
            }

            // Pokud je pocet vrstev zvoleneho elementu mensi nez 10, tak pridame pred nej do retezce "0",
            // protoze v tagu je nazev zarovnan priznakem ---0X---- (X je pocet vrstev) (napr. 02).
            string layers = (numberOfLayers < MAX_TAG_LAYERS) ? "0" + numberOfLayers : numberOfLayers.ToString();
            // The caller must have a transaction open. SetStructureLayers has already written
            // parameters, and ChangeTypeId below modifies tags.
            FilteredElementCollector collector = new FilteredElementCollector(document);

            // Filtrace elementu pro vyber rodiny tagu a jeho typu.
            collector.OfCategory(BuiltInCategory.OST_WallTags).OfClass(typeof(FamilySymbol));
            FamilySymbol tag = null;

            // Let pres vsechny vyfiltovane elementy.
            foreach (Element familyTag in collector)
            {
                // Unlike CreateIndependentTag, this matches the padded count anywhere in the type
                // name. The first match in collector order wins.
                if (familyTag.Name.Contains(layers))
                {
                    tag = familyTag as FamilySymbol;
                    if (tag != null)
                    {
                        break;
                    }
                }
            }

            // Pokud je spravny tag pro pocet vrstev vybran, tak se revidi v modelu + zmeni se mu typ hosta.
            if (tag != null)
            {
                // Only tags on this element whose current type belongs to the layer tag family are
                // switched. Other wall tags are left alone.
                foreach (Element e in new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_WallTags).OfClass(typeof(IndependentTag)))
                {
                    IndependentTag relatedTag = e as IndependentTag;
                    // TaggedLocalElementId compares host-document elements only, so tags on linked
                    // elements never match.
                    if (relatedTag != null && (relatedTag.TaggedLocalElementId == element.Id))
                    {
                        Parameter parameter = relatedTag.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);
                        if (parameter != null && parameter.AsElementId() != ElementId.InvalidElementId)
                        {
                            FamilySymbol type = document.GetElement(parameter.AsElementId()) as FamilySymbol;
                            if (type != null && type.Family.Name == Solveria.Common.Settings.RealLayerTagFamilyName)
                            {
                                relatedTag.ChangeTypeId(tag.Id);
                            }
                        }           
                    }                  
                }
            }
        }

        /// <summary>
        /// Nastavi vrtstvy pro element a vrati jeho pocet.
        /// </summary>
        /// <param name="document">Dokument.</param>
        /// <param name="element">Element pro zjisteni vrsteby.</param>
        /// <returns>Vrati pocet vrstev nebo null, pokud typ elementu nema slozenou strukturu.</returns>
        private int? SetStructureLayers(Document document, Element element)
        {
            int numLayers = 0;
            HostObjAttributes type = null;

            if (element is Wall)
            {
                type = (element as Wall).WallType;
            }

            if (element is Floor)
            {
                type = (element as Floor).FloorType;
            }

            if (element is RoofBase)
            {
                type = (element as RoofBase).RoofType;
            }

            if (element is CeilingAndFloor)
            {
                CeilingAndFloor ceilingAndFloor = element as CeilingAndFloor;
                type = document.GetElement(ceilingAndFloor.GetTypeId()) as HostObjAttributes;
            }

            // An unsupported element leaves type null and returns 0, which UpdateTag treats the
            // same as having no layers.
            if (type != null)
            {
                CompoundStructure structure = type.GetCompoundStructure();

                if (structure == null)
                {
                    return null;
                }
                IList<CompoundStructureLayer> layers = structure.GetLayers();

                // Pocet vrstev.
                numLayers = layers.Count;

                // Nasledujici cyklus zajisti zarovnani vrstev podle maximalni delky nazvu.
                int maxLength = 0;
                foreach (CompoundStructureLayer layer in layers)
                {
                    var material = document.GetElement(layer.MaterialId);
                    var nameLength = material == null ? byCategory.Length : material.Name.Length;
                    if (maxLength < nameLength)
                    {
                        maxLength = nameLength;
                    }
                }

                int numberOfParameters = layers.Count;

                for (int i = 0; i < layers.Count; i++)
                {
                    // Same reverse layer-to-parameter mapping and text layout as in
                    // CreateIndependentTag.
                    Parameter param = type.LookupParameter(PARAM_NAME_PREFIX + (numberOfParameters - 1).ToString());
                    if (param != null)
                    {
                        var material = document.GetElement(layers[i].MaterialId);
                        if (material == null)
                        {
                            param.Set((byCategory.PadRight(maxLength) + (Solveria.Common.Utils.ConvertToMillimeters(layers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS)));
                        }
                        else
                        {
                            param.Set((material.Name.PadRight(maxLength) + (Solveria.Common.Utils.ConvertToMillimeters(layers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS)));
                        }
                    }
                    numberOfParameters--;
                }
            }

            return numLayers;
        }
    }
}
