// Part of the plain stand-in for Rhino's geometry (RhinoCommon): planar regions, their meshing,
// mesh/plane intersection and polyline clean-up. NetTopologySuite does the planar polygon work and
// the triangulation. Of MeshingParameters only MaximumEdgeLength is used; the other settings
// (GridMinCount etc.) are ignored.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm.Locate;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Distance;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;
using NetTopologySuite.Triangulate;
using NetTopologySuite.Triangulate.QuadEdge;

namespace Rhino.Geometry
{
    internal static class Nts
    {
        internal static readonly GeometryFactory F = new GeometryFactory();

        // The closed curve as an XY polygon without holes; null if it is not closed or degenerate.
        internal static Polygon ToPolygon(Curve c)
        {
            if (c == null || c.Points == null || !c.Points.IsClosed) return null;
            Coordinate[] ring = CoordinateArrays.RemoveRepeatedPoints(c.Points.Select(p => new Coordinate(p.X, p.Y)).ToArray());
            return ring.Length < 4 ? null : F.CreatePolygon(ring);
        }

        internal static Curve ToCurve(LineString ring) => new PolylineCurve(ring.Coordinates.Select(c => new Point3d(c.X, c.Y, 0)));
    }

    public abstract partial class Curve
    {
        public static Curve[] CreateBooleanDifference(Curve curveA, IEnumerable<Curve> subtractors, double tolerance)
        {
            try
            {
                // Both sides are flattened onto the XY plane and tolerance is unused, whereas
                // RhinoCommon works in the plane the curves lie in.
                Polygon a = Nts.ToPolygon(curveA);
                List<Polygon> subs = (subtractors ?? Enumerable.Empty<Curve>()).Select(Nts.ToPolygon).ToList();
                if (a == null || subs.Contains(null)) return new Curve[0];
                NetTopologySuite.Geometries.Geometry r = subs.Count == 0 ? a
                    : OverlayNGRobust.Overlay(a, OverlayNGRobust.Union(subs), SpatialFunction.Difference);
                return Enumerable.Range(0, r.NumGeometries).Select(r.GetGeometryN).OfType<Polygon>().Where(p => !p.IsEmpty)
                    .SelectMany(p => new[] { p.ExteriorRing }.Concat(p.InteriorRings)).Select(Nts.ToCurve).ToArray();
            }
            catch (Exception) { return new Curve[0]; }
        }
    }

    public partial class Brep
    {
        internal List<Polygon> Regions = new List<Polygon>();

        /// <summary>
        /// Tolerance is unused and every loop is flattened onto the XY plane, whereas RhinoCommon
        /// builds each face in the plane its loops lie in.
        /// </summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            // Largest first, so that a ring's containers come before it; parent: the smallest one.
            // Rings at even depth are shells, the others holes of their parent.
            List<Polygon> rings = (inputLoops ?? new Curve[0]).Select(Nts.ToPolygon).Where(p => p != null)
                .OrderByDescending(p => p.Area).ToList();
            int n = rings.Count;
            int[] parent = new int[n], depth = new int[n];
            for (int i = 0; i < n; i++)
            {
                parent[i] = Enumerable.Range(0, i).LastOrDefault(j => rings[j].Area > rings[i].Area && rings[j].Covers(rings[i]), -1);
                depth[i] = parent[i] < 0 ? 0 : depth[parent[i]] + 1;
            }
            return Enumerable.Range(0, n).Where(i => depth[i] % 2 == 0).Select(i => new Brep
            {
                Regions = { Nts.F.CreatePolygon(rings[i].Shell,
                    Enumerable.Range(i + 1, n - i - 1).Where(j => parent[j] == i).Select(j => rings[j].Shell).ToArray()) }
            }).ToArray();
        }

        public bool Join(Brep otherBrep, double tolerance, bool compact)
        {
            // Regions are appended whether or not they touch and true comes back every time,
            // whereas RhinoCommon joins only along edges that meet within tolerance and returns
            // false when none do.
            if (otherBrep != null && otherBrep != this) Regions.AddRange(otherBrep.Regions);
            return true;
        }

