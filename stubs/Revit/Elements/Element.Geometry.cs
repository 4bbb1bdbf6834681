// Part of the Revit API stand-in: the geometry side of Autodesk.Revit.DB.Element (references, generating elements,
// material quantities) and the Location classes (LocationPoint, LocationCurve), plus Data helpers for element kinds.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        /// <summary>The face (or other geometry object) a reference names, from this element's geometry.</summary>
        public GeometryObject GetGeometryObjectFromReference(Reference reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException(nameof(reference));
            }
            if (reference.ElementId != Id)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The reference does not belong to this element.", "reference");
            }
            if (reference.GeometryKey == null)
            {
                return null;
            }
            return FindFace(reference.GeometryKey);
        }

        /// <summary>Elements whose presence created the geometry object: the element itself, or the insert that cut a hole face.</summary>
        public ICollection<ElementId> GetGeneratingElementIds(GeometryObject geometryObject)
        {
            var res = new List<ElementId>();
            if (geometryObject is Face f)
            {
                foreach (ElementId id in f.GeneratingIds)
                {
                    if (!res.Contains(id))
                    {
                        res.Add(id);
                    }
                }
            }
            if (res.Count == 0)
            {
                res.Add(Id);
            }
            return res;
        }

        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials)
        {
            // With returnPaintMaterials set to true, this stub always returns an empty list,
            // unlike Revit, which returns the materials applied to the element's faces with the
            // Paint tool.
            if (returnPaintMaterials)
            {
                return new List<ElementId>();
            }
            return MaterialQuantities().Keys.ToList();
        }

        public double GetMaterialVolume(ElementId materialId)
        {
            return MaterialQuantities().TryGetValue(materialId, out var q) ? q.Volume : 0;
        }

        public double GetMaterialArea(ElementId materialId, bool usePaintMaterial)
        {
            // With usePaintMaterial set to true, this stub always gives 0, whereas Revit gives the
            // area covered by that painted material.
            if (usePaintMaterial)
            {
                return 0;
            }
            return MaterialQuantities().TryGetValue(materialId, out var q) ? q.Area : 0;
        }

        /// <summary>Volume (cubic feet) and area (square feet) per material; element kinds override.</summary>
        internal virtual Dictionary<ElementId, (double Volume, double Area)> MaterialQuantities()
        {
            return new Dictionary<ElementId, (double Volume, double Area)>();
        }

        internal Face FindFace(string key)
        {
            GeometryElement g = BuildGeometry(new Options { ComputeReferences = true });
            if (g == null)
            {
                return null;
            }
            return g.AllSolids().SelectMany(s => s.FaceList).FirstOrDefault(f => f.StableKey == key && f.Owner == this);
        }

        // --- Location hooks used by LocationPoint / LocationCurve ---

        internal virtual XYZ GetLocationPointValue() => null;

        internal virtual void SetLocationPointValue(XYZ point)
        {
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("The element has no location point.");
        }

        internal virtual double GetLocationRotation() => 0;

        internal virtual void SetLocationRotation(double angle)
        {
        }

        internal virtual Curve GetLocationCurveValue() => null;

        /// <summary>Moves/rotates an element that has neither a point nor a curve location (slabs, roofs...).</summary>
        internal virtual bool TransformBy(Transform transform) => false;

        internal virtual void SetLocationCurveValue(Curve curve)
        {
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("The element has no location curve.");
        }

        // --- Default category of an element kind ---

        private BuiltInCategory? kindCategory;

        /// <summary>Sets the category a kind always has; a model-file record without "category" keeps it.</summary>
        internal void SetKindCategory(BuiltInCategory category)
        {
            kindCategory = category;
            SetCategory(category);
        }

        /// <summary>Called from OnStateLoaded of the kinds: restores the kind's category when the record had none.</summary>
        internal void RestoreKindCategory()
        {
            if ((categoryId == null || categoryId == ElementId.InvalidElementId) && kindCategory.HasValue)
            {
                SetCategory(kindCategory.Value);
            }
        }

        // --- Data helpers for element kinds ---

        internal double DataDouble(string key, double fallback = 0)
        {
            JToken t = Data[key];
            return t == null || t.Type == JTokenType.Null ? fallback : (double)t;
        }

        internal bool DataBool(string key, bool fallback = false)
        {
            JToken t = Data[key];
            return t == null || t.Type == JTokenType.Null ? fallback : (bool)t;
        }

        internal string DataString(string key)
        {
            JToken t = Data[key];
            return t == null || t.Type == JTokenType.Null ? null : (string)t;
        }

        internal XYZ DataXYZ(string key) => XYZ.FromJson(Data[key]);

        internal Curve DataCurve(string key) => Curve.FromJson(Data[key]);

        /// <summary>A list of loops: the first the outer boundary, the rest holes.</summary>
        internal List<CurveLoop> DataLoops(string key)
        {
            var res = new List<CurveLoop>();
            if (!(Data[key] is JArray arr) || arr.Count == 0)
            {
                return res;
            }
            // One loop given directly (a list of curves or of points) or a list of loops.
            bool single = arr[0] is JObject || (arr[0] is JArray a0 && a0.Count > 0 && a0[0].Type != JTokenType.Array && !(a0[0] is JObject));
            if (single)
            {
                res.Add(CurveLoop.FromJson(arr));
                return res;
            }
            if (arr[0] is JArray first && first.Count == 2 && first[0] is JArray p && p.Count == 3 && p[0].Type != JTokenType.Array)
            {
                // [[p0,p1],[p0,p1],..]: one loop of line segments.
                res.Add(CurveLoop.FromJson(arr));
                return res;
            }
            foreach (JToken t in arr)
            {
                res.Add(CurveLoop.FromJson(t));
            }
            return res;
        }

        internal static JArray LoopsToJson(IEnumerable<CurveLoop> loops) => new JArray(loops.Select(l => (JToken)l.ToJson()));

        /// <summary>Records a change (throws outside a transaction) before the element's data is changed.</summary>
        internal void Modify(ChangeKind kind = ChangeKind.Geometry)
        {
            Touch(kind);
        }

        /// <summary>Elevation of this element's level (0 without one).</summary>
        internal double LevelElevation() => LevelElevationOf(LevelId);

        internal double LevelElevationOf(ElementId levelId)
        {
            if (Document == null || levelId == null || levelId == ElementId.InvalidElementId)
            {
                return 0;
            }
            return (Document.GetElement(levelId) as Level)?.Elevation ?? 0;
        }

        /// <summary>A computed parameter of this element.</summary>
        internal Parameter Computed(BuiltInParameter bip, StorageType storage, object value, bool readOnly = true)
        {
            ElementKindParameters.Ensure();
            return Parameter.CreateComputed(this, bip, storage, value, readOnly);
        }

        internal static double ToDouble(object value)
        {
            switch (value)
            {
                case null: return 0;
                case double d: return d;
                case int i: return i;
                case long l: return l;
                case ElementId id: return id.Value;
                case string s: return double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                default: return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        internal static int ToInt(object value) => (int)Math.Round(ToDouble(value));
    }

    public partial class Location : IDisposable
    {
        internal Location()
        {
        }

        internal Element Owner { get; set; }

        public bool Move(XYZ translation)
        {
            if (Owner == null)
            {
                return false;
            }
            if (this is LocationPoint lp)
            {
                lp.Point = lp.Point + translation;
                return true;
            }
            if (this is LocationCurve lc)
            {
                lc.Curve = lc.Curve.CreateTransformed(Transform.CreateTranslation(translation));
                return true;
            }
            return Owner.TransformBy(Transform.CreateTranslation(translation));
        }

        public bool Rotate(Line axis, double angle)
        {
            if (Owner == null)
            {
                return false;
            }
            XYZ origin = axis.Origin;
            XYZ dir = axis.Direction;
            Transform t = Transform.CreateRotationAtPoint(dir, angle, origin);
            if (this is LocationPoint lp)
            {
                lp.Point = t.OfPoint(lp.Point);
                if (dir.CrossProduct(XYZ.BasisZ).IsZeroLength())
                {
                    double sign = dir.Z > 0 ? 1 : -1;
                    Owner.SetLocationRotation(Owner.GetLocationRotation() + sign * angle);
                }
                return true;
            }
            if (this is LocationCurve lc)
            {
                lc.Curve = lc.Curve.CreateTransformed(t);
                return true;
            }
            return Owner.TransformBy(t);
        }

        /// <summary>
        /// The body is empty, so disposing does nothing here, unlike Revit, where Dispose releases
        /// the native object behind the managed wrapper.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public partial class LocationPoint : Location
    {
        internal LocationPoint(Element owner)
        {
            Owner = owner;
        }

        public XYZ Point
        {
            get => Owner.GetLocationPointValue();
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                Owner.SetLocationPointValue(value);
            }
        }

        /// <summary>Rotation about the vertical axis through the point, radians.</summary>
        public double Rotation => Owner.GetLocationRotation();
    }

    public partial class LocationCurve : Location
    {
        internal LocationCurve(Element owner)
        {
            Owner = owner;
        }

        public Curve Curve
        {
            get => Owner.GetLocationCurveValue();
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                Owner.SetLocationCurveValue(value);
            }
        }
    }
}
