/*
 * Keeps a transformed copy of a tween region's mesh and turns a per-vertex scalar solution into
 * contour curves. A TweenRegion3 supplies the mesh, its boundary polylines, index maps and solver.
 * This class duplicates that mesh, tracks the accumulated transform, and holds per-polyline
 * boundary value arrays and a rho buffer for callers to fill. SolveIntoWorkingTextureCoordinates
 * gathers those values, runs the region's solver and writes the result into each vertex's u
 * texture coordinate. Isolines then contours that u field at requested levels. ResetBoundary
 * rebuilds the region from the current working mesh, which then becomes the new base.
 */
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Tweener
{

    public class TR3WorkingMesh
    {
        /// <summary>
        /// The constructor stores the caller's instance, not a copy, so several working meshes
        /// built from one region share it.
        /// </summary>
        public TweenRegion3 tr;
        /// <summary>
        /// Accumulated transform from the region's ABM2 coordinates to WorkingABM2; identity right
        /// after ResetBoundary.
        /// </summary>
        public Transform WorkingXform = Rhino.Geometry.Transform.Identity;

        /// <summary>
        /// Guids of curves already tweened against this mesh; being a HashSet, inserting a Guid
        /// again changes nothing.
        /// </summary>
        private HashSet<Guid> curvesTracker = new HashSet<Guid>();

        public Rhino.Geometry.Mesh WorkingABM2;
        /// <summary>
        /// One array per entry of tr.BoundaryPolylines, sized to that polyline's Item1 count;
        /// callers write boundary values here, and entries left untouched stay 0.
        /// </summary>
        public List<double[]> WorkingBoundaryValuesAsArrays;
        /// <summary>
        /// Buffer of length tr.nv handed to tr.Solveppure together with the gathered boundary
        /// values.
        /// </summary>
        public double[] WorkingRho;

        /// <summary>
        /// Recomputed from the working mesh on every access, so it is in transformed coordinates;
        /// false asks Rhino for the fast box rather than a tight one.
        /// </summary>
        public BoundingBox BoundingBox { get { return WorkingABM2.GetBoundingBox(false); } }

        public void insertTweenedCurve(Guid g)
        {
            curvesTracker.Add(g);
        }

        public bool alreadyTweenedCurve(Guid g)
        {
            return curvesTracker.Contains(g);
        }

        public void Transform(Transform x)
        {
            WorkingABM2.Transform(x);
            // Rhino applies the right-hand transform first, so x * WorkingXform means the old
            // transform followed by x, keeping WorkingXform equal to everything applied to the
            // mesh so far.
            WorkingXform = x * WorkingXform;
        }

        public void ResetBoundary(IEnumerable<Curve> a, IEnumerable<Curve> b)
        {


            // The new region is built from the current, already transformed working mesh, which is
            // why WorkingXform goes back to identity. The mesh is then duplicated so that later
            // transforms leave tr.ABM2 unchanged.
            tr = new TweenRegion3(WorkingABM2, a, b);
            WorkingABM2 = tr.ABM2.DuplicateMesh();
            WorkingXform = Rhino.Geometry.Transform.Identity;

            // Region, mesh and transform are replaced before this check; the boundary arrays and
            // WorkingRho are only reallocated for a valid region.
            if (!tr.IsValid)
            {
                return;
            }

            WorkingBoundaryValuesAsArrays = new List<double[]>();

            foreach (var x in tr.BoundaryPolylines)
            {
                WorkingBoundaryValuesAsArrays.Add(new double[x.Item1.Count]);
            }

            WorkingRho = new double[tr.nv];
            // Set new texture coordinates based on tri.Solutions
            for (int i = 0; i < WorkingABM2.Vertices.Count; i++)
            {
                // u = Solutions / Scale + ZeroOneSolution, read straight from the new region
                // rather than from any working boundary values; e.g. Solutions 0.5, Scale 2 and
                // ZeroOneSolution 0.3 give 0.55.
                double uc = tr.Solutions[i] / tr.Scale + tr.ZeroOneSolution[i];
                // u is clamped to [0.02, 0.98] and v is fixed at 0.5; Isolines reads only u, so a
                // level such as 0.99 finds no crossings at all.
                WorkingABM2.TextureCoordinates.SetTextureCoordinate(i, new Rhino.Geometry.Point2f((float)RhinoMath.Clamp(uc, .02, .98), (float).5));
            }
            // Copies the texture coordinates into the mesh's surface parameters so both carry the
            // same values.
            WorkingABM2.SetSurfaceParametersFromTextureCoordinates();
        }

        // inexact constructor to make UI more responsive.
        public TR3WorkingMesh(TweenRegion3 otr, Transform xx)
        {

            // An invalid region returns with every field at its default, tr and WorkingABM2
            // included.
            if (!otr.IsValid)
            {
                return;
            }

            tr = otr;
            // Duplicating first means the transform below moves only the working copy, never
            // otr.ABM2.
            WorkingABM2 = otr.ABM2.DuplicateMesh();
            WorkingABM2.Transform(xx);
            // The accumulated transform starts at xx because the duplicate has already been moved
            // by it.
            WorkingXform = xx;

            WorkingBoundaryValuesAsArrays = new List<double[]>();

            foreach (var x in otr.BoundaryPolylines)
            {
                WorkingBoundaryValuesAsArrays.Add(new double[x.Item1.Count]);
            }

            WorkingRho = new double[otr.nv];
        }

        // same as tr.SolveIntoTextureCoordinates();
        // EXPOSED FOR SPEED, to avoid nulls etc. but shouldn't be necessary.
        public void SolveIntoWorkingTextureCoordinates()
        {
            // Right-hand side for the solver: entry i holds a boundary value for boundary vertices
            // and stays 0 for the rest.
            var b = new double[tr.nv];

            for (int i = 0; i < tr.nv; i++)
            {
                // A negative polyline index marks a vertex on no boundary polyline; otherwise the
                // second map gives its position within that polyline's array.
                int n1 = tr.ABM2boundin2boundplcin1[i];
                if (n1 >= 0)
                {
                    b[i] = WorkingBoundaryValuesAsArrays[n1][tr.ABM2boundin2boundplcin2[i]];
                }
            }

            // Texture coordinates below are read from tr.Solutions and tr.ZeroOneSolution after
            // this call, using the same formula and clamp as ResetBoundary.
            tr.Solveppure(b, WorkingRho);

            // Set new texture coordinates based on tri.Solutions
            for (int i = 0; i < WorkingABM2.Vertices.Count; i++)
            {
                double uc = tr.Solutions[i] / tr.Scale + tr.ZeroOneSolution[i];
                WorkingABM2.TextureCoordinates.SetTextureCoordinate(i, new Rhino.Geometry.Point2f((float)RhinoMath.Clamp(uc, .02, .98), (float).5));
            }
            WorkingABM2.SetSurfaceParametersFromTextureCoordinates();
        }

        /// <summary>
        /// Returns contour curves of the u texture coordinate at each level in factors, each paired
        /// with its level and sorted by level; levels are processed in parallel, so curves sharing
        /// one level come in no fixed order.
        /// </summary>
        public List<Tuple<Curve, double>> Isolines(IEnumerable<double> factors)
        {
            // A ConcurrentBag because ForAll adds results from several threads at once.
            var outer = new ConcurrentBag<Tuple<Curve, double>>();

            factors.AsParallel()
                .SelectMany((double f05) =>
                {
                    List<Tuple<Curve, double>> thisFactor = new List<Tuple<Curve, double>>();
                    // Dictionary and segment set are local to one level, so parallel levels never
                    // share state.
                    var pointDictionary = new Dictionary<Tuple<int, int>, Point3d>(); // mesh edge to intersection points with plane (on mesh edge)
                    // Each entry is one face's crossing segment, stored as the two edge keys it
                    // joins: first edge's endpoints, then the second edge's endpoints.
                    HashSet<Tuple<int, int, int, int>> segments = new HashSet<Tuple<int, int, int, int>>();

                    // always [min,middle,max]
                    foreach (Rhino.Geometry.MeshFace m in WorkingABM2.Faces)
                    {
                        if (m.IsValid())
                        {
                            var arr = new int[] { m.A, m.B, m.C };
                            // Sorting the indices makes every edge key (lower, higher), so two
                            // faces sharing an edge produce the same key and its crossing point is
                            // computed once.
                            Array.Sort(arr);
                            (int a, int b, int c) = (arr[0], arr[1], arr[2]);
                            var aUV = WorkingABM2.TextureCoordinates[a];
                            var a2D_f05 = aUV[0] - f05;
                            var bUV = WorkingABM2.TextureCoordinates[b];
                            var b2D_f05 = bUV[0] - f05;
                            var cUV = WorkingABM2.TextureCoordinates[c];
                            var c2D_f05 = cUV[0] - f05;

                            // unnecessary is a and b and b and c are checked, but cheap
                            bool a2D_gt_f05 = a2D_f05 > 0;
                            // Testing > 0 puts a vertex lying exactly on the level on the low
                            // side, so an edge crosses only when its endpoints fall on opposite
                            // sides.
                            bool b2D_gt_f05 = b2D_f05 > 0;
                            bool c2D_gt_f05 = c2D_f05 > 0;

                            // for the dictionary: every combination is in there once.
                            if (!pointDictionary.ContainsKey(new Tuple<int, int>(a, b)) && a2D_gt_f05 != b2D_gt_f05)
                            {
                                // Linear interpolation along the edge: ratio is the fraction from
                                // a toward b and inv equals 1 - ratio. E.g. a at -0.1 and b at 0.3
                                // give ratio 0.25 and inv 0.75, a quarter of the way from a to b.
                                var ratio = a2D_f05 / (a2D_f05 - b2D_f05);
                                var inv = b2D_f05 / (b2D_f05 - a2D_f05);
                                var x = ratio * WorkingABM2.Vertices[b].X + inv * WorkingABM2.Vertices[a].X;
                                var y = ratio * WorkingABM2.Vertices[b].Y + inv * WorkingABM2.Vertices[a].Y;
                                var z = ratio * WorkingABM2.Vertices[b].Z + inv * WorkingABM2.Vertices[a].Z;
                                pointDictionary[new Tuple<int, int>(a, b)] = new Point3d(x, y, z);
                            }
                            if (!pointDictionary.ContainsKey(new Tuple<int, int>(a, c)) && a2D_gt_f05 != c2D_gt_f05)
                            {
                                var ratio = a2D_f05 / (a2D_f05 - c2D_f05);
                                var inv = c2D_f05 / (c2D_f05 - a2D_f05);
                                var x = ratio * WorkingABM2.Vertices[c].X + inv * WorkingABM2.Vertices[a].X;
                                var y = ratio * WorkingABM2.Vertices[c].Y + inv * WorkingABM2.Vertices[a].Y;
                                var z = ratio * WorkingABM2.Vertices[c].Z + inv * WorkingABM2.Vertices[a].Z;
                                pointDictionary[new Tuple<int, int>(a, c)] = new Point3d(x, y, z);
                            }
                            if (!pointDictionary.ContainsKey(new Tuple<int, int>(b, c)) && b2D_gt_f05 != c2D_gt_f05)
                            {
                                var ratio = b2D_f05 / (b2D_f05 - c2D_f05);
                                var inv = c2D_f05 / (c2D_f05 - b2D_f05);
                                var x = ratio * WorkingABM2.Vertices[c].X + inv * WorkingABM2.Vertices[b].X;
                                var y = ratio * WorkingABM2.Vertices[c].Y + inv * WorkingABM2.Vertices[b].Y;
                                var z = ratio * WorkingABM2.Vertices[c].Z + inv * WorkingABM2.Vertices[b].Z;
                                pointDictionary[new Tuple<int, int>(b, c)] = new Point3d(x, y, z);
                            }
                            // appends segments to list (special cases).
                            if ((a2D_gt_f05 == b2D_gt_f05) && (a2D_gt_f05 != c2D_gt_f05))
                            {
                                segments.Add(new Tuple<int, int, int, int>(a, c, b, c));
                            }
                            if ((a2D_gt_f05 == c2D_gt_f05) && (a2D_gt_f05 != b2D_gt_f05))
                            {
                                segments.Add(new Tuple<int, int, int, int>(a, b, b, c));
                            }
                            if ((b2D_gt_f05 == c2D_gt_f05) && (b2D_gt_f05 != a2D_gt_f05))
                            {
                                segments.Add(new Tuple<int, int, int, int>(a, b, a, c));
                            }
                        }
                    }
                    // extract contours one at a time from pointDictionary et c.
                    if (segments.Any())
                    {
                        // Chains segments into polylines by growing seq, a list of edge keys whose
                        // crossing points become the vertices, from either end.
                        Tuple<int, int, int, int> first = segments.First();
                        var seq = new LinkedList<Tuple<int, int>>();
                        seq.AddFirst(new Tuple<int, int>(first.Item1, first.Item2));
                        seq.AddFirst(new Tuple<int, int>(first.Item3, first.Item4));

                        segments.Remove(first);

                        while (segments.Any())
                        {
                            int head1 = seq.First.Value.Item1;
                            int head2 = seq.First.Value.Item2;
                            int tail1 = seq.Last.Value.Item1;
                            int tail2 = seq.Last.Value.Item2;

                            // On a manifold mesh an edge belongs to at most two faces, so at most
                            // one remaining segment touches the head; Take(2) caps the search.
                            var headmatches = segments.Where(x => (x.Item1 == head1 && x.Item2 == head2)
                                                   || (x.Item3 == head1 && x.Item4 == head2)).Take(2).ToList();


                            if (headmatches.Any())
                            {
                                foreach (Tuple<int, int, int, int> element in headmatches)
                                {
                                    int a1 = element.Item1;
                                    int a2 = element.Item2;
                                    int b1 = element.Item3;
                                    int b2 = element.Item4;

                                    LinkedListNode<Tuple<int, int>> next = seq.First.Next;

                                    // seq holds at least two keys here, since every chain starts
                                    // from one segment's two keys.
                                    if (next == null || next.Value == null)
                                    {
                                        throw new Exception("SHOULDNT HAPPEN");
                                    }

                                    int check1 = next.Value.Item1;
                                    int check2 = next.Value.Item2;

                                    // The segment is removed whether or not it extends the chain.
                                    segments.Remove(element);

                                    // A segment whose other key equals the head's neighbour would
                                    // step back along the chain, so it is dropped without being
                                    // added.
                                    if ((b1 != check1 || b2 != check2) && (a1 != check1 || a2 != check2))
                                    {
                                        // Adds whichever key of the segment is not the head. When
                                        // a loop closes, its last segment puts the tail key at the
                                        // front as well, so a closed contour starts and ends on
                                        // the same point.
                                        if (a1 == head1 && a2 == head2)
                                        {
                                            seq.AddFirst(new Tuple<int, int>(b1, b2));
                                            break;
                                        }
                                        else
                                        {
                                            seq.AddFirst(new Tuple<int, int>(a1, a2));
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {

                                // The tail is searched only when nothing matches the head.
                                var tailmatches = segments.Where(x => (x.Item1 == tail1 && x.Item2 == tail2)
                                                       || (x.Item3 == tail1 && x.Item4 == tail2)).Take(2).ToList();


                                if (tailmatches.Any())
                                {
                                    foreach (Tuple<int, int, int, int> element in tailmatches)
                                    {
                                        int a1 = element.Item1;
                                        int a2 = element.Item2;
                                        int b1 = element.Item3;
                                        int b2 = element.Item4;

                                        // Mirrors the head case: the key before the tail is what a
                                        // backward step would return to.
                                        LinkedListNode<Tuple<int, int>> next = seq.Last.Previous;

                                        if (next == null || next.Value == null)
                                        {
                                            throw new Exception("SHOULDNT HAPPEN");
                                        }

                                        int check1 = next.Value.Item1;
                                        int check2 = next.Value.Item2;

                                        segments.Remove(element);

                                        if ((b1 != check1 || b2 != check2) && (a1 != check1 || a2 != check2))
                                        {
                                            if (a1 == tail1 && a2 == tail2)
                                            {
                                                seq.AddLast(new Tuple<int, int>(b1, b2));
                                                break;
                                            }
                                            else
                                            {
                                                seq.AddLast(new Tuple<int, int>(a1, a2));
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Neither end can grow, so this chain is finished and emitted
                                    // as a curve, and a new chain starts from any remaining
                                    // segment.
                                    Polyline y = new Polyline();
                                    y.Capacity = seq.Count;

                                    foreach (Tuple<int, int> item in seq)
                                    {
                                        y.Add(pointDictionary[item]);
                                    }
                                    thisFactor.Add(new Tuple<Curve, double>(y.ToPolylineCurve().ToNurbsCurve(), f05));

                                    seq.Clear();

                                    // Leaving with seq cleared stops the code after the loop from
                                    // emitting this chain a second time.
                                    if (!segments.Any())
                                    {
                                        break;
                                    }

                                    Tuple<int, int, int, int> start = segments.First();

                                    seq.AddFirst(new Tuple<int, int>(start.Item1, start.Item2));
                                    seq.AddFirst(new Tuple<int, int>(start.Item3, start.Item4));

                                    segments.Remove(start);
                                }
                            }
                        }

                        // get components, make curve of them, do it again for remaining ones.

                        if (seq.Any())
                        {
                            // Emits the chain still open when the segments ran out.
                            Polyline y = new Polyline();
                            y.Capacity = seq.Count;

                            foreach (Tuple<int, int> item in seq)
                            {
                                y.Add(pointDictionary[item]);
                            }


                            thisFactor.Add(new Tuple<Curve, double>(y.ToPolylineCurve().ToNurbsCurve(), f05));
                        }
                    }
                    return thisFactor;
                }
                 )
                .Where(t => t.Item1 != null && t.Item1.IsValid)
                .ForAll(x => outer.Add(x));

            // Sorting by level restores order across levels after the unordered bag; e.g. factors
            // 0.7 and 0.2 return the 0.2 curves first.
            return outer.OrderBy(t => t.Item2).ToList();
        }
    }
}
