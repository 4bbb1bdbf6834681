// Part of the Revit API stand-in: Autodesk.Revit.DB.GeometryObject, Solid, Face, PlanarFace, CylindricalFace, Edge and
// their arrays. Solids are closed polyhedra (arc edges kept as arcs) made of faces that carry their outer and inner edge loops.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class GeometryObject : IDisposable
    {
        public ElementId GraphicsStyleId { get; internal set; } = ElementId.InvalidElementId;

        /// <summary>
        /// This Dispose does nothing in the stub; in Revit it releases the object's native
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public partial class Solid : GeometryObject
    {
        private readonly List<Face> faces;
        private EdgeArray edges;

        internal Solid(IEnumerable<Face> faces)
        {
            this.faces = faces.ToList();
            foreach (Face f in this.faces)
            {
                f.Solid = this;
            }
        }

        public FaceArray Faces
        {
            get
            {
                var arr = new FaceArray();
                foreach (Face f in faces)
                {
                    arr.Append(f);
                }
                return arr;
            }
        }

        public EdgeArray Edges
        {
            get
            {
                if (edges == null)
                {
                    edges = new EdgeArray();
                    var seen = new HashSet<Edge>();
                    foreach (Face f in faces)
                    {
                        foreach (EdgeArray loop in f.EdgeLoops)
                        {
                            foreach (Edge e in loop)
                            {
                                if (seen.Add(e))
                                {
                                    edges.Append(e);
                                }
                            }
                        }
                    }
                }
                return edges;
            }
        }

        /// <summary>Volume from the divergence theorem over the (tessellated) face loops.</summary>
        public double Volume
        {
            get
            {
                double v = 0;
                foreach (Face f in faces)
                {
                    foreach (List<XYZ> pts in f.LoopPolygons())
                    {
                        for (int i = 1; i + 1 < pts.Count; i++)
                        {
                            v += pts[0].DotProduct((pts[i] - pts[0]).CrossProduct(pts[i + 1] - pts[0]));
                        }
                    }
                }
                return Math.Abs(v / 6.0);
            }
        }

        internal IList<Face> FaceList => faces;

        internal Solid Transformed(Transform t) => new Solid(faces.Select(f => f.Transformed(t)));
    }

    public abstract partial class Face : GeometryObject
    {
        // Loops as lists of curves: the first is the outer loop (counterclockwise around the outward normal), the rest holes.
        internal readonly List<List<Curve>> Loops;
        private EdgeArrayArray edgeLoops;

        internal Face(List<List<Curve>> loops)
        {
            Loops = loops;
        }

        internal Solid Solid { get; set; }

        /// <summary>Element whose geometry holds the face and the face's stable name within it.</summary>
        internal Element Owner { get; set; }

        internal string StableKey { get; set; }

        internal List<ElementId> GeneratingIds { get; set; } = new List<ElementId>();

        public ElementId MaterialElementId { get; internal set; } = ElementId.InvalidElementId;

        public Reference Reference => Owner == null ? null : Reference.ForGeometry(Owner, StableKey);

        public abstract double Area { get; }

        public abstract XYZ ComputeNormal(UV point);

        public abstract XYZ Evaluate(UV params0);

        public EdgeArrayArray EdgeLoops
        {
            get
            {
                if (edgeLoops == null)
                {
                    edgeLoops = new EdgeArrayArray();
                    foreach (List<Curve> loop in Loops)
                    {
                        var arr = new EdgeArray();
                        foreach (Curve c in loop)
                        {
                            arr.Append(Edge.Shared(this, c));
                        }
                        edgeLoops.Append(arr);
                    }
                }
                return edgeLoops;
            }
        }

        public IList<CurveLoop> GetEdgesAsCurveLoops()
        {
            var res = new List<CurveLoop>();
            foreach (List<Curve> loop in Loops)
            {
                res.Add(CurveLoop.Create(loop.Select(c => c.Clone()).ToList()));
            }
            return res;
        }

        internal List<List<XYZ>> LoopPolygons()
        {
            var res = new List<List<XYZ>>();
            foreach (List<Curve> loop in Loops)
            {
                var pts = new List<XYZ>();
                foreach (Curve c in loop)
                {
                    IList<XYZ> t = c.Tessellate();
                    for (int i = 0; i < t.Count - 1; i++)
                    {
                        pts.Add(t[i]);
                    }
                }
                res.Add(pts);
            }
            return res;
        }

        internal abstract Face Transformed(Transform t);

        internal T CopyTagsTo<T>(T other) where T : Face
        {
            other.Owner = Owner;
            other.StableKey = StableKey;
            other.GeneratingIds = GeneratingIds;
            other.MaterialElementId = MaterialElementId;
            other.GraphicsStyleId = GraphicsStyleId;
            return other;
        }

        internal static List<List<Curve>> TransformLoops(List<List<Curve>> loops, Transform t) =>
            loops.Select(l => l.Select(c => c.CreateTransformed(t)).ToList()).ToList();
    }

    public partial class PlanarFace : Face
    {
        internal PlanarFace(XYZ normal, List<List<Curve>> loops) : base(loops)
        {
            FaceNormal = normal.Normalize();
            Origin = loops[0][0].GetEndPoint(0);
            XYZ x = (loops[0][0].GetEndPoint(1) - Origin);
            x = (x - FaceNormal * x.DotProduct(FaceNormal)).Normalize();
            if (x.IsZeroLength())
            {
                x = FaceNormal.AnyPerpendicular();
            }
            XVector = x;
            YVector = FaceNormal.CrossProduct(x).Normalize();
        }

        public XYZ FaceNormal { get; }

        public XYZ Origin { get; }

        public XYZ XVector { get; }

        public XYZ YVector { get; }

        public override double Area
        {
            get
            {
                double a = 0;
                foreach (List<XYZ> pts in LoopPolygons())
                {
                    a += CurveLoop.NewellVector(pts).DotProduct(FaceNormal) / 2;
                }
                return Math.Abs(a);
            }
        }

        public override XYZ ComputeNormal(UV point) => FaceNormal;

        public override XYZ Evaluate(UV params0) => Origin + XVector * params0.U + YVector * params0.V;

        internal override Face Transformed(Transform t) =>
            CopyTagsTo(new PlanarFace(t.OfVector(FaceNormal) * (t.HasReflection ? -1 : 1), TransformLoops(Loops, t)));
    }

    /// <summary>The side face of an extruded arc: a part of a cylinder around Axis through Origin.</summary>
    public partial class CylindricalFace : Face
    {
        private readonly double area;

        internal CylindricalFace(XYZ origin, XYZ axis, double radius, bool outward, double area, List<List<Curve>> loops)
            : base(loops)
        {
            Origin = origin;
            Axis = axis.Normalize();
            Radius = radius;
            Outward = outward;
            this.area = area;
        }

        public XYZ Origin { get; }

        public XYZ Axis { get; }

        internal double Radius { get; }

        // True when the outward normal points away from the axis.
        internal bool Outward { get; }

        /// <summary>
        /// In this stub the area is a fixed value passed to the constructor (from SolidFactory, arc
        /// length × extrusion length) and is not computed from the loops; Revit computes a face's
        /// area from its geometry.
        /// </summary>
        public override double Area => area;

        /// <summary>Normal at a point: U is the angle from the start of the outer loop, V the height along the axis.</summary>
        public override XYZ ComputeNormal(UV point)
        {
            XYZ p = Evaluate(point);
            XYZ radial = p - Origin;
            radial = (radial - Axis * radial.DotProduct(Axis)).Normalize();
            return Outward ? radial : -radial;
        }

        public override XYZ Evaluate(UV params0)
        {
            XYZ start = Loops[0][0].GetEndPoint(0) - Origin;
            XYZ radial = start - Axis * start.DotProduct(Axis);
            Transform rot = Transform.CreateRotation(Axis, params0.U);
            return Origin + Axis * (start.DotProduct(Axis) + params0.V) + rot.OfVector(radial);
        }

        internal override Face Transformed(Transform t) =>
            CopyTagsTo(new CylindricalFace(t.OfPoint(Origin), t.OfVector(Axis), Radius * t.Scale, Outward, area * t.Scale * t.Scale,
                TransformLoops(Loops, t)));
    }

    public partial class Edge : GeometryObject
    {
        private readonly Curve curve;
        private readonly List<Face> faces = new List<Face>();

        private Edge(Curve curve)
        {
            this.curve = curve;
        }

        /// <summary>The edge of a face curve: one object per geometric edge, shared by the faces of the same solid.</summary>
        internal static Edge Shared(Face face, Curve c)
        {
            Solid solid = face.Solid;
            if (solid != null)
            {
                XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1);
                foreach (Face other in solid.FaceList)
                {
                    if (other == face || !other.EdgeLoopsBuilt)
                    {
                        continue;
                    }
                    foreach (EdgeArray loop in other.EdgeLoops)
                    {
                        foreach (Edge e in loop)
                        {
                            XYZ ea = e.curve.GetEndPoint(0), eb = e.curve.GetEndPoint(1);
                            bool same = (ea.IsAlmostEqualTo(b, 1e-7) && eb.IsAlmostEqualTo(a, 1e-7)) ||
                                        (ea.IsAlmostEqualTo(a, 1e-7) && eb.IsAlmostEqualTo(b, 1e-7));
                            if (same && e.curve.GetType() == c.GetType() &&
                                e.curve.Evaluate(0.5, true).IsAlmostEqualTo(c.Evaluate(0.5, true), 1e-7) && !e.faces.Contains(face))
                            {
                                e.faces.Add(face);
                                return e;
                            }
                        }
                    }
                }
            }
            var edge = new Edge(c) { GraphicsStyleId = face.GraphicsStyleId };
            edge.faces.Add(face);
            return edge;
        }

        public Curve AsCurve() => curve.Clone();
    }

    public abstract partial class Face
    {
        internal bool EdgeLoopsBuilt => edgeLoops != null;
    }

    public partial class FaceArray : APIObjectArray<Face>
    {
    }

    public partial class EdgeArray : APIObjectArray<Edge>
    {
    }

    public partial class EdgeArrayArray : APIObjectArray<EdgeArray>
    {
    }

    /// <summary>Builds the stand-in's solids: extrusions of a profile (outer loop and holes) along a vector.</summary>
    internal static class SolidFactory
    {
        /// <summary>Tags of one face of a built solid.</summary>
        internal sealed class FaceTag
        {
            public string Key;
            public List<ElementId> Generating = new List<ElementId>();
            public ElementId Material = ElementId.InvalidElementId;
        }

        /// <summary>
        /// Extrudes loops (first outer, then holes; any orientation) by vector. baseTag/topTag name the caps (base = the
        /// profile's own position), sideTag(loop, curve) the side faces. Faces get outward normals and loops oriented
        /// counterclockwise (outer) and clockwise (holes) around them.
        /// </summary>
        internal static Solid Extrude(IList<CurveLoop> loops, XYZ vector, Element owner, FaceTag baseTag, FaceTag topTag,
            Func<int, int, FaceTag> sideTag)
        {
            if (loops == null || loops.Count == 0 || vector.IsZeroLength())
            {
                return null;
            }
            XYZ n = loops[0].AreaNormal().Normalize();
            if (n.IsZeroLength())
            {
                return null;
            }
            // Each curve keeps its index in the given loop (sideTag names faces by it).
            var oriented = new List<List<Curve>>();
            var origIndex = new List<List<int>>();
            for (int i = 0; i < loops.Count; i++)
            {
                List<Curve> curves = loops[i].ToList();
                List<int> idx = Enumerable.Range(0, curves.Count).ToList();
                bool ccw = loops[i].AreaNormal().DotProduct(n) > 0;
                if ((i == 0) != ccw)
                {
                    curves = Reverse(curves);
                    idx.Reverse();
                }
                oriented.Add(curves);
                origIndex.Add(idx);
            }
            if (vector.DotProduct(n) < 0)
            {
                n = -n;
                oriented = oriented.Select(Reverse).ToList();
                foreach (List<int> idx in origIndex)
                {
                    idx.Reverse();
                }
            }
            Transform move = Transform.CreateTranslation(vector);
            var faces = new List<Face>();

            // Top cap (moved profile, normal n) and base cap (reversed profile, normal -n).
            faces.Add(Tag(new PlanarFace(n, oriented.Select(l => l.Select(c => c.CreateTransformed(move)).ToList()).ToList()), owner, topTag));
            faces.Add(Tag(new PlanarFace(-n, oriented.Select(Reverse).ToList()), owner, baseTag));

            for (int i = 0; i < oriented.Count; i++)
            {
                for (int j = 0; j < oriented[i].Count; j++)
                {
                    Curve c = oriented[i][j];
                    XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1);
                    var loop = new List<Curve>
                    {
                        c,
                        Line.CreateBound(b, b + vector),
                        c.CreateTransformed(move).CreateReversed(),
                        Line.CreateBound(a + vector, a),
                    };
                    Face f;
                    if (c is Arc arc)
                    {
                        // Outward when the loop turns counterclockwise around n at this arc (outer loop of a convex bulge).
                        bool outward = arc.Normal.DotProduct(n) > 0;
                        f = new CylindricalFace(arc.Center, n, arc.Radius, outward, arc.Length * vector.GetLength(), new List<List<Curve>> { loop });
                    }
                    else
                    {
                        XYZ normal = (b - a).CrossProduct(vector).Normalize();
                        f = new PlanarFace(normal, new List<List<Curve>> { loop });
                    }
                    faces.Add(Tag(f, owner, sideTag?.Invoke(i, origIndex[i][j])));
                }
            }
            return new Solid(faces);
        }

        /// <summary>A box prism: rectangle (origin, along xDir by lx, along yDir by ly) extruded by vector.</summary>
        internal static Solid Box(XYZ origin, XYZ xDir, double lx, XYZ yDir, double ly, XYZ vector, Element owner, string keyPrefix,
            ElementId generating)
        {
            XYZ p0 = origin, p1 = origin + xDir * lx, p2 = p1 + yDir * ly, p3 = origin + yDir * ly;
            var loop = CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(p0, p1), Line.CreateBound(p1, p2), Line.CreateBound(p2, p3), Line.CreateBound(p3, p0),
            });
            FaceTag T(string k)
            {
                var t = new FaceTag { Key = keyPrefix + k };
                if (generating != null)
                {
                    t.Generating.Add(generating);
                }
                return t;
            }
            return Extrude(new List<CurveLoop> { loop }, vector, owner, T("base"), T("top"), (i, j) => T("side" + j));
        }

        private static List<Curve> Reverse(List<Curve> curves) => curves.Select(c => c.CreateReversed()).Reverse().ToList();

        private static Face Tag(Face f, Element owner, FaceTag tag)
        {
            f.Owner = owner;
            if (tag != null)
            {
                f.StableKey = tag.Key;
                f.GeneratingIds = tag.Generating;
                f.MaterialElementId = tag.Material;
            }
            return f;
        }
    }
}
