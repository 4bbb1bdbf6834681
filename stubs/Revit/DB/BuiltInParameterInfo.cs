// Part of the Revit API stand-in: facts about built-in parameters (display name, storage, spec, group) and the
// built-in parameters that elements carry implicitly (identity data on types and materials, comments and mark on
// instances, property-set identity, text-type parameters): they are created on first access, with an empty value.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    internal static class BuiltInParameterInfo
    {
        private sealed class Info
        {
            internal string Name;
            internal StorageType Storage;
            internal Func<ForgeTypeId> Spec;
            internal BuiltInParameterGroup Group;
            internal Func<Element, bool> Implicit;
            internal bool ReadOnly;
        }

        private static readonly Dictionary<BuiltInParameter, Info> infos = new Dictionary<BuiltInParameter, Info>();

        private static bool IsType(Element e) => e is ElementType;

        private static bool IsInstance(Element e) => !(e is ElementType) && !(e is Material) && !(e is PropertySetElement)
            && e.categoryId != ElementId.InvalidElementId && e.Category?.CategoryType == CategoryType.Model;

        private static bool IsTypeOrMaterial(Element e) => e is ElementType || e is Material || e.GetType().Name == "Family";

        private static bool IsTextType(Element e) => e is ElementType && e.GetType().Name == "TextNoteType";

        private static void Add(BuiltInParameter bip, string name, StorageType storage, Func<ForgeTypeId> spec,
            BuiltInParameterGroup group, Func<Element, bool> implicitOn = null, bool readOnly = false)
        {
            infos[bip] = new Info { Name = name, Storage = storage, Spec = spec, Group = group, Implicit = implicitOn, ReadOnly = readOnly };
        }

        static BuiltInParameterInfo()
        {
            Func<ForgeTypeId> text = () => SpecTypeId.String.Text;
            Func<ForgeTypeId> url = () => SpecTypeId.String.Url;
            Func<ForgeTypeId> length = () => SpecTypeId.Length;
            Func<ForgeTypeId> integer = () => SpecTypeId.Int.Integer;
            Func<ForgeTypeId> yesNo = () => SpecTypeId.Boolean.YesNo;
            Func<ForgeTypeId> none = () => null;
            var id = BuiltInParameterGroup.PG_IDENTITY_DATA;

            Add(BuiltInParameter.ALL_MODEL_DESCRIPTION, "Description", StorageType.String, text, id, IsTypeOrMaterial);
            Add(BuiltInParameter.ALL_MODEL_URL, "URL", StorageType.String, url, id, IsTypeOrMaterial);
            Add(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, "Type Comments", StorageType.String, text, id, IsType);
            Add(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, "Comments", StorageType.String, text, id,
                e => IsInstance(e) || e is Material || e is ElementType);
            Add(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Manufacturer", StorageType.String, text, id, IsTypeOrMaterial);
            Add(BuiltInParameter.ALL_MODEL_MODEL, "Model", StorageType.String, text, id, IsTypeOrMaterial);
            Add(BuiltInParameter.ALL_MODEL_COST, "Cost", StorageType.Double, () => SpecTypeId.Currency, id, IsTypeOrMaterial);
            Add(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, text, id, e => IsInstance(e) || e is Material);
            Add(BuiltInParameter.ALL_MODEL_TYPE_MARK, "Type Mark", StorageType.String, text, id, IsType);
            Add(BuiltInParameter.SYMBOL_NAME_PARAM, "Type Name", StorageType.String, text, id, null, true);
            Add(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM, "Family Name", StorageType.String, text, id, null, true);
            Add(BuiltInParameter.PROPERTY_DESCRIPTION_PARAM, "Description", StorageType.String, text, id, e => e is PropertySetElement);
            Add(BuiltInParameter.PROPERTY_MANUFACTURER_PARAM, "Manufacturer", StorageType.String, text, id, e => e is PropertySetElement);
            Add(BuiltInParameter.PROPERTY_URL_PARAM, "URL", StorageType.String, url, id, e => e is PropertySetElement);

            Add(BuiltInParameter.ELEM_TYPE_PARAM, "Type", StorageType.ElementId, none, id);
            Add(BuiltInParameter.ELEM_FAMILY_PARAM, "Family", StorageType.ElementId, none, id);
            Add(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM, "Family and Type", StorageType.ElementId, none, id);
            Add(BuiltInParameter.ELEM_CATEGORY_PARAM, "Category", StorageType.ElementId, none, id);
            Add(BuiltInParameter.SYMBOL_ID_PARAM, "Type Id", StorageType.ElementId, none, id);

            var text2 = BuiltInParameterGroup.PG_TEXT;
            var graphics = BuiltInParameterGroup.PG_GRAPHICS;
            Add(BuiltInParameter.TEXT_FONT, "Text Font", StorageType.String, text, text2, IsTextType);
            Add(BuiltInParameter.TEXT_SIZE, "Text Size", StorageType.Double, () => SpecTypeId.SheetLength, text2, IsTextType);
            Add(BuiltInParameter.TEXT_TAB_SIZE, "Tab Size", StorageType.Double, () => SpecTypeId.SheetLength, text2, IsTextType);
            Add(BuiltInParameter.TEXT_WIDTH_SCALE, "Width Factor", StorageType.Double, () => SpecTypeId.Number, text2, IsTextType);
            Add(BuiltInParameter.TEXT_STYLE_BOLD, "Bold", StorageType.Integer, yesNo, text2, IsTextType);
            Add(BuiltInParameter.TEXT_STYLE_ITALIC, "Italic", StorageType.Integer, yesNo, text2, IsTextType);
            Add(BuiltInParameter.TEXT_STYLE_UNDERLINE, "Underline", StorageType.Integer, yesNo, text2, IsTextType);
            Add(BuiltInParameter.LINE_COLOR, "Color", StorageType.Integer, integer, graphics, IsTextType);
            Add(BuiltInParameter.LINE_PEN, "Line Weight", StorageType.Integer, integer, graphics, IsTextType);
            Add(BuiltInParameter.TEXT_BACKGROUND, "Background", StorageType.Integer, integer, graphics, IsTextType);
            Add(BuiltInParameter.TEXT_BOX_VISIBILITY, "Show Border", StorageType.Integer, yesNo, graphics, IsTextType);
            Add(BuiltInParameter.LEADER_OFFSET_SHEET, "Leader/Border Offset", StorageType.Double, () => SpecTypeId.SheetLength, graphics, IsTextType);
            Add(BuiltInParameter.LEADER_ARROWHEAD, "Leader Arrowhead", StorageType.ElementId, none, graphics, IsTextType);
        }

        /// <summary>Registers facts about a built-in parameter (H4 adds the ones its elements compute).</summary>
        internal static void Register(BuiltInParameter bip, string name, StorageType storage, ForgeTypeId spec,
            BuiltInParameterGroup group)
        {
            infos[bip] = new Info { Name = name, Storage = storage, Spec = () => spec, Group = group };
        }

        internal static string NameOf(BuiltInParameter bip)
        {
            if (infos.TryGetValue(bip, out var i))
            {
                return i.Name;
            }
            // In this stub, a built-in parameter that is not registered gets a name built from its
            // enum name. Pretty splits on underscores, drops empty words and any "PARAM" word,
            // keeps each first letter and lowercases the rest. So WALL_BASE_OFFSET becomes "Wall
            // Base Offset", which need not match the label Revit shows for that parameter.
            return Pretty(bip.ToString());
        }

        private static string Pretty(string s)
        {
            var words = s.Split('_').Where(w => w.Length > 0 && w != "PARAM").Select(w => w.Substring(0, 1) + w.Substring(1).ToLowerInvariant());
            return string.Join(" ", words);
        }

        internal static ForgeTypeId SpecOf(BuiltInParameter bip, StorageType storage)
        {
            if (infos.TryGetValue(bip, out var i) && i.Spec() != null)
            {
                return i.Spec();
            }
            switch (storage)
            {
                case StorageType.String:
                    return SpecTypeId.String.Text;
                case StorageType.Integer:
                    return SpecTypeId.Int.Integer;
                case StorageType.Double:
                    return SpecTypeId.Number;
                default:
                    return new ForgeTypeId();
            }
        }

        internal static ForgeTypeId GroupOf(BuiltInParameter bip) =>
            ParameterGroupInfo.ToGroupTypeId(infos.TryGetValue(bip, out var i) ? i.Group : BuiltInParameterGroup.INVALID);

        /// <summary>The implicit parameter an element carries for a built-in value (stored on first access), or null.</summary>
        internal static Parameter CreateImplicit(Element e, BuiltInParameter bip)
        {
            if (!infos.TryGetValue(bip, out var i) || i.Implicit == null || !i.Implicit(e))
            {
                return null;
            }
            var p = new Parameter(e, bip, i.Storage)
            {
                spec = i.Spec(),
                group = ParameterGroupInfo.ToGroupTypeId(i.Group),
                readOnly = i.ReadOnly,
                hasValue = false
            };
            e.parameters.Add(p);
            return p;
        }

        /// <summary>Creates the implicit parameters an element carries that it does not store yet.</summary>
        internal static void EnsureImplicit(Element e)
        {
            foreach (var kv in infos)
            {
                if (kv.Value.Implicit != null && !e.parameters.Any(p => p.builtIn == kv.Key) && kv.Value.Implicit(e))
                {
                    CreateImplicit(e, kv.Key);
                }
            }
        }

        /// <summary>A built-in parameter found by its display name (LookupParameter of "Comments", "Mark"...).</summary>
        internal static Parameter LookupByName(Element e, string name)
        {
            foreach (var kv in infos)
            {
                if (kv.Value.Name == name)
                {
                    var p = e.get_Parameter(kv.Key);
                    if (p != null)
                    {
                        return p;
                    }
                }
            }
            return null;
        }
    }
}
