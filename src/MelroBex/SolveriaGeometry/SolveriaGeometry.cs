// Managed MelroBex bridge: namespace MelroBex.SolveriaGeometry (geometry of element infos, in metres).
// The holders are IDisposable as in the native library; disposing one that was handed over keeps its data.
// JSON: Point3D {"X","Y","Z"}; Path3D {"Points":[..]}; Poly3D {"NormalVector","Outline","Holes":[..]}; Shape3D {"Faces":[..]}.
namespace MelroBex.SolveriaGeometry
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public struct Point3D
    {
        public double X;
        public double Y;
        public double Z;

        public Point3D(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
    }

    public struct Point2D
    {
        public double X;
        public double Y;
    }

    /// <summary>
    /// Opt-in: only members marked JsonProperty are written, so the private points list still
    /// appears as "Points".
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Path3D : IDisposable
    {
        [JsonProperty("Points")]
        readonly List<Point3D> points = new List<Point3D>();

        public void Append(Point3D point)
        {
            // Point3D is a struct, so the list keeps a copy that later changes to the caller's
            // variable don't reach.
            this.points.Add(point);
        }

        public void Dispose()
        {
        }
    }

    // A planar face: an outline and its holes.
    [JsonObject(MemberSerialization.OptIn)]
    public class Poly3D : IDisposable
    {
        /// <summary>
        /// This stays null until Outline is set, and is then written as "Outline": null.
        /// </summary>
        [JsonProperty("Outline")]
        Path3D outline;

        [JsonProperty("Holes")]
        readonly List<Path3D> holes = new List<Path3D>();

        [JsonProperty]
        public Point3D NormalVector { get; set; }

        public Path3D Outline
        {
            // This keeps the reference, not a copy, so points appended to that path afterwards
            // still show in this face.
            set { this.outline = value; }
        }

        public void AppendHole(Path3D hole)
        {
            this.holes.Add(hole);
        }

        public void Dispose()
        {
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Shape3D : IDisposable
    {
        [JsonProperty("Faces")]
        readonly List<Poly3D> faces = new List<Poly3D>();

        public void AddFace(Poly3D face)
        {
            this.faces.Add(face);
        }

        public void Dispose()
        {
        }
    }
}
