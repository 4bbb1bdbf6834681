// Part of the Revit API stand-in: Autodesk.Revit.DB.Plane (origin, orthonormal X/Y directions, normal).
using System;

namespace Autodesk.Revit.DB
{
    public partial class Plane : Surface
    {
        internal Plane(XYZ origin, XYZ xVec, XYZ yVec, XYZ normal)
        {
            Origin = origin;
            XVec = xVec;
            YVec = yVec;
            Normal = normal;
        }

        public XYZ Origin { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }
        public XYZ Normal { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            XYZ n = normal.Normalize();
            if (n.IsZeroLength())
            {
                throw new ArgumentException("The normal is zero length.", nameof(normal));
            }
            XYZ x = n.AnyPerpendicular();
            if (Math.Abs(n.Z) > 0.9)
            {
                // Horizontal planes keep the global X direction.
                x = (XYZ.BasisX - n * XYZ.BasisX.DotProduct(n)).Normalize();
            }
            return new Plane(origin, x, n.CrossProduct(x).Normalize(), n);
        }

        /// <summary>Plane through the origin spanned by basisX and basisY (as Revit: both must be orthogonal unit vectors).</summary>
        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
        {
            // Unlike Revit, which throws when basisX and basisY are not unit length or not
            // orthogonal, this stub accepts any non-parallel pair: it normalizes basisX and
            // rebuilds the Y direction as normal × x.
            XYZ x = basisX.Normalize();
            XYZ n = x.CrossProduct(basisY).Normalize();
            if (n.IsZeroLength())
            {
                throw new ArgumentException("The basis vectors are parallel.");
            }
            XYZ y = n.CrossProduct(x).Normalize();
            return new Plane(origin, x, y, n);
        }

        internal Newtonsoft.Json.Linq.JObject ToJson() => new Newtonsoft.Json.Linq.JObject
        {
            ["origin"] = Origin.ToJson(),
            ["x"] = XVec.ToJson(),
            ["y"] = YVec.ToJson(),
        };

        internal static Plane FromJson(Newtonsoft.Json.Linq.JToken token)
        {
            if (token == null || token.Type == Newtonsoft.Json.Linq.JTokenType.Null)
            {
                return null;
            }
            var origin = XYZ.FromJson(token["origin"]) ?? XYZ.Zero;
            var x = XYZ.FromJson(token["x"]) ?? XYZ.BasisX;
            var y = XYZ.FromJson(token["y"]) ?? XYZ.BasisY;
            return CreateByOriginAndBasis(origin, x, y);
        }
    }

    /// <summary>Base of the analytic surfaces.</summary>
    public abstract partial class Surface : IDisposable
    {
        /// <summary>
        /// This Dispose does nothing in the stub; in Revit it releases the object's native
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
