// Plain stand-in for Rhino's Mesh (RhinoCommon): vertices, faces (quads too), texture
// coordinates, vertex colours and topology vertices, with the mesh operations Tweener calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }

        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }

        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }

        public bool IsQuad => C != D;

        public bool IsValid() => A >= 0 && B >= 0 && C >= 0 && D >= 0 && A != B && B != C && C != A && (!IsQuad || (D != A && D != B));

        internal int[] Corners => IsQuad ? new[] { A, B, C, D } : new[] { A, B, C };
    }

    public partial class Mesh : GeometryBase
    {
        public MeshVertexList Vertices { get; } = new MeshVertexList();

        public MeshFaceList Faces { get; } = new MeshFaceList();

        public MeshTextureCoordinateList TextureCoordinates { get; } = new MeshTextureCoordinateList();

        public MeshVertexColorList VertexColors { get; } = new MeshVertexColorList();

        public MeshTopologyVertexList TopologyVertices => new MeshTopologyVertexList(Vertices.Points.Distinct().Count());

        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.Vertices.Points.AddRange(Vertices.Points);
            m.Faces.AddRange(Faces);
            m.TextureCoordinates.AddRange(TextureCoordinates.ToArray());
            m.VertexColors.AddRange(VertexColors);
            return m;
        }

        public bool Transform(Transform xform)
        {
            var p = Vertices.Points;
            for (int i = 0; i < p.Count; i++)
                p[i] = xform * p[i];
            return true;
        }

        public BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Of(Vertices.Points);

        /// <summary>
        /// This stub stores no surface parameters and only reports whether the texture coordinate
        /// count equals the vertex count, whereas RhinoCommon copies the texture coordinates into
        /// the mesh's surface parameters.
        /// </summary>
        public bool SetSurfaceParametersFromTextureCoordinates() => TextureCoordinates.Count == Vertices.Count;

        /// <summary>
        /// Edges of exactly one face, chained into closed polylines, ordered by the lowest vertex
        /// index in each loop; each loop starts at that vertex.
        /// </summary>
        public Polyline[] GetNakedEdges()
        {
            var uses = new Dictionary<(int, int), int>();
            foreach (var f in Faces)
            {
                var c = f.Corners;
                for (int i = 0; i < c.Length; i++)
                {
                    var key = (Math.Min(c[i], c[(i + 1) % c.Length]), Math.Max(c[i], c[(i + 1) % c.Length]));
                    uses[key] = uses.GetValueOrDefault(key) + 1;
                }
            }
            var next = new SortedDictionary<int, int>();
            foreach (var f in Faces)
            {
                var c = f.Corners;
                for (int i = 0; i < c.Length; i++)
                {
                    int a = c[i], b = c[(i + 1) % c.Length];
                    if (uses[(Math.Min(a, b), Math.Max(a, b))] == 1)
                        next[a] = b;
                }
            }
            var loops = new List<Polyline>();
            var seen = new HashSet<int>();
            foreach (int start in next.Keys)
            {
                if (seen.Contains(start))
                    continue;
                var loop = new Polyline();
                for (int v = start; seen.Add(v) && next.ContainsKey(v); v = next[v])
                    loop.Add(Vertices.Points[v]);
                loop.Add(loop.First);
                loops.Add(loop);
            }
            return loops.ToArray();
        }

        /// <summary>
        /// The curve's segments cut into pieces no longer than tolerance, each point moved to its
        /// closest point on the mesh's faces.
        /// </summary>
        public PolylineCurve PullCurve(Curve curve, double tolerance)
        {
            var pts = curve.Points;
            var pulled = new Polyline();
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                int n = Math.Max(1, (int)Math.Ceiling(pts[i].DistanceTo(pts[i + 1]) / tolerance));
                for (int k = 0; k < n; k++)
                    pulled.Add(ClosestPoint(pts[i] + (pts[i + 1] - pts[i]) * ((double)k / n)));
            }
            pulled.Add(ClosestPoint(pts.Last));
            return new PolylineCurve(pulled);
        }

        Point3d ClosestPoint(Point3d p)
        {
            var best = p;
            double bestD = double.PositiveInfinity;
            var v = Vertices.Points;
            foreach (var f in Faces)
            {
                var c = f.Corners;
                for (int t = 1; t + 1 < c.Length; t++)
                {
                    var q = ClosestOnTriangle(p, v[c[0]], v[c[t]], v[c[t + 1]]);
                    double d = q.DistanceToSquared(p);
                    if (d < bestD)
                    {
                        bestD = d;
                        best = q;
                    }
                }
            }
            return best;
        }

        static Point3d ClosestOnSegment(Point3d p, Point3d a, Point3d b)
        {
            var ab = b - a;
            double l = ab * ab;
            return l == 0 ? a : a + ab * Math.Clamp((p - a) * ab / l, 0, 1);
        }

        static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            var n = Vector3d.CrossProduct(b - a, c - a);
            double nn = n * n;
            if (nn > 0)
            {
                var q = p + n * (-((p - a) * n) / nn);
                if (Vector3d.CrossProduct(b - a, q - a) * n >= 0 && Vector3d.CrossProduct(c - b, q - b) * n >= 0 && Vector3d.CrossProduct(a - c, q - c) * n >= 0)
                    return q;
            }
            return new[] { ClosestOnSegment(p, a, b), ClosestOnSegment(p, b, c), ClosestOnSegment(p, c, a) }
                .OrderBy(q => q.DistanceToSquared(p)).First();
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList : IEnumerable<Point3f>
    {
        internal readonly List<Point3d> Points = new List<Point3d>();

        public int Count => Points.Count;

        public int Capacity { get => Points.Capacity; set => Points.Capacity = value; }

        /// <summary>
        /// Setting this flag changes nothing in this stub, which always keeps vertices as doubles,
        /// whereas RhinoCommon stores single-precision positions unless the flag is on.
        /// </summary>
        public bool UseDoublePrecisionVertices { get; set; }

        public Point3f this[int index] => new Point3f((float)Points[index].X, (float)Points[index].Y, (float)Points[index].Z);

        public int Add(double x, double y, double z)
        {
            Points.Add(new Point3d(x, y, z));
            return Points.Count - 1;
        }

        public bool SetVertex(int index, double x, double y, double z)
        {
            Points[index] = new Point3d(x, y, z);
            return true;
        }

        public Point3d[] ToPoint3dArray() => Points.ToArray();

        public IEnumerator<Point3f> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : List<MeshFace>
    {
        public int AddFace(int vertex1, int vertex2, int vertex3)
        {
            Add(new MeshFace(vertex1, vertex2, vertex3));
            return Count - 1;
        }

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            Add(new MeshFace(vertex1, vertex2, vertex3, vertex4));
            return Count - 1;
        }

        /// <summary>Each quad ABCD becomes the triangles ABC and ACD.</summary>
        public bool ConvertQuadsToTriangles()
        {
            // Every quad is split along its A–C diagonal, whereas RhinoCommon splits each quad
            // along its shorter diagonal.
            var faces = this.SelectMany(f => f.IsQuad ? new[] { new MeshFace(f.A, f.B, f.C), new MeshFace(f.A, f.C, f.D) } : new[] { f }).ToList();
            Clear();
            AddRange(faces);
            return true;
        }
    }

    public class MeshTextureCoordinateList : List<Point2f>
    {
        public int Add(double s, double t)
        {
            Add(new Point2f((float)s, (float)t));
            return Count - 1;
        }

        public bool SetTextureCoordinate(int index, Point2f tc)
        {
            if (index < 0 || index >= Count)
                return false;
            this[index] = tc;
            return true;
        }

        public bool SetTextureCoordinates(Point2f[] textureCoordinates)
        {
            Clear();
            AddRange(textureCoordinates);
            return true;
        }
    }

    public class MeshVertexColorList : List<Color>
    {
        public new int Add(Color color)
        {
            base.Add(color);
            return Count - 1;
        }
    }

    public class MeshTopologyVertexList
    {
        internal MeshTopologyVertexList(int count) { Count = count; }

        /// <summary>The number of distinct vertex positions.</summary>
        public int Count { get; }
    }
}
