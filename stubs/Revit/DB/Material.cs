// Part of the Revit API stand-in: Material, its assets (PropertySetElement with ThermalAsset / StructuralAsset,
// AppearanceAssetElement) and fill patterns (FillPatternElement). State lives in Element.Data.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum MaterialAspect
    {
        Structural = 1,
        Thermal = 2
    }

    /// <summary>
    /// Only Solid is defined here; Revit's ThermalMaterialType also has Gas and Liquid.
    /// </summary>
    public enum ThermalMaterialType
    {
        Solid = 3
    }

    /// <summary>
    /// Only Basic is defined here; Revit's StructuralAssetClass also has classes such as Concrete,
    /// Metal and Wood.
    /// </summary>
    public enum StructuralAssetClass
    {
        Basic = 1
    }

    /// <summary>
    /// No members are defined here, so Behavior only carries a cast number; Revit's
    /// StructuralBehavior has Isotropic, Orthotropic and TransverseIsotropic.
    /// </summary>
    public enum StructuralBehavior
    {
    }

    /// <summary>Helpers for the colors kept in Data as [r,g,b].</summary>
    internal static class DataColor
    {
        internal static Color Read(JObject data, string key, Color fallback)
        {
            return data[key] is JArray a && a.Count == 3 ? new Color((byte)(int)a[0], (byte)(int)a[1], (byte)(int)a[2]) : fallback;
        }

        internal static void Write(JObject data, string key, Color c)
        {
            data[key] = c == null ? null : new JArray(c.Red, c.Green, c.Blue);
        }
    }

    public partial class Material : Element
    {
        internal Material(Document document) : base(document)
        {
            SetCategory(BuiltInCategory.OST_Materials);
        }

        private void Change(Action a)
        {
            Document?.EnsureModifiable();
            a();
            Touch(ChangeKind.Parameter);
        }

        public static ElementId Create(Document document, string name)
        {
            if (document == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            }
            if (!IsNameUnique(document, name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + name + "\" is already in use.", "name");
            }
            document.EnsureModifiable();
            var m = new Material(document) { name = name };
            return document.AddElement(m).Id;
        }

        public static bool IsNameUnique(Document document, string name) =>
            !string.IsNullOrEmpty(name) && !document.AllElements().OfType<Material>().Any(m => m.Name == name);

        public override string Name
        {
            get => base.Name;
            set
            {
                if (value != base.Name && !IsNameUnique(Document, value))
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + value + "\" is already in use.", "name");
                }
                base.Name = value;
            }
        }

        public Color Color
        {
            get => DataColor.Read(Data, "color", new Color(127, 127, 127));
            set => Change(() => DataColor.Write(Data, "color", value));
        }

        public int Transparency
        {
            get => (int?)Data["transparency"] ?? 0;
            set => Change(() => Data["transparency"] = Math.Max(0, Math.Min(100, value)));
        }

        public string MaterialCategory
        {
            get => (string)Data["materialCategory"] ?? "";
            set => Change(() => Data["materialCategory"] = value ?? "");
        }

        public string MaterialClass
        {
            get => (string)Data["materialClass"] ?? "";
            set => Change(() => Data["materialClass"] = value ?? "");
        }

        public ElementId AppearanceAssetId
        {
            get => GetDataId("appearanceAssetId");
            set => Change(() => SetDataId("appearanceAssetId", value));
        }

        public ElementId StructuralAssetId
        {
            get => GetDataId("structuralAssetId");
            set => Change(() => SetDataId("structuralAssetId", value));
        }

        public ElementId ThermalAssetId
        {
            get => GetDataId("thermalAssetId");
            set => Change(() => SetDataId("thermalAssetId", value));
        }

        public ElementId CutForegroundPatternId
        {
            get => GetDataId("cutForegroundPatternId");
            set => Change(() => SetDataId("cutForegroundPatternId", value));
        }

        public Color CutForegroundPatternColor
        {
            get => DataColor.Read(Data, "cutForegroundPatternColor", new Color(0, 0, 0));
            set => Change(() => DataColor.Write(Data, "cutForegroundPatternColor", value));
        }

        public ElementId SurfaceForegroundPatternId
        {
            get => GetDataId("surfaceForegroundPatternId");
            set => Change(() => SetDataId("surfaceForegroundPatternId", value));
        }

        public Color SurfaceForegroundPatternColor
        {
            get => DataColor.Read(Data, "surfaceForegroundPatternColor", new Color(0, 0, 0));
            set => Change(() => DataColor.Write(Data, "surfaceForegroundPatternColor", value));
        }

        /// <summary>Uses a property set for the thermal or structural aspect (the id must be a PropertySetElement).</summary>
        public void SetMaterialAspectByPropertySet(MaterialAspect aspect, ElementId propertySetId)
        {
            if (!(Document.GetElement(propertySetId) is PropertySetElement ps))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not a property set element.", "propertySetId");
            }
            switch (aspect)
            {
                case MaterialAspect.Thermal:
                    if (ps.GetThermalAsset() == null)
                    {
                        throw new Autodesk.Revit.Exceptions.ArgumentException("The property set has no thermal asset.", "propertySetId");
                    }
                    ThermalAssetId = propertySetId;
                    break;
                case MaterialAspect.Structural:
                    if (ps.GetStructuralAsset() == null)
                    {
                        throw new Autodesk.Revit.Exceptions.ArgumentException("The property set has no structural asset.", "propertySetId");
                    }
                    StructuralAssetId = propertySetId;
                    break;
                default:
                    throw new Autodesk.Revit.Exceptions.ArgumentException("Only the thermal and structural aspects take a property set.", "aspect");
            }
        }
    }

    /// <summary>Thermal properties of a material (internal units).</summary>
    public partial class ThermalAsset : IDisposable
    {
        internal JObject Values = new JObject();

        public ThermalAsset(string name, ThermalMaterialType thermalMaterialType)
        {
            Name = name;
            ThermalMaterialType = thermalMaterialType;
        }

        internal ThermalAsset(JObject values)
        {
            Values = (JObject)values.DeepClone();
        }

        private double D(string k) => (double?)Values[k] ?? 0.0;

        public string Name
        {
            get => (string)Values["name"] ?? "";
            set => Values["name"] = value;
        }

        public ThermalMaterialType ThermalMaterialType
        {
            get => (ThermalMaterialType)((int?)Values["thermalMaterialType"] ?? 0);
            private set => Values["thermalMaterialType"] = (int)value;
        }

        public StructuralBehavior Behavior
        {
            get => (StructuralBehavior)((int?)Values["behavior"] ?? 0);
            set => Values["behavior"] = (int)value;
        }

        public double ThermalConductivity { get => D("thermalConductivity"); set => Values["thermalConductivity"] = value; }

        public double Density { get => D("density"); set => Values["density"] = value; }

        public double SpecificHeat { get => D("specificHeat"); set => Values["specificHeat"] = value; }

        public bool TransmitsLight
        {
            get => (bool?)Values["transmitsLight"] ?? false;
            set => Values["transmitsLight"] = value;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Structural properties of a material (internal units).</summary>
    public partial class StructuralAsset : IDisposable
    {
        internal JObject Values = new JObject();

        public StructuralAsset(string name, StructuralAssetClass structuralAssetClass)
        {
            Name = name;
            StructuralAssetClass = structuralAssetClass;
        }

        internal StructuralAsset(JObject values)
        {
            Values = (JObject)values.DeepClone();
        }

        private double D(string k) => (double?)Values[k] ?? 0.0;

        public string Name
        {
            get => (string)Values["name"] ?? "";
            set => Values["name"] = value;
        }

        public StructuralAssetClass StructuralAssetClass
        {
            get => (StructuralAssetClass)((int?)Values["class"] ?? 0);
            private set => Values["class"] = (int)value;
        }

        public StructuralBehavior Behavior
        {
            get => (StructuralBehavior)((int?)Values["behavior"] ?? 0);
            set => Values["behavior"] = (int)value;
        }

        public double Density { get => D("density"); set => Values["density"] = value; }

        public void Dispose()
        {
        }
    }

    /// <summary>An element holding a thermal or a structural asset.</summary>
    public partial class PropertySetElement : Element
    {
        internal PropertySetElement(Document document) : base(document)
        {
            SetCategory(BuiltInCategory.OST_PropertySet);
        }

        public static PropertySetElement Create(Document document, ThermalAsset thermalAsset)
        {
            if (thermalAsset == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("thermalAsset");
            }
            return CreateWith(document, thermalAsset.Name, "thermal", thermalAsset.Values);
        }

        public static PropertySetElement Create(Document document, StructuralAsset structuralAsset)
        {
            if (structuralAsset == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("structuralAsset");
            }
            return CreateWith(document, structuralAsset.Name, "structural", structuralAsset.Values);
        }

        private static PropertySetElement CreateWith(Document document, string name, string key, JObject values)
        {
            if (document == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            }
            if (!IsNameUnique(document, name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + name + "\" is already in use.", "name");
            }
            document.EnsureModifiable();
            var ps = new PropertySetElement(document) { name = name ?? "" };
            ps.Data[key] = values.DeepClone();
            return document.AddElement(ps);
        }

        public static bool IsNameUnique(Document document, string name) =>
            !document.AllElements().OfType<PropertySetElement>().Any(p => p.Name == name);

        public ThermalAsset GetThermalAsset() => Data["thermal"] is JObject o ? new ThermalAsset(o) : null;

        public StructuralAsset GetStructuralAsset() => Data["structural"] is JObject o ? new StructuralAsset(o) : null;
    }

    /// <summary>A rendering appearance asset element (its asset properties are kept as plain data).</summary>
    public partial class AppearanceAssetElement : Element
    {
        internal AppearanceAssetElement(Document document) : base(document)
        {
            SetCategory(BuiltInCategory.OST_AppearanceAsset);
        }

        /// <summary>
        /// A null document gives null here, where Revit throws an ArgumentNullException for the
        /// null argument.
        /// </summary>
        public static AppearanceAssetElement GetAppearanceAssetElementByName(Document document, string name) =>
            document?.AllElements().OfType<AppearanceAssetElement>().FirstOrDefault(a => a.Name == name);
    }

    public partial class FillPatternElement : Element
    {
        internal FillPatternElement(Document document) : base(document)
        {
            SetCategory(BuiltInCategory.OST_FillPatterns);
        }
    }
}
