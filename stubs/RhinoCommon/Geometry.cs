// Plain stand-in for Rhino's basic geometry (RhinoCommon): points, vectors, boxes, lines, planes,
// transforms and curves. Every curve is a polyline inside; a NurbsCurve is a degree-1 copy of the
// same points.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double DistanceTo(Point3d other) => Math.Sqrt(DistanceToSquared(other));

        public double DistanceToSquared(Point3d other) => (this - other) * (this - other);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator *(Point3d a, double t) => new Point3d(a.X * t, a.Y * t, a.Z * t);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        /// <summary>
        /// Rounds each coordinate to at most three decimals, while Rhino prints the values
        /// unrounded.
        /// </summary>
        public override string ToString() => $"{X:0.###},{Y:0.###},{Z:0.###}";
    }

    public struct Point3f
    {
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public double DistanceTo(Point3f other) => ((Point3d)this).DistanceTo(other);

        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
    }

    public struct Point2f
    {
        public Point2f(float x, float y) { X = x; Y = y; }

        public float X { get; set; }
        public float Y { get; set; }

        /// <summary>
        /// Any index other than 0 gives Y here, and there is no setter; Rhino throws for indices
        /// other than 0 and 1 and lets them be set.
        /// </summary>
        public float this[int index] => index == 0 ? X : Y;
    }

    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double Length => Math.Sqrt(this * this);

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }

        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
            : this(new Point3d(minX, minY, minZ), new Point3d(maxX, maxY, maxZ)) { }

        public static BoundingBox Empty => new BoundingBox(double.MaxValue, double.MaxValue, double.MaxValue, double.MinValue, double.MinValue, double.MinValue);

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public Vector3d Diagonal => IsValid ? Max - Min : new Vector3d();

        public void Union(Point3d p)
        {
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid)
                return;
            Union(other.Min);
            Union(other.Max);
        }

        internal static BoundingBox Of(IEnumerable<Point3d> points)
        {
            var b = Empty;
            foreach (var p in points)
                b.Union(p);
            return b;
        }

        public override string ToString() => $"{Min} - {Max}";
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }

        public Point3d From { get; set; }
        public Point3d To { get; set; }
    }

    public struct Plane
    {
        /// <summary>The plane a·x + b·y + c·z + d = 0.</summary>
        public Plane(double a, double b, double c, double d)
        {
            var n = new Vector3d(a, b, c);
            double l = n.Length;
            Normal = n * (1 / l);
            Origin = new Point3d(0, 0, 0) + Normal * (-d / l);
        }

        public static Plane WorldXY => new Plane(0, 0, 1, 0);

        /// <summary>
        /// Only Origin and a unit Normal are kept here; Rhino's Plane also carries X and Y axes.
        /// </summary>
        public Point3d Origin { get; set; }
        public Vector3d Normal { get; set; }

        public double DistanceTo(Point3d p) => (p - Origin) * Normal;
    }

    public struct Transform
    {
        /// <summary>
        /// default(Transform) has no array here, so any product with it throws
        /// NullReferenceException, whereas Rhino's default Transform is the zero matrix.
        /// </summary>
        readonly double[] m; // row-major 4x4

        Transform(double[] m) { this.m = m; }

        public static Transform Identity => new Transform(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public static Transform Translation(double dx, double dy, double dz) =>
            new Transform(new double[] { 1, 0, 0, dx, 0, 1, 0, dy, 0, 0, 1, dz, 0, 0, 0, 1 });

        /// <summary>Projects along the plane's normal onto the plane.</summary>
        public static Transform PlanarProjection(Plane plane)
        {
            var n = plane.Normal;
            double[] v = { n.X, n.Y, n.Z };
            double o = (plane.Origin - new Point3d(0, 0, 0)) * n;
            var m = Identity.m;
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                    m[4 * r + c] -= v[r] * v[c];
                m[4 * r + 3] = o * v[r];
            }
            return new Transform(m);
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var m = new double[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    for (int k = 0; k < 4; k++)
                        m[4 * r + c] += a.m[4 * r + k] * b.m[4 * k + c];
            return new Transform(m);
        }

        public static Point3d operator *(Transform t, Point3d p)
        {
            var m = t.m;
            double w = m[12] * p.X + m[13] * p.Y + m[14] * p.Z + m[15];
            return new Point3d((m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3]) / w,
                               (m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7]) / w,
                               (m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]) / w);
        }
    }

    public abstract class GeometryBase : IDisposable
    {
        /// <summary>
        /// Frees nothing here; Rhino's Dispose releases the native object behind the geometry.
        /// </summary>
        public virtual void Dispose() { }
    }

    public abstract partial class Curve : GeometryBase
    {
        internal Polyline Points;

        internal Curve(IEnumerable<Point3d> points)
        {
            Points = new Polyline(points);
        }

        public bool IsValid => Points.Count >= 2;

        public bool IsClosed => Points.IsClosed;

        /// <summary>
        /// accurate is ignored and the box of the points is returned; for these polyline-only
        /// curves that box is exact anyway.
        /// </summary>
        public BoundingBox GetBoundingBox(bool accurate) => Points.BoundingBox;

        public Curve DuplicateCurve()
        {
            var c = (Curve)MemberwiseClone();
            c.Points = new Polyline(Points);
            return c;
        }

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(Points);
    }

    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points) { }

        public int PointCount => Points.Count;

        public Polyline ToPolyline() => new Polyline(Points);
    }

    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    /// <summary>A planar region; its content and operations are in Planar.cs.</summary>
    public partial class Brep : GeometryBase { }

    /// <summary>Only MaximumEdgeLength is used by the stand-in's CreateFromBrep.</summary>
    public class MeshingParameters
    {
        public bool ComputeCurvature { get; set; }
        public int GridMinCount { get; set; }
        public int GridMaxCount { get; set; }
        public bool SimplePlanes { get; set; }
        public bool JaggedSeams { get; set; }
        public double MinimumEdgeLength { get; set; }
        public double MaximumEdgeLength { get; set; }
        public double GridAspectRatio { get; set; }
        public bool RefineGrid { get; set; }
        public double RefineAngle { get; set; }
    }

    public class PointCloud : GeometryBase
    {
        readonly double[] xyz;

        public PointCloud(IEnumerable<Point3d> points)
        {
            xyz = points.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray();
        }

        /// <summary>Index of the closest point, -1 when the cloud is empty.</summary>
        public int ClosestPoint(Point3d testPoint)
        {
            int best = -1;
            double bestD = double.PositiveInfinity, x = testPoint.X, y = testPoint.Y, z = testPoint.Z;
            for (int i = 0; i < xyz.Length; i += 3)
            {
                double dx = xyz[i] - x, dy = xyz[i + 1] - y, dz = xyz[i + 2] - z, d = dx * dx + dy * dy + dz * dz;
                if (d < bestD)
                {
                    bestD = d;
                    best = i / 3;
                }
            }
            return best;
        }
    }

    public partial class Polyline : Point3dList
    {
        public Polyline() { }

        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

        public bool IsClosed => Count > 2 && First == Last;

        public Polyline Duplicate() => new Polyline(this);

        public void SetAllZ(double z)
        {
            for (int i = 0; i < Count; i++)
                this[i] = new Point3d(this[i].X, this[i].Y, z);
        }

        public Line[] GetSegments() => Enumerable.Range(0, Math.Max(0, Count - 1)).Select(i => new Line(this[i], this[i + 1])).ToArray();

        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    }
}

