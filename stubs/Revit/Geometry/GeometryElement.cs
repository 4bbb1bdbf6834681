// Part of the Revit API stand-in: Autodesk.Revit.DB.GeometryElement, GeometryInstance, Options (element geometry).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects = null)
        {
            this.objects = objects?.Where(o => o != null).ToList() ?? new List<GeometryObject>();
        }

        public GeometryElement GetTransformed(Transform transform)
        {
            var res = new List<GeometryObject>();
            foreach (GeometryObject o in objects)
            {
                res.Add(TransformObject(o, transform));
            }
            return new GeometryElement(res);
        }

        public BoundingBoxXYZ GetBoundingBox()
        {
            XYZ min = null, max = null;
            foreach (XYZ p in Points())
            {
                min = min == null ? p : XYZ.Min(min, p);
                max = max == null ? p : XYZ.Max(max, p);
            }
            var box = new BoundingBoxXYZ();
            if (min != null)
            {
                box.Min = min;
                box.Max = max;
            }
            return box;
        }

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => objects.GetEnumerator();

        internal bool IsEmpty => objects.Count == 0;

        /// <summary>All solids, those inside instances transformed into place.</summary>
        internal IEnumerable<Solid> AllSolids()
        {
            foreach (GeometryObject o in objects)
            {
                if (o is Solid s)
                {
                    yield return s;
                }
                else if (o is GeometryInstance gi)
                {
                    foreach (Solid inner in gi.GetInstanceGeometry().AllSolids())
                    {
                        yield return inner;
                    }
                }
            }
        }

        internal IEnumerable<XYZ> Points()
        {
            foreach (GeometryObject o in objects)
            {
                switch (o)
                {
                    case Solid s:
                        foreach (Face f in s.FaceList)
                        {
                            foreach (List<XYZ> loop in f.LoopPolygons())
                            {
                                foreach (XYZ p in loop)
                                {
                                    yield return p;
                                }
                            }
                        }
                        break;
                    case Curve c when c.IsBound:
                        foreach (XYZ p in c.Tessellate())
                        {
                            yield return p;
                        }
                        break;
                    case GeometryInstance gi:
                        foreach (XYZ p in gi.GetInstanceGeometry().Points())
                        {
                            yield return p;
                        }
                        break;
                }
            }
        }

        internal static GeometryObject TransformObject(GeometryObject o, Transform t)
        {
            switch (o)
            {
                case Solid s:
                    return s.Transformed(t);
                case Curve c:
                    return c.CreateTransformed(t);
                case GeometryInstance gi:
                    return new GeometryInstance(gi.SymbolGeometry, t.Multiply(gi.Transform), gi.Symbol);
                default:
                    return o;
            }
        }
    }

    public partial class GeometryInstance : GeometryObject
    {
        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform, Element symbol)
        {
            SymbolGeometry = symbolGeometry ?? new GeometryElement();
            Transform = transform ?? Transform.Identity;
            Symbol = symbol;
        }

        /// <summary>
        /// Revit exposes this through the public GetSymbolGeometry method, which this stub leaves
        /// out and replaces with this internal property.
        /// </summary>
        internal GeometryElement SymbolGeometry { get; }

        public Transform Transform { get; }

        public Element Symbol { get; }

        /// <summary>The geometry in model coordinates (symbol geometry moved by Transform).</summary>
        public GeometryElement GetInstanceGeometry() => SymbolGeometry.GetTransformed(Transform);

        /// <summary>The instance geometry, then moved by transform.</summary>
        public GeometryElement GetInstanceGeometry(Transform transform) =>
            SymbolGeometry.GetTransformed(transform.Multiply(Transform));
    }

    public partial class Options : IDisposable
    {
        /// <summary>
        /// Only these two settings exist in this stub, while Revit's Options also has DetailLevel
        /// and View, which choose the geometry returned.
        /// </summary>
        public bool ComputeReferences { get; set; }

        public bool IncludeNonVisibleObjects { get; set; }

        public void Dispose()
        {
        }
    }
}
