// Part of the Revit API stand-in: Autodesk.Revit.DB.XYZ and UV (immutable points/vectors in feet).
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public partial class XYZ
    {
        internal const double Tolerance = 1e-9;

        public XYZ()
        {
        }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public bool IsZeroLength() => GetLength() < Tolerance;

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

        public XYZ Normalize()
        {
            double len = GetLength();
            if (len < Tolerance)
            {
                return new XYZ(0, 0, 0);
            }
            return new XYZ(X / len, Y / len, Z / len);
        }

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);

        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);

        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);

        public XYZ Divide(double value)
        {
            if (Math.Abs(value) < double.Epsilon)
            {
                throw new DivideByZeroException();
            }
            return new XYZ(X / value, Y / value, Z / value);
        }

        public XYZ Negate() => new XYZ(-X, -Y, -Z);

        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;

        public XYZ CrossProduct(XYZ source) =>
            new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);

        public double TripleProduct(XYZ middle, XYZ right) => DotProduct(middle.CrossProduct(right));

        public double DistanceTo(XYZ source) => Subtract(source).GetLength();

        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1e-9);

        public bool IsAlmostEqualTo(XYZ source, double tolerance) =>
            source != null && Math.Abs(X - source.X) <= tolerance && Math.Abs(Y - source.Y) <= tolerance &&
            Math.Abs(Z - source.Z) <= tolerance;

        /// <summary>Angle from this vector to right, both projected on the plane of normal, counterclockwise around normal, 0..2PI.</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            if (right == null || normal == null)
            {
                throw new ArgumentNullException(right == null ? nameof(right) : nameof(normal));
            }
            XYZ n = normal.Normalize();
            XYZ a = Subtract(n.Multiply(DotProduct(n)));
            XYZ b = right.Subtract(n.Multiply(right.DotProduct(n)));
            double angle = Math.Atan2(n.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
            if (angle < 0)
            {
                angle += 2 * Math.PI;
            }
            if (angle >= 2 * Math.PI)
            {
                angle -= 2 * Math.PI;
            }
            return angle;
        }

        public static XYZ operator +(XYZ left, XYZ right) => left.Add(right);
        public static XYZ operator -(XYZ left, XYZ right) => left.Subtract(right);
        public static XYZ operator -(XYZ source) => source.Negate();
        public static XYZ operator *(XYZ left, double value) => left.Multiply(value);
        public static XYZ operator *(double value, XYZ right) => right.Multiply(value);
        public static XYZ operator /(XYZ left, double value) => left.Divide(value);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000}, {2:0.000000000})", X, Y, Z);

        internal static XYZ Min(XYZ a, XYZ b) => new XYZ(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        internal static XYZ Max(XYZ a, XYZ b) => new XYZ(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));

        /// <summary>A unit vector perpendicular to this one.</summary>
        internal XYZ AnyPerpendicular()
        {
            XYZ n = Normalize();
            XYZ other = Math.Abs(n.Z) < 0.9 ? BasisZ : BasisX;
            return other.CrossProduct(n).Normalize();
        }

        internal Newtonsoft.Json.Linq.JArray ToJson() => new Newtonsoft.Json.Linq.JArray(X, Y, Z);

        internal static XYZ FromJson(Newtonsoft.Json.Linq.JToken token)
        {
            if (token == null || token.Type == Newtonsoft.Json.Linq.JTokenType.Null)
            {
                return null;
            }
            if (token is Newtonsoft.Json.Linq.JObject o)
            {
                return new XYZ((double?)o["x"] ?? (double?)o["X"] ?? 0, (double?)o["y"] ?? (double?)o["Y"] ?? 0,
                    (double?)o["z"] ?? (double?)o["Z"] ?? 0);
            }
            var a = (Newtonsoft.Json.Linq.JArray)token;
            return new XYZ((double)a[0], (double)a[1], a.Count > 2 ? (double)a[2] : 0);
        }
    }

    public partial class UV
    {
        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }

        public double GetLength() => Math.Sqrt(U * U + V * V);

        public double DistanceTo(UV source) => (this - source).GetLength();

        public static UV operator +(UV a, UV b) => new UV(a.U + b.U, a.V + b.V);
        public static UV operator -(UV a, UV b) => new UV(a.U - b.U, a.V - b.V);
        public static UV operator *(UV a, double d) => new UV(a.U * d, a.V * d);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000})", U, V);
    }
}