namespace Rhino.Collections
{
    using Rhino.Geometry;

    public class Point3dList : List<Point3d>
    {
        public Point3dList() { }

        public Point3dList(IEnumerable<Point3d> collection) : base(collection) { }

        public Point3d First => this[0];

        public Point3d Last => this[Count - 1];

        public BoundingBox BoundingBox => BoundingBox.Of(this);

        public int ClosestIndex(Point3d testPoint) => new PointCloud(this).ClosestPoint(testPoint);

        /// <summary>
        /// Only Z is offered here; Rhino's list also has X and Y coordinate accessors.
        /// </summary>
        public CoordinateAccess Z => new CoordinateAccess(this, 2);

        /// <summary>Reads and writes one coordinate of each point.</summary>
        public sealed class CoordinateAccess
        {
            readonly Point3dList list;
            readonly int axis;

            internal CoordinateAccess(Point3dList list, int axis) { this.list = list; this.axis = axis; }

            public double this[int index]
            {
                get => axis == 0 ? list[index].X : axis == 1 ? list[index].Y : list[index].Z;
                set
                {
                    var p = list[index];
                    list[index] = new Point3d(axis == 0 ? value : p.X, axis == 1 ? value : p.Y, axis == 2 ? value : p.Z);
                }
            }
        }
    }
}
