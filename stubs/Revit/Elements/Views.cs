// Part of the Revit API stand-in: Autodesk.Revit.DB.View, ViewPlan, ViewSheet, ViewSheetSet, ViewSet,
// ViewFamilyType, ViewType, ViewFamily.
//
// View Data: "viewType" (ViewType name or value), "scale" (int), "genLevelId", "sketchPlaneId", "templateId",
//   "hiddenCategories" ([category ids]), "cropActive" (bool), "viewDirection", "origin", "isTemplate".
// ViewFamilyType Data: "viewFamily" (ViewFamily name or value).  ViewSheetSet Data: "viewIds" ([ids]).
// ViewSheet Data: "sheetNumber".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class View : Element
    {
        static View()
        {
            // A view-scoped collector shows the model elements whose category the view does not hide.
            ShowsElementHook = (view, e) => e.categoryId == ElementId.InvalidElementId || !view.GetCategoryHidden(e.categoryId);
        }

        internal override IEnumerable<BuiltInParameter> ComputedParameterIds() => new[]
        {
            BuiltInParameter.VIEW_SCALE,
            BuiltInParameter.VIEWER_CROP_REGION,
            BuiltInParameter.VIEW_NAME,
        };

        internal override void OnStateLoaded()
        {
            base.OnStateLoaded();
            RestoreKindCategory();
        }

        internal View(Document document) : base(document)
        {
            SetKindCategory(BuiltInCategory.OST_Views);
        }

        public ViewType ViewType
        {
            get
            {
                JToken t = Data["viewType"];
                if (t == null || t.Type == JTokenType.Null)
                {
                    return DefaultViewType;
                }
                if (t.Type == JTokenType.Integer)
                {
                    return (ViewType)(int)t;
                }
                return Enum.TryParse((string)t, true, out ViewType vt) ? vt : DefaultViewType;
            }
        }

        internal virtual ViewType DefaultViewType => ViewType.Undefined;

        public Level GenLevel => Document?.GetElement(GetDataId("genLevelId")) as Level;

        /// <summary>The view's work plane; a plan without one gets its level's plane (when the document can be modified).</summary>
        public SketchPlane SketchPlane
        {
            get
            {
                var sp = Document?.GetElement(GetDataId("sketchPlaneId")) as SketchPlane;
                if (sp == null && GenLevel != null && Document.IsModifiable)
                {
                    sp = SketchPlane.Create(Document, GenLevel.Id);
                    Modify(ChangeKind.Other);
                    SetDataId("sketchPlaneId", sp.Id);
                }
                return sp;
            }
            set
            {
                Modify(ChangeKind.Other);
                SetDataId("sketchPlaneId", value?.Id);
            }
        }

        public int Scale
        {
            get => (int)DataDouble("scale", 100);
            set
            {
                if (value < 1 || value > 24000)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("value");
                }
                Modify(ChangeKind.Parameter);
                Data["scale"] = value;
            }
        }

        public ElementId ViewTemplateId
        {
            get => GetDataId("templateId");
            set
            {
                Modify(ChangeKind.Parameter);
                SetDataId("templateId", value);
            }
        }

        public bool IsTemplate => DataBool("isTemplate");

        public bool CanBePrinted => ViewType != ViewType.Schedule && ViewType != ViewType.ProjectBrowser && ViewType != ViewType.SystemBrowser;

        public XYZ ViewDirection => DataXYZ("viewDirection") ?? XYZ.BasisZ;

        public bool CropBoxActive
        {
            get => DataBool("cropActive");
            set
            {
                Modify(ChangeKind.Parameter);
                Data["cropActive"] = value;
            }
        }

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            if (categoryId == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("categoryId");
            }
            Modify(ChangeKind.Other);
            var ids = HiddenCategoryIds();
            ids.Remove(categoryId.Value);
            if (hide)
            {
                ids.Add(categoryId.Value);
            }
            Data["hiddenCategories"] = new JArray(ids.OrderBy(x => x));
        }

        public bool GetCategoryHidden(ElementId categoryId) => HiddenCategoryIds().Contains(categoryId.Value);

        private HashSet<long> HiddenCategoryIds()
        {
            var res = new HashSet<long>();
            if (Data["hiddenCategories"] is JArray arr)
            {
                foreach (JToken t in arr)
                {
                    res.Add((long)t);
                }
            }
            return res;
        }

        internal override Parameter ComputeParameter(BuiltInParameter bip)
        {
            switch (bip)
            {
                case BuiltInParameter.VIEW_SCALE:
                    return Computed(bip, StorageType.Integer, Scale, false);
                case BuiltInParameter.VIEWER_CROP_REGION:
                    return Computed(bip, StorageType.Integer, CropBoxActive ? 1 : 0, false);
                case BuiltInParameter.VIEW_NAME:
                    return Computed(bip, StorageType.String, Name, false);
                default:
                    return null;
            }
        }

        internal override bool SetComputedParameter(BuiltInParameter bip, object value)
        {
            switch (bip)
            {
                case BuiltInParameter.VIEW_SCALE:
                    Scale = ToInt(value);
                    return true;
                case BuiltInParameter.VIEWER_CROP_REGION:
                    CropBoxActive = ToInt(value) != 0;
                    return true;
                case BuiltInParameter.VIEW_NAME:
                    Name = value as string;
                    return true;
                default:
                    return base.SetComputedParameter(bip, value);
            }
        }

        /// <summary>View names are unique in a document.</summary>
        public override string Name
        {
            get => base.Name;
            set
            {
                if (Document != null && Document.AllElements().OfType<View>().Any(v => v != this && v.Name == value && v.IsTemplate == IsTemplate))
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + value + "\" is already in use.", "value");
                }
                base.Name = value;
            }
        }

        internal static string UniqueName(Document doc, string name)
        {
            string candidate = name;
            int i = 1;
            while (doc.AllElements().OfType<View>().Any(v => v.Name == candidate))
            {
                candidate = name + " (" + i++ + ")";
            }
            return candidate;
        }
    }

    public partial class ViewPlan : View
    {
        internal ViewPlan(Document document) : base(document)
        {
        }

        internal override ViewType DefaultViewType => ViewType.FloorPlan;

        /// <summary>A plan of a level (named after it) with a sketch plane at the level elevation.</summary>
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var vft = document.GetElement(viewFamilyTypeId) as ViewFamilyType;
            if (vft == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not a ViewFamilyType.", "viewFamilyTypeId");
            }
            var level = document.GetElement(levelId) as Level;
            if (level == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not a Level.", "levelId");
            }
            ViewType type;
            switch (vft.ViewFamily)
            {
                case ViewFamily.FloorPlan: type = ViewType.FloorPlan; break;
                case ViewFamily.CeilingPlan: type = ViewType.CeilingPlan; break;
                case ViewFamily.StructuralPlan: type = ViewType.EngineeringPlan; break;
                case ViewFamily.AreaPlan: type = ViewType.AreaPlan; break;
                default:
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The ViewFamilyType is not a plan type.", "viewFamilyTypeId");
            }
            var plan = new ViewPlan(document);
            plan.name = UniqueName(document, level.Name);
            plan.SetTypeIdRaw(viewFamilyTypeId);
            plan.SetLevelId(levelId);
            plan.Data["viewType"] = type.ToString();
            plan.Data["scale"] = 100;
            plan.SetDataId("genLevelId", levelId);
            plan.Data["viewDirection"] = (type == ViewType.CeilingPlan ? -XYZ.BasisZ : XYZ.BasisZ).ToJson();
            document.AddElement(plan);
            SketchPlane sp = SketchPlane.Create(document, levelId);
            plan.SetDataId("sketchPlaneId", sp.Id);
            return plan;
        }
    }

    public partial class ViewSheet : View
    {
        internal ViewSheet(Document document) : base(document)
        {
            SetKindCategory(BuiltInCategory.OST_Sheets);
        }

        internal override ViewType DefaultViewType => ViewType.DrawingSheet;
    }

    /// <summary>A named set of views and sheets to print.</summary>
    public partial class ViewSheetSet : Element
    {
        internal ViewSheetSet(Document document) : base(document)
        {
        }

        public ViewSet Views
        {
            get
            {
                var set = new ViewSet();
                if (Data["viewIds"] is JArray arr && Document != null)
                {
                    foreach (JToken t in arr)
                    {
                        if (Document.GetElement(new ElementId((long)t)) is View v)
                        {
                            set.Insert(v);
                        }
                    }
                }
                return set;
            }
            set
            {
                Modify(ChangeKind.Other);
                Data["viewIds"] = new JArray(value.Cast<View>().Select(v => v.Id.Value));
            }
        }
    }

    public partial class ViewSet : IEnumerable, IDisposable
    {
        private readonly List<View> items = new List<View>();

        public ViewSet()
        {
        }

        public bool Insert(View item)
        {
            if (item == null || items.Contains(item))
            {
                return false;
            }
            items.Add(item);
            return true;
        }

        public IEnumerator GetEnumerator() => items.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public partial class ViewFamilyType : ElementType
    {
        internal ViewFamilyType(Document document) : base(document)
        {
        }

        public ViewFamily ViewFamily
        {
            get
            {
                JToken t = Data["viewFamily"];
                if (t == null || t.Type == JTokenType.Null)
                {
                    return ViewFamily.Invalid;
                }
                if (t.Type == JTokenType.Integer)
                {
                    return (ViewFamily)(int)t;
                }
                return Enum.TryParse((string)t, true, out ViewFamily vf) ? vf : ViewFamily.Invalid;
            }
        }
    }

    /// <summary>
    /// Only a subset of Revit's view types is defined here. Revit also has Elevation, Section,
    /// DraftingView, Legend and others, so a stored name such as "Section" fails Enum.TryParse and
    /// the view reports its DefaultViewType instead.
    /// </summary>
    public enum ViewType
    {
        Undefined = 0,
        FloorPlan = 1,
        CeilingPlan = 2,
        ThreeD = 4,
        Schedule = 5,
        DrawingSheet = 6,
        ProjectBrowser = 7,
        SystemBrowser = 12,
        EngineeringPlan = 115,
        AreaPlan = 116,
    }

    /// <summary>
    /// Only plan families are defined here. Revit also has families such as Elevation, Section and
    /// ThreeDimensional, so a ViewFamilyType stored with one of those names reads back as Invalid.
    /// </summary>
    public enum ViewFamily
    {
        Invalid = 0,
        FloorPlan = 109,
        CeilingPlan = 110,
        AreaPlan = 111,
        StructuralPlan = 115,
    }
}
