// Part of the Revit API stand-in: family-document content: FamilyManager, FamilyParameter,
// GenericForm, Extrusion, ModelText, SketchPlane, HorizontalAlign, and the curve elements
// CurveElement, ModelCurve, ModelLine, ModelArc, DetailCurve, DetailLine, DetailArc.
//
// Extrusion Data: "profile" (loops in model coordinates on the sketch plane), "sketchPlaneId", "start", "end" (offsets
//   along the plane normal), "solid" (bool), "subcategoryId"; its material is the stored MATERIAL_ID_PARAM.
// ModelText Data: "text", "sketchPlaneId", "position", "align", "depth", "subcategoryId".
// SketchPlane Data: "plane" ({"origin","x","y"}).
// CurveElement Data: "curve", "sketchPlaneId", "lineStyleId"; detail curves have an owner view.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class FamilyManager : IDisposable
    {
        private readonly Document doc;

        internal FamilyManager(Document doc)
        {
            this.doc = doc;
        }

        private Family Owner => doc.OwnerFamily;

        public FamilyParameter get_Parameter(string name)
        {
            JObject def = Owner.ParameterDefinitions().OfType<JObject>().FirstOrDefault(p => (string)p["name"] == name);
            if (def == null)
            {
                // A parameter the types carry without a declaration.
                Parameter stored = TypeSymbols().SelectMany(s => s.parameters).FirstOrDefault(p => p.builtIn == BuiltInParameter.INVALID && p.name == name);
                if (stored == null)
                {
                    return null;
                }
                def = new JObject
                {
                    ["name"] = name,
                    ["storage"] = stored.storage.ToString(),
                    ["spec"] = stored.spec?.TypeId,
                    ["isInstance"] = false,
                };
                Owner.ParameterDefinitions().Add(def);
            }
            return new FamilyParameter(this, def);
        }

        public void Set(FamilyParameter familyParameter, int value) => SetValue(familyParameter, StorageType.Integer, value);

        public void Set(FamilyParameter familyParameter, string value) => SetValue(familyParameter, StorageType.String, value);

        /// <summary>Sets the value in the current type (creating the first type when the family has none).</summary>
        private void SetValue(FamilyParameter fp, StorageType given, object value)
        {
            if (fp == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("familyParameter");
            }
            doc.EnsureModifiable();
            if (fp.StorageType != given && !(given == StorageType.Integer && fp.StorageType == StorageType.Double))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(
                    "The storage type of the parameter is " + fp.StorageType + ", not " + given + ".", "value");
            }
            // When the family has no type yet, this stub creates a first type named after the
            // family and stores the value there, whereas Revit throws InvalidOperationException
            // because the current family type is invalid.
            FamilySymbol s = CurrentSymbol(true);
            Parameter p = s.parameters.FirstOrDefault(x => x.builtIn == BuiltInParameter.INVALID && x.name == fp.Definition.Name);
            if (p == null)
            {
                p = new Parameter(s, BuiltInParameter.INVALID, fp.StorageType)
                {
                    name = fp.Definition.Name,
                    spec = fp.SpecId,
                };
                s.parameters.Add(p);
            }
            s.Modify(ChangeKind.Parameter);
            p.value = Parameter.Normalize(fp.StorageType, given == StorageType.Integer && fp.StorageType == StorageType.Double
                ? (object)(double)(int)value : value);
            p.hasValue = true;
        }

        internal IEnumerable<FamilySymbol> TypeSymbols() =>
            doc.AllElements().OfType<FamilySymbol>().Where(s => s.GetDataId("familyId") == Owner.Id);

        private FamilySymbol CurrentSymbol(bool create)
        {
            FamilySymbol s = doc.GetElement(Owner.GetDataId("currentTypeId")) as FamilySymbol ?? TypeSymbols().FirstOrDefault();
            if (s == null && create)
            {
                s = new FamilySymbol(doc) { name = Owner.Name };
                s.SetCategoryId(Owner.FamilyCategoryId);
                s.SetDataId("familyId", Owner.Id);
                doc.AddElement(s);
                Owner.Modify(ChangeKind.Parameter);
                Owner.SetDataId("currentTypeId", s.Id);
            }
            return s;
        }

        /// <summary>
        /// The body is empty, so disposing does nothing here, unlike Revit, where Dispose releases
        /// the native object behind the managed wrapper.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public partial class FamilyParameter : IDisposable
    {
        private readonly FamilyManager manager;
        private readonly JObject def;

        internal FamilyParameter(FamilyManager manager, JObject def)
        {
            this.manager = manager;
            this.def = def;
        }

        public Definition Definition => new InternalDefinition((string)def["name"], BuiltInParameter.INVALID, SpecId, null);

        public StorageType StorageType => Family.ParseStorage((string)def["storage"]);

        internal ForgeTypeId SpecId => def["spec"] == null || def["spec"].Type == JTokenType.Null ? null : new ForgeTypeId((string)def["spec"]);

        /// <summary>
        /// As with FamilyManager, Dispose is empty in this stub, whereas in Revit it releases the
        /// native object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Base of family forms: visibility and subcategory.</summary>
    public partial class GenericForm : Element
    {
        internal GenericForm(Document document) : base(document)
        {
        }

        public bool IsSolid
        {
            get => DataBool("solid", true);
            set
            {
                Modify(ChangeKind.Geometry);
                Data["solid"] = value;
            }
        }

        /// <summary>The subcategory of the form (a subcategory of the family's category), null when none.</summary>
        public Category Subcategory
        {
            get
            {
                ElementId id = GetDataId("subcategoryId");
                return id == ElementId.InvalidElementId ? null : Document?.GetCategory(id);
            }
            set
            {
                Modify(ChangeKind.Other);
                SetDataId("subcategoryId", value?.Id);
            }
        }

        public SketchPlane SketchPlane => Document?.GetElement(GetDataId("sketchPlaneId")) as SketchPlane;
    }

    public partial class Extrusion : GenericForm
    {
        internal override IEnumerable<BuiltInParameter> ComputedParameterIds() => new[]
        {
            BuiltInParameter.EXTRUSION_START_PARAM,
            BuiltInParameter.EXTRUSION_END_PARAM,
        };

        internal Extrusion(Document document) : base(document)
        {
        }

        public double StartOffset
        {
            get => DataDouble("start");
            set
            {
                Modify(ChangeKind.Geometry);
                Data["start"] = value;
            }
        }

        public double EndOffset
        {
            get => DataDouble("end");
            set
            {
                Modify(ChangeKind.Geometry);
                Data["end"] = value;
            }
        }

        internal ElementId MaterialId => GetStoredValue(BuiltInParameter.MATERIAL_ID_PARAM) as ElementId ?? ElementId.InvalidElementId;

        internal override Parameter ComputeParameter(BuiltInParameter bip)
        {
            switch (bip)
            {
                case BuiltInParameter.EXTRUSION_START_PARAM:
                    return Computed(bip, StorageType.Double, StartOffset, false);
                case BuiltInParameter.EXTRUSION_END_PARAM:
                    return Computed(bip, StorageType.Double, EndOffset, false);
                default:
                    return null;
            }
        }

        internal override bool SetComputedParameter(BuiltInParameter bip, object value)
        {
            switch (bip)
            {
                case BuiltInParameter.EXTRUSION_START_PARAM:
                    Data["start"] = ToDouble(value);
                    return true;
                case BuiltInParameter.EXTRUSION_END_PARAM:
                    Data["end"] = ToDouble(value);
                    return true;
                default:
                    return base.SetComputedParameter(bip, value);
            }
        }

        internal override GeometryElement BuildGeometry(Options options)
        {
            if (!IsSolid)
            {
                return new GeometryElement();
            }
            Plane plane = SketchPlane?.GetPlane() ?? Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            var tag = new SolidFactory.FaceTag { Key = "form", Material = MaterialId };
            tag.Generating.Add(Id);
            Solid s = BuildSolid(DataLoops("profile"), plane, StartOffset, EndOffset, this, tag);
            return new GeometryElement(s == null ? new GeometryObject[0] : new GeometryObject[] { s });
        }

        /// <summary>Loops on a plane moved to start along the normal and extruded to end; all faces share one tag.</summary>
        internal static Solid BuildSolid(IList<CurveLoop> loops, Plane plane, double start, double end, Element owner,
            SolidFactory.FaceTag tag)
        {
            if (loops.Count == 0 || Math.Abs(end - start) < 1e-12)
            {
                return null;
            }
            XYZ n = plane.Normal;
            // The profile projected onto the plane and moved to start along the normal.
            XYZ Proj(XYZ v) => v - n * n.DotProduct(v);
            var move = new Transform(Proj(XYZ.BasisX), Proj(XYZ.BasisY), Proj(XYZ.BasisZ), n * (n.DotProduct(plane.Origin) + start));
            var placed = loops.Select(l => CurveLoop.Create(l.Select(c => c.CreateTransformed(move)).ToList())).ToList();
            return SolidFactory.Extrude(placed, n * (end - start), owner, tag, tag, (i, j) => tag);
        }
    }

    public partial class ModelTextType : ElementType
    {
        internal ModelTextType(Document document) : base(document)
        {
        }
    }

    /// <summary>
    /// Only Center is defined in this stub, while Revit's HorizontalAlign also has Left and Right.
    /// </summary>
    public enum HorizontalAlign
    {
        Center = 1,
    }

    public partial class ModelText : GenericForm
    {
        internal ModelText(Document document) : base(document)
        {
        }

        internal override Location GetLocation() => new LocationPoint(this);

        internal override XYZ GetLocationPointValue() => DataXYZ("position") ?? XYZ.Zero;

        internal override void SetLocationPointValue(XYZ point)
        {
            Modify(ChangeKind.Geometry);
            Data["position"] = point.ToJson();
        }
    }

    public partial class SketchPlane : Element
    {
        internal SketchPlane(Document document) : base(document)
        {
        }

        public static SketchPlane Create(Document document, Plane plane)
        {
            if (plane == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("plane");
            }
            var sp = new SketchPlane(document) { name = "" };
            sp.Data["plane"] = plane.ToJson();
            document.AddElement(sp);
            return sp;
        }

        public static SketchPlane Create(Document document, ElementId levelId)
        {
            double z = (document.GetElement(levelId) as Level)?.Elevation ?? 0;
            var sp = Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, z)));
            sp.SetLevelId(levelId);
            sp.name = document.GetElement(levelId)?.Name ?? "";
            return sp;
        }

        public Plane GetPlane() => Plane.FromJson(Data["plane"]) ?? Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
    }

    public partial class CurveElement : Element
    {
        internal override void OnStateLoaded()
        {
            base.OnStateLoaded();
            RestoreKindCategory();
        }

        internal CurveElement(Document document) : base(document)
        {
            SetKindCategory(BuiltInCategory.OST_Lines);
        }

        public Curve GeometryCurve
        {
            get => DataCurve("curve");
            set => SetLocationCurveValue(value);
        }

        /// <summary>The line style: a GraphicsStyle element.</summary>
        public Element LineStyle
        {
            get => Document?.GetElement(GetDataId("lineStyleId"));
            set
            {
                Modify(ChangeKind.Other);
                SetDataId("lineStyleId", value?.Id);
            }
        }

        internal override Location GetLocation() => Data["curve"] == null ? null : new LocationCurve(this);

        internal override Curve GetLocationCurveValue() => DataCurve("curve");

        internal override void SetLocationCurveValue(Curve curve)
        {
            Modify(ChangeKind.Geometry);
            Data["curve"] = curve.ToJson();
        }

        internal override GeometryElement BuildGeometry(Options options)
        {
            Curve c = DataCurve("curve");
            if (c == null)
            {
                return new GeometryElement();
            }
            c.GraphicsStyleId = GetDataId("lineStyleId");
            return new GeometryElement(new GeometryObject[] { c });
        }

        internal override BoundingBoxXYZ GetBoundingBox(View view)
        {
            Curve c = DataCurve("curve");
            if (c == null || !c.IsBound)
            {
                return null;
            }
            IList<XYZ> pts = c.Tessellate();
            return new BoundingBoxXYZ(pts.Aggregate(XYZ.Min), pts.Aggregate(XYZ.Max));
        }

        /// <summary>A model or detail curve of the class that fits the curve.</summary>
        internal static CurveElement Make(Document doc, Curve curve, SketchPlane plane, View view)
        {
            CurveElement e;
            if (view == null)
            {
                e = curve is Line ? new ModelLine(doc) : curve is Arc ? (CurveElement)new ModelArc(doc) : new ModelCurve(doc);
            }
            else
            {
                e = curve is Line ? new DetailLine(doc) : curve is Arc ? (CurveElement)new DetailArc(doc) : new DetailCurve(doc);
                e.SetOwnerViewId(view.Id);
            }
            e.Data["curve"] = curve.ToJson();
            if (plane != null)
            {
                e.SetDataId("sketchPlaneId", plane.Id);
            }
            doc.AddElement(e);
            return e;
        }
    }

    public partial class ModelCurve : CurveElement
    {
        internal ModelCurve(Document document) : base(document)
        {
        }
    }

    public partial class ModelLine : ModelCurve
    {
        internal ModelLine(Document document) : base(document)
        {
        }
    }

    public partial class ModelArc : ModelCurve
    {
        internal ModelArc(Document document) : base(document)
        {
        }
    }

    public partial class DetailCurve : CurveElement
    {
        internal DetailCurve(Document document) : base(document)
        {
        }
    }

    public partial class DetailLine : DetailCurve
    {
        internal DetailLine(Document document) : base(document)
        {
        }
    }

    public partial class DetailArc : DetailCurve
    {
        internal DetailArc(Document document) : base(document)
        {
        }
    }
}
