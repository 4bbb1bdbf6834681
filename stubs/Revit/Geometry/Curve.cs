// Part of the Revit API stand-in: Autodesk.Revit.DB.Curve, Line, Arc, IntersectionResult (bound/unbound curves in feet).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class Curve : GeometryObject
    {
        protected double startParam;
        protected double endParam;

        public bool IsBound { get; protected set; } = true;

        public Reference Reference { get; internal set; }

        public double GetEndParameter(int index)
        {
            CheckBound();
            // Any index other than 0 gives the end parameter in this stub, whereas Revit rejects
            // indexes other than 0 and 1.
            return index == 0 ? startParam : endParam;
        }

        public XYZ GetEndPoint(int index)
        {
            CheckBound();
            if (index != 0 && index != 1)
            {
                // This stub and the line and arc factories below throw System exceptions, whereas
                // Revit throws its own Autodesk.Revit.Exceptions types.
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return EvaluateRaw(index == 0 ? startParam : endParam);
        }

        public double Length => IsBound ? LengthOf(startParam, endParam) : double.PositiveInfinity;

        public double ApproximateLength => Length;

        /// <summary>Point at a parameter: raw curve parameter, or 0..1 along the bound curve when normalized.</summary>
        public XYZ Evaluate(double parameter, bool normalized)
        {
            return EvaluateRaw(ToRaw(parameter, normalized));
        }

        public Curve Clone() => CloneCurve();

        public Curve CreateReversed()
        {
            CheckBound();
            return Reversed();
        }

        public Curve CreateTransformed(Transform transform) => TransformedBy(transform);

        /// <summary>The closest point on the curve (within the bounds of a bound curve).</summary>
        public IntersectionResult Project(XYZ point)
        {
            double raw = ClosestParameter(point);
            if (IsBound)
            {
                raw = Math.Max(startParam, Math.Min(endParam, raw));
            }
            XYZ p = EvaluateRaw(raw);
            return new IntersectionResult(p, raw, p.DistanceTo(point));
        }

        public double Distance(XYZ point) => Project(point).Distance;

        public IList<XYZ> Tessellate()
        {
            CheckBound();
            int n = TessellationCount();
            var pts = new List<XYZ>(n + 1);
            for (int i = 0; i <= n; i++)
            {
                pts.Add(EvaluateRaw(startParam + (endParam - startParam) * i / n));
            }
            return pts;
        }

        protected void CheckBound()
        {
            if (!IsBound)
            {
                throw new InvalidOperationException("The curve is unbound.");
            }
        }

        private double ToRaw(double parameter, bool normalized)
        {
            if (!normalized)
            {
                return parameter;
            }
            CheckBound();
            return startParam + (endParam - startParam) * parameter;
        }

        internal abstract XYZ EvaluateRaw(double t);
        internal abstract XYZ DerivativeRaw(double t);
        internal abstract double LengthOf(double t0, double t1);
        internal abstract double ClosestParameter(XYZ point);
        internal abstract Curve CloneCurve();
        internal abstract Curve Reversed();
        internal abstract Curve TransformedBy(Transform t);
        internal abstract int TessellationCount();
        internal abstract JObject ToJson();

        internal static Curve FromJson(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            if (token is JArray pair)
            {
                // [[x,y,z],[x,y,z]] is a line.
                return Line.CreateBound(XYZ.FromJson(pair[0]), XYZ.FromJson(pair[1]));
            }
            string type = (string)token["type"] ?? "line";
            switch (type.ToLowerInvariant())
            {
                case "arc":
                    if (token["center"] != null)
                    {
                        var center = XYZ.FromJson(token["center"]);
                        double radius = (double)token["radius"];
                        var x = XYZ.FromJson(token["x"]) ?? XYZ.BasisX;
                        var y = XYZ.FromJson(token["y"]) ?? XYZ.BasisY;
                        return Arc.Create(center, radius, (double?)token["start"] ?? 0, (double?)token["end"] ?? 2 * Math.PI, x, y);
                    }
                    return Arc.Create(XYZ.FromJson(token["p0"]), XYZ.FromJson(token["p1"]), XYZ.FromJson(token["mid"]));
                default:
                    if (token["origin"] != null && token["p0"] == null)
                    {
                        return Line.CreateUnbound(XYZ.FromJson(token["origin"]), XYZ.FromJson(token["direction"]));
                    }
                    return Line.CreateBound(XYZ.FromJson(token["p0"]), XYZ.FromJson(token["p1"]));
            }
        }
    }

    public partial class Line : Curve
    {
        private XYZ origin;
        private XYZ direction;

        private Line(XYZ origin, XYZ direction, double t0, double t1, bool bound)
        {
            this.origin = origin;
            this.direction = direction;
            startParam = t0;
            endParam = t1;
            IsBound = bound;
        }

        /// <summary>Start point for a bound line (parameters 0..length), the given origin for an unbound one.</summary>
        public XYZ Origin => origin;

        public XYZ Direction => direction;

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1 == null || endpoint2 == null)
            {
                throw new ArgumentNullException(endpoint1 == null ? nameof(endpoint1) : nameof(endpoint2));
            }
            double len = endpoint1.DistanceTo(endpoint2);
            // Revit reports a too-short line with an
            // Autodesk.Revit.Exceptions.ArgumentsInconsistentException. This stub throws
            // System.ArgumentException, so a catch written for the Revit type will not catch it.
            if (len < 0.00256)
            {
                // Revit's short-curve tolerance (1/32 inch, about 0.8 mm).
                throw new ArgumentException("Curve length is too small for Revit's tolerance (as identified by Application.ShortCurveTolerance).");
            }
            return new Line(endpoint1, (endpoint2 - endpoint1) / len, 0, len, true);
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            XYZ d = direction.Normalize();
            if (d.IsZeroLength())
            {
                throw new ArgumentException("The direction is zero length.", nameof(direction));
            }
            return new Line(origin, d, 0, 0, false);
        }

        internal override XYZ EvaluateRaw(double t) => origin + direction * t;
        internal override XYZ DerivativeRaw(double t) => direction;
        internal override double LengthOf(double t0, double t1) => Math.Abs(t1 - t0);
        internal override double ClosestParameter(XYZ point) => (point - origin).DotProduct(direction);
        internal override Curve CloneCurve() => new Line(origin, direction, startParam, endParam, IsBound) { Reference = Reference };
        internal override Curve Reversed() => CreateBound(GetEndPoint(1), GetEndPoint(0));

        internal override Curve TransformedBy(Transform t)
        {
            if (IsBound)
            {
                XYZ a = t.OfPoint(GetEndPoint(0));
                XYZ b = t.OfPoint(GetEndPoint(1));
                double len = a.DistanceTo(b);
                return new Line(a, (b - a) / len, 0, len, true);
            }
            return new Line(t.OfPoint(origin), t.OfVector(direction).Normalize(), 0, 0, false);
        }

        internal override int TessellationCount() => 1;

        internal override JObject ToJson()
        {
            if (!IsBound)
            {
                return new JObject { ["type"] = "line", ["origin"] = origin.ToJson(), ["direction"] = direction.ToJson() };
            }
            return new JObject { ["type"] = "line", ["p0"] = GetEndPoint(0).ToJson(), ["p1"] = GetEndPoint(1).ToJson() };
        }
    }

    public partial class Arc : Curve
    {
        private Arc(XYZ center, double radius, XYZ xDir, XYZ yDir, double start, double end, bool bound)
        {
            Center = center;
            Radius = radius;
            XDirection = xDir.Normalize();
            YDirection = yDir.Normalize();
            Normal = XDirection.CrossProduct(YDirection).Normalize();
            startParam = start;
            endParam = end;
            IsBound = bound;
        }

        public XYZ Center { get; }
        public double Radius { get; }
        public XYZ Normal { get; }
        public XYZ XDirection { get; }
        public XYZ YDirection { get; }

        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            if (radius <= 0)
            {
                throw new ArgumentException("The radius must be positive.", nameof(radius));
            }
            if (endAngle <= startAngle)
            {
                throw new ArgumentException("The end angle must be greater than the start angle.");
            }
            return new Arc(center, radius, xAxis, yAxis, startAngle, endAngle, true);
        }

        /// <summary>Arc through three points: the ends and a point on the arc.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = end0, b = pointOnArc, c = end1;
            XYZ ab = b - a, ac = c - a;
            XYZ n = ab.CrossProduct(ac);
            double nn = n.DotProduct(n);
            if (nn < 1e-18)
            {
                throw new ArgumentException("The points are collinear.");
            }
            XYZ center = a + (n.CrossProduct(ab) * ac.DotProduct(ac) + ac.CrossProduct(n) * ab.DotProduct(ab)) / (2 * nn);
            double r = center.DistanceTo(a);
            XYZ normal = n.Normalize();
            XYZ x = (a - center).Normalize();
            XYZ y = normal.CrossProduct(x);
            double AngleOf(XYZ p)
            {
                XYZ v = p - center;
                double ang = Math.Atan2(v.DotProduct(y), v.DotProduct(x));
                return ang < 0 ? ang + 2 * Math.PI : ang;
            }
            double end = AngleOf(c);
            if (end < 1e-12)
            {
                end = 2 * Math.PI;
            }
            return new Arc(center, r, x, y, 0, end, true);
        }

        internal override XYZ EvaluateRaw(double t) =>
            Center + XDirection * (Radius * Math.Cos(t)) + YDirection * (Radius * Math.Sin(t));

        internal override XYZ DerivativeRaw(double t) =>
            XDirection * (-Radius * Math.Sin(t)) + YDirection * (Radius * Math.Cos(t));

        internal override double LengthOf(double t0, double t1) => Radius * Math.Abs(t1 - t0);

        internal override double ClosestParameter(XYZ point)
        {
            XYZ v = point - Center;
            double ang = Math.Atan2(v.DotProduct(YDirection), v.DotProduct(XDirection));
            if (IsBound)
            {
                // Bring the angle into the arc's parameter range when possible.
                while (ang < startParam - 1e-12)
                {
                    ang += 2 * Math.PI;
                }
                while (ang > endParam + 1e-12 && ang - 2 * Math.PI >= startParam - 1e-12)
                {
                    ang -= 2 * Math.PI;
                }
                if (ang > endParam)
                {
                    // Outside the arc: the nearer end.
                    double dEnd = EvaluateRaw(endParam).DistanceTo(point);
                    double dStart = EvaluateRaw(startParam).DistanceTo(point);
                    ang = dStart < dEnd ? startParam : endParam;
                }
            }
            return ang;
        }

        internal override Curve CloneCurve() => new Arc(Center, Radius, XDirection, YDirection, startParam, endParam, IsBound) { Reference = Reference };

        internal override Curve Reversed()
        {
            // Same circle traversed the other way: mirror the Y axis.
            double s = -endParam, e = -startParam;
            return new Arc(Center, Radius, XDirection, -YDirection, s, e, true);
        }

        internal override Curve TransformedBy(Transform t)
        {
            double scale = t.Scale;
            XYZ x = t.OfVector(XDirection).Normalize();
            XYZ y = t.OfVector(YDirection).Normalize();
            return new Arc(t.OfPoint(Center), Radius * scale, x, y, startParam, endParam, IsBound);
        }

        internal override int TessellationCount()
        {
            // Arcs are split into fixed 15° steps, with at least 2 segments; for example, a half
            // circle gives 12 segments and 13 points. Revit chooses tessellation points from its
            // own tolerance, so point counts differ from Revit's.
            int n = (int)Math.Ceiling(Math.Abs(endParam - startParam) / (Math.PI / 12));
            return Math.Max(2, n);
        }

        internal override JObject ToJson() => new JObject
        {
            ["type"] = "arc",
            ["center"] = Center.ToJson(),
            ["radius"] = Radius,
            ["x"] = XDirection.ToJson(),
            ["y"] = YDirection.ToJson(),
            ["start"] = startParam,
            ["end"] = endParam,
        };
    }

    public partial class IntersectionResult : IDisposable
    {
        internal IntersectionResult(XYZ point, double parameter, double distance)
        {
            XYZPoint = point;
            Parameter = parameter;
            Distance = distance;
        }

        public XYZ XYZPoint { get; set; }
        public double Parameter { get; set; }
        public double Distance { get; set; }

        public void Dispose()
        {
        }
    }
}
