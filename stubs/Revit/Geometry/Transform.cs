// Part of the Revit API stand-in: Autodesk.Revit.DB.Transform (affine transform: three basis vectors and an origin).
using System;

namespace Autodesk.Revit.DB
{
    public partial class Transform : IDisposable
    {
        internal Transform(XYZ bx, XYZ by, XYZ bz, XYZ origin)
        {
            BasisX = bx;
            BasisY = by;
            BasisZ = bz;
            Origin = origin;
        }

        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ Origin { get; set; }

        public static Transform Identity => new Transform(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, XYZ.Zero);

        public bool IsTranslation =>
            BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);

        /// <summary>True when the transform reflects (left-handed basis).</summary>
        public bool HasReflection => Determinant < 0;

        public double Determinant => BasisX.TripleProduct(BasisY, BasisZ);

        public double Scale => BasisX.GetLength();

        public static Transform CreateTranslation(XYZ vector) =>
            new Transform(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, vector);

        /// <summary>Rotation about an axis through the origin, counterclockwise (right hand) by angle radians.</summary>
        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ u = axis.Normalize();
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            double t = 1 - c;
            // Columns of the rotation matrix (images of the basis vectors).
            var bx = new XYZ(t * u.X * u.X + c, t * u.X * u.Y + s * u.Z, t * u.X * u.Z - s * u.Y);
            var by = new XYZ(t * u.X * u.Y - s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z + s * u.X);
            var bz = new XYZ(t * u.X * u.Z + s * u.Y, t * u.Y * u.Z - s * u.X, t * u.Z * u.Z + c);
            var rot = new Transform(Clean(bx), Clean(by), Clean(bz), XYZ.Zero);
            // p' = R (p - o) + o
            rot.Origin = origin - rot.OfVector(origin);
            return rot;
        }

        private static XYZ Clean(XYZ v)
        {
            double C(double d) => Math.Abs(d) < 1e-15 ? 0 : d;
            return new XYZ(C(v.X), C(v.Y), C(v.Z));
        }

        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        public XYZ OfVector(XYZ vec) => BasisX * vec.X + BasisY * vec.Y + BasisZ * vec.Z;

        /// <summary>this * right: applies right first, then this.</summary>
        public Transform Multiply(Transform right) =>
            new Transform(OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ), OfPoint(right.Origin));

        public Transform ScaleBasis(double scale) =>
            new Transform(BasisX * scale, BasisY * scale, BasisZ * scale, Origin);

        public Transform ScaleBasisAndOrigin(double scale) =>
            new Transform(BasisX * scale, BasisY * scale, BasisZ * scale, Origin * scale);

        /// <summary>
        /// This Dispose does nothing in the stub; in Revit it releases the object's native
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