        public BoundingBox GetBoundingBox(bool accurate)
        {
            var env = new Envelope();
            foreach (Polygon p in Regions) env.ExpandToInclude(p.EnvelopeInternal);
            return env.IsNull ? BoundingBox.Empty : new BoundingBox(env.MinX, env.MinY, 0, env.MaxX, env.MaxY, 0);
        }
    }

    public partial class Mesh
    {
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (brep == null) return new Mesh[0];
            double h = meshingParameters?.MaximumEdgeLength ?? 0;
            if (!(h > 0)) h = 2 * brep.GetBoundingBox(true).Diagonal.Length; // no limit: no extra points
            return brep.Regions.Select(p => Triangulate(p, h)).Where(m => m.Faces.Count > 0).ToArray();
        }

        // Boundary points at most h/2 apart, interior points on a square lattice of spacing h, at
        // least h/2 from the boundary; conforming Delaunay; triangles outside the region dropped.
        private static Mesh Triangulate(Polygon region, double h)
        {
            var pts = new List<Coordinate>();
            var index = new Dictionary<(float, float), int>();
            int Add(double x, double y)
            {
                var key = ((float)x, (float)y); // one vertex per float position (Rhino stores floats)
                if (!index.TryGetValue(key, out int i))
                {
                    index[key] = i = pts.Count;
                    pts.Add(new Coordinate(x, y));
                }
                return i;
            }
            var constraints = new List<LineString>(); // the rings, densified
            foreach (LineString ring in new[] { region.ExteriorRing }.Concat(region.InteriorRings))
            {
                Coordinate[] c = ring.Coordinates;
                var seq = new List<Coordinate>();
                for (int i = 0; i + 1 < c.Length; i++)
                {
                    int n = (int)Math.Ceiling(c[i].Distance(c[i + 1]) / (h / 2));
                    for (int k = 0; k < n; k++)
                        seq.Add(pts[Add(c[i].X + (c[i + 1].X - c[i].X) * k / n, c[i].Y + (c[i + 1].Y - c[i].Y) * k / n)]);
                }
                seq.Add(seq[0]);
                seq = CoordinateArrays.RemoveRepeatedPoints(seq.ToArray()).ToList();
                if (seq.Count >= 2) constraints.Add(Nts.F.CreateLineString(seq.ToArray()));
            }
            var inside = new IndexedPointInAreaLocator(region);
            var distance = new IndexedFacetDistance(region.Boundary);
            Envelope env = region.EnvelopeInternal;
            for (double x = env.MinX + h / 2; x < env.MaxX; x += h)
                for (double y = env.MinY + h / 2; y < env.MaxY; y += h)
                {
                    var c = new Coordinate(x, y);
                    if (inside.Locate(c) == Location.Interior
                        && !distance.IsWithinDistance(Nts.F.CreatePoint(c), h / 2 * 0.999999)) Add(x, y);
                }
            QuadEdgeSubdivision sub;
            try
            {
                var cdt = new ConformingDelaunayTriangulationBuilder { Constraints = Nts.F.CreateMultiLineString(constraints.ToArray()) };
                cdt.SetSites(Nts.F.CreateMultiPointFromCoords(pts.ToArray()));
                sub = cdt.GetSubdivision();
            }
            catch (Exception) // constraints it cannot honour: plain Delaunay, filtered the same way
            {
                var dt = new DelaunayTriangulationBuilder();
                dt.SetSites(pts.ToArray());
                sub = dt.GetSubdivision();
            }
            // Slivers of ring points that floating-point rounding leaves off a straight run are dropped.
            var faces = new List<int[]>();
            foreach (Coordinate[] t in sub.GetTriangleCoordinates(false))
            {
                int a = Add(t[0].X, t[0].Y), b = Add(t[1].X, t[1].Y), c = Add(t[2].X, t[2].Y);
                double area2 = (pts[b].X - pts[a].X) * (pts[c].Y - pts[a].Y) - (pts[b].Y - pts[a].Y) * (pts[c].X - pts[a].X);
                var centroid = new Coordinate((pts[a].X + pts[b].X + pts[c].X) / 3, (pts[a].Y + pts[b].Y + pts[c].Y) / 3);
                if (Math.Abs(area2) > 1e-10 * h * h && inside.Locate(centroid) == Location.Interior)
                    faces.Add(area2 > 0 ? new[] { a, b, c } : new[] { a, c, b });
            }
            // Keep only the vertices some triangle uses, in their order.
            var used = new HashSet<int>(faces.SelectMany(f => f));
            var mesh = new Mesh();
            int[] map = pts.Select((p, i) => used.Contains(i) ? mesh.Vertices.Add(p.X, p.Y, 0) : -1).ToArray();
            foreach (int[] f in faces) mesh.Faces.AddFace(map[f[0]], map[f[1]], map[f[2]]);
            return mesh;
        }
    }

    public partial class Polyline
    {
        public bool Smooth(double amount)
        {
            bool closed = IsClosed && Count >= 4;
            int n = closed ? Count - 1 : Count;
            var old = ToArray();
            for (int i = closed ? 0 : 1; i < (closed ? n : n - 1); i++)
            {
                Point3d mid = (old[(i + n - 1) % n] + old[(i + 1) % n]) * 0.5;
                this[i] = old[i] + (mid - old[i]) * amount;
            }
            if (closed) this[Count - 1] = this[0];
            return true;
        }

        public int MergeColinearSegments(double angleTolerance, bool includeSeam)
        {
            static bool Straight(Point3d a, Point3d b, Point3d c, double tol)
            {
                Vector3d u = b - a, v = c - b;
                return u.Length == 0 || v.Length == 0 || Math.Atan2(Vector3d.CrossProduct(u, v).Length, u * v) < tol;
            }
            int before = Count;
            bool closed = IsClosed && Count >= 4;
            var kept = new List<Point3d>();
            for (int i = 0; i < Count; i++)
                if (i == 0 || i == Count - 1 || !Straight(kept[kept.Count - 1], this[i], this[i + 1], angleTolerance))
                    kept.Add(this[i]);
            if (closed && includeSeam)
            {
                // kept[0] == kept[^1] is the seam; drop it while it is straight, keeping the loop closed.
                while (kept.Count > 4 && Straight(kept[kept.Count - 2], kept[0], kept[1], angleTolerance))
                {
                    kept.RemoveAt(kept.Count - 1);
                    kept.RemoveAt(0);
                    kept.Add(kept[0]);
                }
            }
            Clear();
            AddRange(kept);
            return before - Count;
        }
    }
}

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        // Per plane, the crossings of the triangles with it chained into polylines. A vertex on the
        // plane counts as above it, so each crossing lies on one mesh edge with one end below.
        public static Polyline[] MeshPlane(Mesh mesh, IEnumerable<Plane> planes)
        {
            var result = new List<Polyline>();
            Point3d[] v = mesh.Vertices.ToPoint3dArray();
            var tris = mesh.Faces.SelectMany(f => f.C != f.D ? new[] { (f.A, f.B, f.C), (f.A, f.C, f.D) } : new[] { (f.A, f.B, f.C) }).ToList();
            foreach (Plane plane in planes)
            {
                double[] d = v.Select(p => plane.DistanceTo(p)).ToArray();
                var links = new Dictionary<long, List<long>>();
                long Edge(int a, int b) => ((long)Math.Min(a, b) << 32) | (uint)Math.Max(a, b);
                foreach (var (a, b, c) in tris)
                {
                    long[] cut = new[] { (a, b), (b, c), (c, a) }.Where(e => (d[e.Item1] < 0) != (d[e.Item2] < 0))
                        .Select(e => Edge(e.Item1, e.Item2)).ToArray();
                    for (int k = 0; k < cut.Length; k++)
                    {
                        links.TryAdd(cut[k], new List<long>());
                        links[cut[k]].Add(cut[1 - k]);
                    }
                }
                Point3d At(long e)
                {
                    int a = (int)(e >> 32), b = (int)(e & 0xffffffff);
                    double t = d[a] / (d[a] - d[b]);
                    return v[a] + (v[b] - v[a]) * t;
                }
                // Open chains start at the ends (odd degree), then what is left are loops.
                foreach (long start in links.Keys.OrderBy(k => links[k].Count % 2 == 0).ToList())
                {
                    if (links[start].Count == 0) continue;
                    var pl = new Polyline { At(start) };
                    for (long e = start; links[e].Count > 0;)
                    {
                        long next = links[e][0];
                        links[e].Remove(next);
                        links[next].Remove(e);
                        e = next;
                        Point3d p = At(e);
                        if (p != pl[pl.Count - 1]) pl.Add(p);
                    }
                    if (pl.Count >= 2) result.Add(pl);
                }
            }
            return result.ToArray();
        }
    }
}
