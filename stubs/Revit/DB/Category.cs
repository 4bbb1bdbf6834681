// Part of the Revit API stand-in: Category, Categories (Document.Settings.Categories), CategoryNameMap, subcategories,
// GraphicsStyle and Color.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum CategoryType
    {
        Invalid = 0,
        Model = 1,
        Annotation = 2,
        Internal = 3,
        AnalyticalModel = 4
    }

    /// <summary>
    /// Only Projection is defined in this stub, while the Revit API enum also has a Cut value for
    /// the style used where elements are cut.
    /// </summary>
    public enum GraphicsStyleType
    {
        Projection = 1
    }

    public partial class Category : IDisposable
    {
        private readonly Document document;
        internal string name;
        internal Category parent;
        internal Color lineColor;
        internal int? lineWeightProjection;
        internal ElementId materialId = ElementId.InvalidElementId;
        internal readonly List<Category> subCategories = new List<Category>();

        internal Category(Document document, ElementId id, string name, Category parent)
        {
            this.document = document;
            Id = id;
            this.name = name;
            this.parent = parent;
        }

        public ElementId Id { get; }

        public string Name
        {
            get => name;
            set
            {
                if (parent == null)
                {
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("A built-in category cannot be renamed.");
                }
                document.EnsureModifiable();
                name = value;
            }
        }

        public BuiltInCategory BuiltInCategory =>
            Id.Value < 0 && Enum.IsDefined(typeof(BuiltInCategory), (int)Id.Value) ? (BuiltInCategory)(int)Id.Value : BuiltInCategory.INVALID;

        public Category Parent => parent;

        public CategoryType CategoryType => parent?.CategoryType ?? CategoryInfo.TypeOf(BuiltInCategory);

        public bool AllowsBoundParameters => parent == null && CategoryType == CategoryType.Model
            || parent == null && CategoryInfo.AllowsParameters(BuiltInCategory);

        public bool CanAddSubcategory => parent == null;

        public CategoryNameMap SubCategories
        {
            get
            {
                var map = new CategoryNameMap();
                foreach (var c in subCategories)
                {
                    map.Insert(c.Name, c);
                }
                return map;
            }
        }

        public Color LineColor
        {
            get => lineColor ?? new Color(0, 0, 0);
            set
            {
                document.EnsureModifiable();
                lineColor = value == null ? null : new Color(value.Red, value.Green, value.Blue);
            }
        }

        public Material Material
        {
            get => document.GetElement(materialId) as Material;
            set
            {
                document.EnsureModifiable();
                materialId = value?.Id ?? ElementId.InvalidElementId;
            }
        }

        /// <summary>The GraphicsStyle element of this category (created on first use).</summary>
        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType graphicsStyleType) => document.GetGraphicsStyle(this, graphicsStyleType);

        public static bool IsBuiltInCategory(ForgeTypeId categoryTypeId) =>
            categoryTypeId != null && categoryTypeId.TypeId.StartsWith("autodesk.revit.category", StringComparison.Ordinal);

        public void Dispose()
        {
        }

        public override string ToString() => GetType().FullName;
    }

    /// <summary>Names and kinds of built-in categories.</summary>
    internal static class CategoryInfo
    {
        private static readonly Dictionary<BuiltInCategory, string> names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_Walls, "Walls" },
            { BuiltInCategory.OST_Floors, "Floors" },
            { BuiltInCategory.OST_Roofs, "Roofs" },
            { BuiltInCategory.OST_Ceilings, "Ceilings" },
            { BuiltInCategory.OST_Doors, "Doors" },
            { BuiltInCategory.OST_Windows, "Windows" },
            { BuiltInCategory.OST_GenericModel, "Generic Models" },
            { BuiltInCategory.OST_Lines, "Lines" },
            { BuiltInCategory.OST_DetailComponents, "Detail Items" },
            { BuiltInCategory.OST_Dimensions, "Dimensions" },
            { BuiltInCategory.OST_MultiCategoryTags, "Multi-Category Tags" },
            { BuiltInCategory.OST_WallTags, "Wall Tags" },
            { BuiltInCategory.OST_TextNotes, "Text Notes" },
            { BuiltInCategory.OST_Levels, "Levels" },
            { BuiltInCategory.OST_Grids, "Grids" },
            { BuiltInCategory.OST_Views, "Views" },
            { BuiltInCategory.OST_Sheets, "Sheets" },
            { BuiltInCategory.OST_Materials, "Materials" },
            { BuiltInCategory.OST_ProjectInformation, "Project Information" },
            { BuiltInCategory.OST_StructuralColumns, "Structural Columns" },
            { BuiltInCategory.OST_StructuralFraming, "Structural Framing" },
            { BuiltInCategory.OST_StructuralFoundation, "Structural Foundations" },
            { BuiltInCategory.OST_Columns, "Columns" },
            { BuiltInCategory.OST_Furniture, "Furniture" },
            { BuiltInCategory.OST_LightingFixtures, "Lighting Fixtures" },
            { BuiltInCategory.OST_Lights, "Lights" },
            { BuiltInCategory.OST_RasterImages, "Raster Images" },
            { BuiltInCategory.OST_ProjectBasePoint, "Project Base Point" },
            { BuiltInCategory.OST_SharedBasePoint, "Survey Point" },
            { BuiltInCategory.OST_Elev, "Elevations" },
            { BuiltInCategory.OST_SWallRectOpening, "Rectangular Straight Wall Opening" },
            { BuiltInCategory.OST_ShaftOpening, "Shaft Openings" },
            { BuiltInCategory.OST_FloorOpening, "Floor Opening Cut" },
            { BuiltInCategory.OST_RoofOpening, "Roof Opening Cut" },
            { BuiltInCategory.OST_CeilingOpening, "Ceiling Opening Cut" },
            { BuiltInCategory.OST_ModelText, "Model Text" },
            { BuiltInCategory.OST_IOSModelGroups, "Model Groups" },
            { BuiltInCategory.OST_IOSDetailGroups, "Detail Groups" },
            { BuiltInCategory.OST_GenericAnnotation, "Generic Annotations" },
            { BuiltInCategory.OST_TitleBlocks, "Title Blocks" },
            { BuiltInCategory.OST_Rooms, "Rooms" },
            { BuiltInCategory.OST_Stairs, "Stairs" },
            { BuiltInCategory.OST_Railings, "Railings" },
            { BuiltInCategory.OST_CurtainWallPanels, "Curtain Panels" },
            { BuiltInCategory.OST_CurtainWallMullions, "Curtain Wall Mullions" },
            { BuiltInCategory.OST_Site, "Site" },
            { BuiltInCategory.OST_Topography, "Topography" },
            { BuiltInCategory.OST_PlumbingFixtures, "Plumbing Fixtures" },
            { BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment" },
            { BuiltInCategory.OST_ElectricalEquipment, "Electrical Equipment" },
            { BuiltInCategory.OST_ElectricalFixtures, "Electrical Fixtures" },
            { BuiltInCategory.OST_SpecialityEquipment, "Specialty Equipment" },
            { BuiltInCategory.OST_Casework, "Casework" },
            { BuiltInCategory.OST_Planting, "Planting" },
            { BuiltInCategory.OST_Entourage, "Entourage" },
            { BuiltInCategory.OST_Parking, "Parking" },
            { BuiltInCategory.OST_Mass, "Mass" },
            { BuiltInCategory.OST_Parts, "Parts" },
            { BuiltInCategory.OST_PropertySet, "Property Sets" },
            { BuiltInCategory.OST_AppearanceAsset, "Appearance Assets" },
            { BuiltInCategory.OST_FillPatterns, "Fill Patterns" },
            { BuiltInCategory.OST_Phases, "Phases" },
            { BuiltInCategory.OST_RvtLinks, "RVT Links" },
            { BuiltInCategory.OST_ImportObjectStyles, "Imports in Families" },
            { BuiltInCategory.OST_Cameras, "Cameras" },
            { BuiltInCategory.OST_Viewports, "Viewports" },
            { BuiltInCategory.OST_Schedules, "Schedules" },
            { BuiltInCategory.OST_Extrusions, "Extrusions" },
            { BuiltInCategory.OST_FilledRegion, "Filled region" },
            { BuiltInCategory.OST_WallsDefault, "Common Edges" },
        };

        private static readonly HashSet<BuiltInCategory> model = new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Roofs, BuiltInCategory.OST_Ceilings,
            BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows, BuiltInCategory.OST_GenericModel, BuiltInCategory.OST_Lines,
            BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_StructuralFoundation,
            BuiltInCategory.OST_Columns, BuiltInCategory.OST_Furniture, BuiltInCategory.OST_LightingFixtures, BuiltInCategory.OST_Lights,
            BuiltInCategory.OST_ModelText, BuiltInCategory.OST_IOSModelGroups, BuiltInCategory.OST_Rooms, BuiltInCategory.OST_Stairs,
            BuiltInCategory.OST_Railings, BuiltInCategory.OST_CurtainWallPanels, BuiltInCategory.OST_CurtainWallMullions,
            BuiltInCategory.OST_Site, BuiltInCategory.OST_Topography, BuiltInCategory.OST_PlumbingFixtures,
            BuiltInCategory.OST_MechanicalEquipment, BuiltInCategory.OST_ElectricalEquipment, BuiltInCategory.OST_ElectricalFixtures,
            BuiltInCategory.OST_SpecialityEquipment, BuiltInCategory.OST_Casework, BuiltInCategory.OST_Planting,
            BuiltInCategory.OST_Entourage, BuiltInCategory.OST_Parking, BuiltInCategory.OST_Mass, BuiltInCategory.OST_Parts,
            BuiltInCategory.OST_SWallRectOpening, BuiltInCategory.OST_ShaftOpening, BuiltInCategory.OST_FloorOpening,
            BuiltInCategory.OST_RoofOpening, BuiltInCategory.OST_CeilingOpening, BuiltInCategory.OST_ArcWallRectOpening,
            BuiltInCategory.OST_Extrusions, BuiltInCategory.OST_Toposolid, BuiltInCategory.OST_StackedWalls,
            BuiltInCategory.OST_Ramps, BuiltInCategory.OST_Fascia, BuiltInCategory.OST_Gutter, BuiltInCategory.OST_RoofSoffit,
            BuiltInCategory.OST_EdgeSlab, BuiltInCategory.OST_Cornices, BuiltInCategory.OST_Reveals, BuiltInCategory.OST_Fixtures,
            BuiltInCategory.OST_FurnitureSystems, BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_DuctCurves,
            BuiltInCategory.OST_PipeFitting, BuiltInCategory.OST_DuctFitting, BuiltInCategory.OST_Rebar, BuiltInCategory.OST_Assemblies,
            BuiltInCategory.OST_StructConnections, BuiltInCategory.OST_Signage, BuiltInCategory.OST_Hardscape,
            BuiltInCategory.OST_VerticalCirculation, BuiltInCategory.OST_AudioVisualDevices, BuiltInCategory.OST_FireProtection,
            BuiltInCategory.OST_MedicalEquipment, BuiltInCategory.OST_FoodServiceEquipment, BuiltInCategory.OST_TemporaryStructure,
            BuiltInCategory.OST_CurtaSystem, BuiltInCategory.OST_BuildingPad, BuiltInCategory.OST_Roads
        };

        private static readonly HashSet<BuiltInCategory> parameterHosts = new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_Materials, BuiltInCategory.OST_ProjectInformation, BuiltInCategory.OST_Views,
            BuiltInCategory.OST_Sheets, BuiltInCategory.OST_Levels, BuiltInCategory.OST_Grids, BuiltInCategory.OST_DetailComponents,
            BuiltInCategory.OST_GenericAnnotation, BuiltInCategory.OST_TitleBlocks, BuiltInCategory.OST_Areas,
            BuiltInCategory.OST_MEPSpaces, BuiltInCategory.OST_RasterImages, BuiltInCategory.OST_IOSDetailGroups,
            BuiltInCategory.OST_Schedules, BuiltInCategory.OST_Revisions
        };

        internal static string NameOf(BuiltInCategory c)
        {
            if (names.TryGetValue(c, out var n))
            {
                return n;
            }
            var s = c.ToString();
            if (s.StartsWith("OST_", StringComparison.Ordinal))
            {
                s = s.Substring(4);
            }
            var sb = new StringBuilder();
            for (var i = 0; i < s.Length; i++)
            {
                if (i > 0 && char.IsUpper(s[i]) && !char.IsUpper(s[i - 1]) && s[i - 1] != '_')
                {
                    sb.Append(' ');
                }
                sb.Append(s[i] == '_' ? ' ' : s[i]);
            }
            return sb.ToString();
        }

        internal static CategoryType TypeOf(BuiltInCategory c)
        {
            if (c == BuiltInCategory.INVALID)
            {
                return CategoryType.Invalid;
            }
            if (model.Contains(c))
            {
                return CategoryType.Model;
            }
            var s = c.ToString();
            if (s.Contains("Analytical"))
            {
                return CategoryType.AnalyticalModel;
            }
            if (s.EndsWith("Tags", StringComparison.Ordinal) || c == BuiltInCategory.OST_Dimensions || c == BuiltInCategory.OST_TextNotes
                || c == BuiltInCategory.OST_DetailComponents || c == BuiltInCategory.OST_GenericAnnotation
                || c == BuiltInCategory.OST_Levels || c == BuiltInCategory.OST_Grids || c == BuiltInCategory.OST_Elev
                || c == BuiltInCategory.OST_FilledRegion || c == BuiltInCategory.OST_RasterImages || c == BuiltInCategory.OST_TitleBlocks
                || c == BuiltInCategory.OST_SpotElevations || c == BuiltInCategory.OST_Viewports || c == BuiltInCategory.OST_IOSDetailGroups
                || c == BuiltInCategory.OST_RevisionClouds || c == BuiltInCategory.OST_Sections || c == BuiltInCategory.OST_Callouts)
            {
                return CategoryType.Annotation;
            }
            return CategoryType.Internal;
        }

        internal static bool AllowsParameters(BuiltInCategory c) => parameterHosts.Contains(c);
    }

    /// <summary>Document.Settings.Categories: every built-in category plus the document's subcategories.</summary>
    public partial class Categories : IEnumerable, IDisposable
    {
        private readonly Document document;
        private readonly Dictionary<long, Category> builtIn = new Dictionary<long, Category>();
        private readonly Dictionary<long, Category> subs = new Dictionary<long, Category>();

        internal Categories(Document document)
        {
            this.document = document;
        }

        public Category get_Item(BuiltInCategory categoryId) => GetById(new ElementId(categoryId));

        /// <summary>A category or subcategory by id, or null.</summary>
        internal Category GetById(ElementId id)
        {
            if (id == null || id == ElementId.InvalidElementId)
            {
                return null;
            }
            if (subs.TryGetValue(id.Value, out var sub))
            {
                return sub;
            }
            if (builtIn.TryGetValue(id.Value, out var c))
            {
                return c;
            }
            if (id.Value < 0 && id.Value >= int.MinValue && Enum.IsDefined(typeof(BuiltInCategory), (int)id.Value))
            {
                var bic = (BuiltInCategory)(int)id.Value;
                if (bic == BuiltInCategory.INVALID)
                {
                    return null;
                }
                c = new Category(document, id, CategoryInfo.NameOf(bic), null);
                builtIn[id.Value] = c;
                foreach (var s in subs.Values.Where(s => s.parentIdForLoad == id.Value))
                {
                    s.parent = c;
                    c.subCategories.Add(s);
                }
                return c;
            }
            return null;
        }

        public Category NewSubcategory(Category parentCategory, string name)
        {
            if (parentCategory == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("parentCategory");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is empty.", "name");
            }
            if (!parentCategory.CanAddSubcategory)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The category cannot have subcategories.", "parentCategory");
            }
            if (parentCategory.subCategories.Any(s => s.Name == name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(
                    "The subcategory \"" + name + "\" already exists.", "name");
            }
            document.EnsureModifiable();
            var id = new ElementId(document.nextId++);
            var sub = new Category(document, id, name, parentCategory) { parentIdForLoad = parentCategory.Id.Value };
            subs[id.Value] = sub;
            parentCategory.subCategories.Add(sub);
            return sub;
        }

        public IEnumerator GetEnumerator()
        {
            var list = new List<Category>();
            foreach (BuiltInCategory c in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (c != BuiltInCategory.INVALID && CategoryInfo.TypeOf(c) != CategoryType.Internal)
                {
                    list.Add(get_Item(c));
                }
            }
            return list.GetEnumerator();
        }

        public void Dispose()
        {
        }

        internal JArray SaveSubcategories()
        {
            var arr = new JArray();
            foreach (var s in subs.Values)
            {
                arr.Add(new JObject
                {
                    ["id"] = s.Id.Value,
                    ["parent"] = s.parentIdForLoad,
                    ["name"] = s.Name,
                    ["color"] = s.lineColor == null ? null : new JArray(s.lineColor.Red, s.lineColor.Green, s.lineColor.Blue),
                    ["lineWeight"] = s.lineWeightProjection,
                    ["materialId"] = s.materialId.Value
                });
            }
            foreach (var c in builtIn.Values.Where(c => c.lineColor != null || c.materialId != ElementId.InvalidElementId
                || c.lineWeightProjection.HasValue))
            {
                arr.Add(new JObject
                {
                    ["id"] = c.Id.Value,
                    ["builtIn"] = true,
                    ["color"] = c.lineColor == null ? null : new JArray(c.lineColor.Red, c.lineColor.Green, c.lineColor.Blue),
                    ["lineWeight"] = c.lineWeightProjection,
                    ["materialId"] = c.materialId.Value
                });
            }
            return arr;
        }

        internal void LoadSubcategories(JArray arr)
        {
            foreach (var c in builtIn.Values)
            {
                c.subCategories.Clear();
                c.lineColor = null;
                c.lineWeightProjection = null;
                c.materialId = ElementId.InvalidElementId;
            }
            subs.Clear();
            if (arr == null)
            {
                return;
            }
            foreach (var o in arr.OfType<JObject>().Where(o => (bool?)o["builtIn"] != true))
            {
                var id = new ElementId((long)o["id"]);
                var parentId = (long)o["parent"];
                var sub = new Category(document, id, (string)o["name"] ?? "", null) { parentIdForLoad = parentId };
                ReadStyle(sub, o);
                subs[id.Value] = sub;
            }
            foreach (var sub in subs.Values)
            {
                var parent = GetById(new ElementId(sub.parentIdForLoad));
                if (parent != null && sub.parent == null)
                {
                    sub.parent = parent;
                    if (!parent.subCategories.Contains(sub))
                    {
                        parent.subCategories.Add(sub);
                    }
                }
            }
            foreach (var o in arr.OfType<JObject>().Where(o => (bool?)o["builtIn"] == true))
            {
                var c = GetById(new ElementId((long)o["id"]));
                if (c != null)
                {
                    ReadStyle(c, o);
                }
            }
        }

        private static void ReadStyle(Category c, JObject o)
        {
            if (o["color"] is JArray col && col.Count == 3)
            {
                c.lineColor = new Color((byte)(int)col[0], (byte)(int)col[1], (byte)(int)col[2]);
            }
            c.lineWeightProjection = (int?)o["lineWeight"];
            var m = (long?)o["materialId"] ?? -1;
            c.materialId = new ElementId(m);
        }
    }

    public partial class Category
    {
        internal long parentIdForLoad;
    }

    public partial class CategoryNameMap : IEnumerable, IDisposable
    {
        private readonly List<KeyValuePair<string, Category>> items = new List<KeyValuePair<string, Category>>();

        public Category get_Item(string key)
        {
            foreach (var kv in items)
            {
                if (kv.Key == key)
                {
                    return kv.Value;
                }
            }
            throw new Autodesk.Revit.Exceptions.ArgumentException("The key \"" + key + "\" is not in the map.", "key");
        }

        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Category this[string key] => get_Item(key);

        public bool Contains(string key) => items.Any(kv => kv.Key == key);

        public bool Insert(string key, Category item)
        {
            if (Contains(key))
            {
                return false;
            }
            items.Add(new KeyValuePair<string, Category>(key, item));
            return true;
        }

        public IEnumerator GetEnumerator() => items.Select(kv => kv.Value).ToList().GetEnumerator();

        public void Dispose()
        {
        }
    }

    /// <summary>The style element of a category or subcategory (line style of model/detail curves).</summary>
    public partial class GraphicsStyle : Element
    {
        internal GraphicsStyle(Document document) : base(document)
        {
        }

        public Category GraphicsStyleCategory => Document?.GetCategory(GetDataId("styleCategoryId"));

        public GraphicsStyleType GraphicsStyleType => (GraphicsStyleType)((int?)Data["styleType"] ?? 1);

        public override string Name
        {
            get => GraphicsStyleCategory?.Name ?? base.Name;
            set => base.Name = value;
        }
    }

    public partial class Document
    {
        internal GraphicsStyle GetGraphicsStyle(Category category, GraphicsStyleType type)
        {
            foreach (var gs in AllElements().OfType<GraphicsStyle>())
            {
                if (gs.GetDataId("styleCategoryId") == category.Id && gs.GraphicsStyleType == type)
                {
                    return gs;
                }
            }
            var style = new GraphicsStyle(this) { name = category.Name };
            style.SetDataId("styleCategoryId", category.Id);
            style.Data["styleType"] = (int)type;
            style.SetCategoryId(category.Parent?.Id ?? category.Id);
            if (IsModifiable)
            {
                AddElement(style);
                return style;
            }
            loading++;
            try
            {
                AddElement(style);
            }
            finally
            {
                loading--;
            }
            return style;
        }
    }

    public partial class Color : IDisposable
    {
        private readonly bool valid;

        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
            valid = true;
        }

        public byte Red { get; set; }

        public byte Green { get; set; }

        public byte Blue { get; set; }

        public override bool Equals(object obj) => obj is Color c && c.valid == valid && c.Red == Red && c.Green == Green && c.Blue == Blue;

        public override int GetHashCode() => (Red << 16) | (Green << 8) | Blue;

        public void Dispose()
        {
        }
    }
}
