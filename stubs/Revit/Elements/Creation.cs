// Part of the Revit API stand-in: the Autodesk.Revit.Creation namespace: ItemFactoryBase, Document (doc.Create),
// FamilyItemFactory (doc.FamilyCreate), Application (app.Create) and FamilyInstanceCreationData.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json.Linq;
using DBDocument = Autodesk.Revit.DB.Document;

namespace Autodesk.Revit.Creation
{
    public abstract partial class ItemFactoryBase : IDisposable
    {
        internal readonly DBDocument doc;

        internal ItemFactoryBase(DBDocument doc)
        {
            this.doc = doc;
        }

        /// <summary>A view-specific instance (detail component, annotation symbol) in a view.</summary>
        public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View specView)
        {
            if (specView == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("specView");
            }
            return Add(FamilyInstance.Make(doc, symbol, origin, null, null, StructuralType.NonStructural, specView));
        }

        public Group NewGroup(ICollection<ElementId> elementIds)
        {
            doc.EnsureModifiable();
            return Group.Make(doc, elementIds);
        }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            if (geometryCurve == null || sketchPlane == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException(geometryCurve == null ? "geometryCurve" : "sketchPlane");
            }
            Plane plane = sketchPlane.GetPlane();
            foreach (XYZ p in geometryCurve.Tessellate())
            {
                if (Math.Abs((p - plane.Origin).DotProduct(plane.Normal)) > 1e-6)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The curve is not in the sketch plane.", "geometryCurve");
                }
            }
            return (ModelCurve)CurveElement.Make(doc, geometryCurve, sketchPlane, null);
        }

        /// <summary>A dimension in a view along a line between references (segments when more than two).</summary>
        public Dimension NewDimension(View view, Line line, ReferenceArray references)
        {
            // A null view or line throws ArgumentException naming "references" in this stub,
            // whereas Revit throws ArgumentNullException for a null non-optional argument.
            if (view == null || line == null || references == null || references.Size < 2)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("A dimension needs a view, a line and two references.", "references");
            }
            doc.EnsureModifiable();
            var dim = new Dimension(doc);
            dim.SetOwnerViewId(view.Id);
            dim.Data["curve"] = line.ToJson();
            dim.Data["references"] = new JArray(references.Items.Select(r => (JToken)new JObject
            {
                ["id"] = r.ElementId.Value,
                ["key"] = r.GeometryKey,
            }));
            doc.AddElement(dim);
            return dim;
        }

        public void Dispose()
        {
        }

        private FamilyInstance Add(FamilyInstance fi)
        {
            doc.AddElement(fi);
            fi.Host?.Modify(ChangeKind.Geometry);
            return fi;
        }
    }

    /// <summary>doc.Create: element creation in a project.</summary>
    public partial class Document : ItemFactoryBase
    {
        internal Document(DBDocument doc) : base(doc)
        {
        }

        /// <summary>Creates the instances of a batch; returns their ids.</summary>
        public ICollection<ElementId> NewFamilyInstances2(List<FamilyInstanceCreationData> dataList)
        {
            if (dataList == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("dataList");
            }
            var ids = new List<ElementId>();
            foreach (FamilyInstanceCreationData d in dataList)
            {
                FamilyInstance fi = FamilyInstance.Make(doc, d.Symbol, d.Location, d.Host, d.Level, d.StructuralType, null);
                doc.AddElement(fi);
                fi.Host?.Modify(ChangeKind.Geometry);
                if (Math.Abs(d.RotateAngle) > 0)
                {
                    Line axis = d.Axis ?? Line.CreateUnbound(d.Location, XYZ.BasisZ);
                    fi.Location.Rotate(axis, d.RotateAngle);
                }
                ids.Add(fi.Id);
            }
            return ids;
        }
    }

    /// <summary>doc.FamilyCreate: forms in a family document.</summary>
    public partial class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(DBDocument doc) : base(doc)
        {
        }

        /// <summary>An extrusion of closed profiles drawn on a sketch plane, from 0 to end along the plane normal.</summary>
        public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
        {
            if (profile == null || profile.IsEmpty)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The profile is empty.", "profile");
            }
            if (sketchPlane == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("sketchPlane");
            }
            if (!doc.IsFamilyDocument)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Extrusions are created in family documents.");
            }
            var loops = new List<CurveLoop>();
            foreach (CurveArray arr in profile)
            {
                if (arr == null || arr.IsEmpty)
                {
                    continue;
                }
                CurveLoop loop = CurveLoop.Create(arr.Items);
                if (loop.IsOpen())
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("A profile loop is not closed.", "profile");
                }
                loops.Add(loop);
            }
            Plane plane = sketchPlane.GetPlane();
            if (loops.SelectMany(l => l.Points()).Any(p => Math.Abs((p - plane.Origin).DotProduct(plane.Normal)) > 1e-6))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The profile is not in the sketch plane.", "profile");
            }
            doc.EnsureModifiable();
            var ex = new Extrusion(doc) { name = "Extrusion" };
            ex.SetCategoryId(doc.OwnerFamily.FamilyCategoryId);
            ex.SetDataId("sketchPlaneId", sketchPlane.Id);
            ex.Data["profile"] = Element.LoopsToJson(loops);
            ex.Data["start"] = 0.0;
            ex.Data["end"] = end;
            ex.Data["solid"] = isSolid;
            ex.SetBuiltInParameter(BuiltInParameter.MATERIAL_ID_PARAM, StorageType.ElementId, ElementId.InvalidElementId);
            doc.AddElement(ex);
            return ex;
        }

        public ModelText NewModelText(string text, ModelTextType modelTextType, SketchPlane sketchPlane, XYZ position,
            HorizontalAlign horizontalAlign, double depth)
        {
            if (sketchPlane == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("sketchPlane");
            }
            doc.EnsureModifiable();
            var mt = new ModelText(doc) { name = "Model Text" };
            mt.SetCategoryId(doc.OwnerFamily.FamilyCategoryId);
            mt.SetTypeIdRaw(modelTextType?.Id);
            mt.SetDataId("sketchPlaneId", sketchPlane.Id);
            mt.Data["text"] = text ?? "";
            mt.Data["position"] = (position ?? XYZ.Zero).ToJson();
            mt.Data["align"] = (int)horizontalAlign;
            mt.Data["depth"] = depth;
            doc.AddElement(mt);
            return mt;
        }
    }

    /// <summary>app.Create: geometry and binding objects.</summary>
    public partial class Application : IDisposable
    {
        internal Application(Autodesk.Revit.ApplicationServices.Application app)
        {
            App = app;
        }

        internal Autodesk.Revit.ApplicationServices.Application App { get; }

        public CategorySet NewCategorySet() => new CategorySet();

        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);

        public void Dispose()
        {
        }
    }

    /// <summary>What NewFamilyInstances2 creates: a symbol at a location, optionally hosted, on a level, rotated.</summary>
    public partial class FamilyInstanceCreationData
    {
        public FamilyInstanceCreationData(XYZ location, FamilySymbol symbol, StructuralType structuralType)
            : this(location, symbol, null, null, structuralType)
        {
        }

        public FamilyInstanceCreationData(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
            : this(location, symbol, null, level, structuralType)
        {
        }

        public FamilyInstanceCreationData(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType)
        {
            Location = location;
            Symbol = symbol;
            Host = host;
            Level = level;
            StructuralType = structuralType;
        }

        internal XYZ Location { get; }
        internal FamilySymbol Symbol { get; }
        internal Element Host { get; }
        internal Level Level { get; }
        internal StructuralType StructuralType { get; }

        /// <summary>The rotation axis (RotateAngle is applied about it after placement).</summary>
        public Line Axis { get; set; }

        public double RotateAngle { get; set; }
    }
}
