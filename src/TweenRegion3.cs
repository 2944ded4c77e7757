using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

#pragma warning disable 1591

namespace Tweener
{
    /// <summary>
    /// Wraps one mesh, its tagged boundary polylines and a native solver handle, and owns that
    /// handle. The 0..1 blend between "from" boundaries (Item2 false) and "to" boundaries (Item2
    /// true) is ZeroOneSolution; later boundary offsets are solved on top of it and shown as a
    /// colour gradient.
    /// </summary>
    public class TweenRegion3 : IDisposable
    {
        private protected SolverHandle Solver;
        public Mesh ABM2;
        public double[] ZeroOneSolution;  // Za in old code
        public Tuple<Polyline, bool>[] BoundaryPolylines;
        public bool locked = false;
        public double Scale;

        // Cached flat boundary vector for the Poisson solve.
        private double[] BoundaryValuesFlat;

        protected double[] DefaultFactors;
        protected AnimDisplayConduit3 TweenMeshConduit;
        public double[] rho;

        /// <summary>
        /// Captured at construction; a later change of active document does not affect this object.
        /// </summary>
        protected readonly RhinoDoc doc = RhinoDoc.ActiveDoc;

        public int[] ABM2boundin2boundplcin1 = { }; // Ib in Old code
        public int[] ABM2boundin2boundplcin2 = { }; // IIb in Old code

        // Index of the first boundary vertex, set during ClassifyBoundary.
        private int firstBoundary = -1;

        /// <summary>
        /// Runs an action on the UI thread synchronously. Safe to call from
        /// UI thread directly, or from background computation thread(s).
        /// </summary>
        private static void RunOnUiThread(Action uiAction)
        {
            // Runs inline when already on the UI thread. The Invoke path is described as
            // synchronous in the summary above.
            if (RhinoApp.InvokeRequired)
                RhinoApp.InvokeOnUiThread(uiAction);
            else
                uiAction();
        }

        /// <summary>
        /// Classifies all mesh vertices as boundary/non-boundary.
        /// Returns the boundary vertex count.
        /// Sets <see cref="firstBoundary"/> as a side effect.
        /// </summary>
        private int ClassifyBoundary(Mesh mesh, out int[] status)
        {
            int nVert = mesh.Vertices.Count;
            ABM2boundin2boundplcin1 = new int[nVert];
            ABM2boundin2boundplcin2 = new int[nVert];
            Array.Fill(ABM2boundin2boundplcin1, -1);
            Array.Fill(ABM2boundin2boundplcin2, -1);
            firstBoundary = -1;

            // Mark which mesh vertices lie on any boundary polyline
            {
                var isBoundary = new bool[nVert];
                using (var pc = new PointCloud(mesh.Vertices.ToPoint3dArray()))
                {
                    foreach (var bpp in BoundaryPolylines)
                    {
                        foreach (Point3d bpp1 in bpp.Item1)
                            isBoundary[pc.ClosestPoint(bpp1)] = true;

                        // Cancelling returns 0 with a null status. Both maps have already been
                        // reset to -1 at this point.
                        if (Cancel.IsCancelled)
                        {
                            status = null;
                            return 0;
                        }
                    }
                }

                int count = 0;
                for (int i = 0; i < nVert; i++)
                {
                    if (!isBoundary[i]) continue;

                    count++;
                    if (firstBoundary < 0)
                        firstBoundary = i;

                    var vert = mesh.Vertices[i];
                    double bestDist2 = double.PositiveInfinity;
                    // A vertex close to several polylines is assigned to the nearest one. Because
                    // the comparison is strict, a tie keeps the lower polyline index.
                    for (int j = 0; j < BoundaryPolylines.Length; j++)
                    {
                        int idx = BoundaryPolylines[j].Item1.ClosestIndex(vert);
                        double d2 = BoundaryPolylines[j].Item1[idx].DistanceToSquared(vert);
                        if (d2 < bestDist2)
                        {
                            ABM2boundin2boundplcin1[i] = j;
                            ABM2boundin2boundplcin2[i] = idx;
                            bestDist2 = d2;
                        }
                    }
                }

                status = BuildStatusArray(ABM2boundin2boundplcin1, BoundaryPolylines);
                return count;
            }
        }

        /// <summary>Creates an int[] of status flags for each vertex.</summary>
        private static int[] BuildStatusArray(int[] map1, Tuple<Polyline, bool>[] polylines)
        {
            var s = new int[map1.Length];
            for (int i = 0; i < map1.Length; i++)
            {
                int b = map1[i];
                // Per-vertex status codes passed to the native solver: a vertex on no boundary is
                // Interior, one on a "to" polyline (Item2 true) DiriHot, and one on a "from"
                // polyline DiriCold. The order must match map1, which is indexed by mesh vertex.
                s[i] = (int)(b < 0 ? BoundaryStatus.Interior : polylines[b].Item2 ? BoundaryStatus.DiriHot : BoundaryStatus.DiriCold);
            }

            return s;
        }

        /// <summary>
        /// Builds the initial flat boundary value vector from the stored
        /// per-polyline boundary values, using the vertex-to-polyline maps.
        /// </summary>
        private double[] BuildInitialBoundaryValuesFlat()
        {
            var bvf = new double[ABM2.Vertices.Count];
            for (int idx = 0; idx < bvf.Length; idx++)
            {
                int mapIdx = ABM2boundin2boundplcin1[idx];
                // Only "to" boundary vertices start at 1. This matches the 0/1 tagging in
                // BoundaryValuesAsArrays.
                if (mapIdx >= 0 && BoundaryPolylines[mapIdx].Item2)
                    bvf[idx] = 1.0;
                // non-interior-boundary and non-boundary vertices stay 0
            }

            return bvf;
        }

        /// <summary>
        /// Fills the interior (non-boundary) vertex values of <paramref name="rho"/>
        /// with a Gaussian falloff of squared width <paramref name="bwsq"/> around the
        /// first boundary vertex, multiplied by <paramref name="scale"/>.
        /// </summary>
        private void FillInteriorGaussian(double[] rho, double bwsq, double scale)
        {
            // firstBoundary must already be set by ClassifyBoundary to a vertex index of zero or
            // more. A value of -1, meaning no boundary vertex was found, would throw here.
            var somebound = ABM2.Vertices[firstBoundary];

            Parallel.For(0, ABM2.Vertices.Count, i =>
            {
                // Boundary vertices keep their existing rho value; only vertices on no boundary
                // receive the Gaussian.
                if (ABM2boundin2boundplcin1[i] >= 0)
                    return;

                double d = ABM2.Vertices[i].DistanceTo(somebound);
                rho[i] = scale * Math.Exp(-d * d / bwsq);
            });
        }

        public bool Hidden { get; private set; }

        /// <summary>
        /// Last native error code reported by the solver.
        /// </summary>
        private int error => Solver?.err ?? 0;

        /// <summary>Human-readable reason this region is not valid.</summary>
        public string IsValidWhyNot
        {
            get
            {
                // Licence codes from lierror are checked before the mesh codes from the solver;
                // any other failure reads as expired.
                if (IsValid)
                    return "";
                if (lierror != null)
                {
                    if (lierror.Item1 == 21)
                        return "Tweener needs update";
                    if (lierror.Item1 == 17 || lierror.Item1 == 20)
                        return "License expired";
                    if (error == 22)
                        return "Mesh contains duplicate vertices";
                    if (error == 23)
                        return "Mesh contains degenerate triangles";
                    if (error == 24)
                        return "Mesh is disconnected";

                    return "Expired TweenerMesh";
                }

                return "Tweener not initialized";
            }
        }

        public string TypeName => "TweenerMesh";

        public string TypeDescription => "A mesh used for tweening its boundaries";

        public List<double[]> BoundaryValuesAsArrays { get; private set; }

        /// <summary>
        /// Authoritative state for the mesh's display gradient. <c>null</c>
        /// until one of the <c>SetTexture</c> overloads has been called.
        /// </summary>
        public TweenGradient Gradient { get; private set; }

        /// <summary>True once a gradient has been selected for this mesh.</summary>
        public bool HasColors => Gradient != null && Gradient.Factors != null;

        /// <summary>
        /// Applies the transform directly to the wrapped mesh.
        /// </summary>
        public void Transform(Transform x)
        {
            ABM2.Transform(x);
        }

        /// <summary>
        /// Resets the display gradient. Builds a fresh
        /// <see cref="TweenGradient"/> from a preset <paramref name="colorTheme"/>
        /// and a sine-spaced factor vector from <paramref name="nfactors"/>.
        /// </summary>
        public void SetTexture(int colorTheme, int nfactors, bool discrete, bool zebra)
        {
            // Sine-squared spacing puts the factors strictly inside (0,1), rising and denser near
            // both ends. For example, with nfactors = 12: f = 1 gives sin²(π/26) ≈ 0.0145, f = 6
            // gives about 0.44, and f = 12 gives about 0.985.
            DefaultFactors = Enumerable.Range(1, nfactors)
                .Select(f => Math.Pow(Math.Sin((double)f / (nfactors + 1) * Math.PI / 2.0), 2))
                .ToArray();
            Gradient = new TweenGradient(colorTheme, DefaultFactors, discrete, zebra);

            if (TweenMeshConduit != null)
                TweenMeshConduit.ResetTexture();
            else
                TweenMeshConduit = new AnimDisplayConduit3(this) { Enabled = false };
        }

        /// <summary>
        /// Installs a fully-specified gradient and resets the display
        /// conduit's texture.
        /// </summary>
        public void SetTexture(TweenGradient gradient)
        {
            if (gradient == null) return;
            DefaultFactors = gradient.Factors == null ? null : (double[])gradient.Factors.Clone();
            Gradient = gradient;
            TweenMeshConduit?.ResetTexture();
        }

        /// <summary>
        /// Converts quads to triangles, welds coincident vertices and returns the
        /// welded mesh together with a map from each original vertex to its
        /// welded vertex.
        /// </summary>
        /// <remarks>
        /// Returns the input mesh untouched (and an identity
        /// map) when welding removes nothing.
        /// </remarks>
        private static Tuple<Mesh, int[]> WeldMesh(Mesh ABM)
        {
            // Converting quads to triangles changes the caller's mesh in place, even when no weld
            // happens.
            ABM.Faces.ConvertQuadsToTriangles();
            int oldNumVert = ABM.Vertices.Count;
            int oldNumFace = ABM.Faces.Count;
            double[] vert = new double[3 * oldNumVert];
            for (int i = 0; i < oldNumVert; i++)
            {
                Point3f p = ABM.Vertices[i];
                vert[3 * i] = p.X;
                vert[3 * i + 1] = p.Y;
                vert[3 * i + 2] = p.Z;
            }

            int[] face = new int[3 * oldNumFace];
            for (int i = 0; i < oldNumFace; i++)
            {
                MeshFace f = ABM.Faces[i];
                face[3 * i] = f.A;
                face[3 * i + 1] = f.B;
                face[3 * i + 2] = f.C;
            }

            // The weld tolerance scales with the mesh size, for example a diagonal of 100 gives a
            // radius of 1e-4, so the same relative gap is merged on small and large meshes.
            double weldRadius = ABM.GetBoundingBox(false).Diagonal.Length / 1e6;
            var (weldedVert, weldedTri, vert2Weldvert) =
                SolverHandle.Weld(vert, face, weldRadius);
            int newNumVert = weldedVert.Length / 3;
            int newNumTri = weldedTri.Length / 3;
            // When the counts are unchanged, the input mesh itself is returned with the map v ->
            // v, instead of a rebuilt copy.
            if (newNumVert == oldNumVert && newNumTri == oldNumFace)
            {
                // Nothing was welded away; identity map (v -> v).
                var ident = new int[oldNumVert];
                for (int i = 0; i < oldNumVert; i++)
                    ident[i] = i;
                return new Tuple<Mesh, int[]>(ABM, ident);
            }

            Mesh welded = new Mesh();
            welded.Vertices.UseDoublePrecisionVertices = true;
            welded.Vertices.Capacity = newNumVert;
            for (int i = 0; i < newNumVert; i++)
                welded.Vertices.Add(weldedVert[3 * i], weldedVert[3 * i + 1], weldedVert[3 * i + 2]);

            welded.Faces.Capacity = newNumTri;
            for (int i = 0; i < newNumTri; i++)
                welded.Faces.AddFace(weldedTri[3 * i], weldedTri[3 * i + 1], weldedTri[3 * i + 2]);

            int nrmvtx = oldNumVert - newNumVert;
            if (nrmvtx > 0)
                RhinoApp.WriteLine("Needed to remove " + nrmvtx + " vertices from the input mesh");

            return new Tuple<Mesh, int[]>(welded, vert2Weldvert);
        }

        /// <summary>Lightweight constructor: tweens from the first naked edge to the remaining naked edges.</summary>
        public TweenRegion3(Mesh M)
            : this(M ?? new Mesh(), M == null ? new Polyline[0] : new[] { M.GetNakedEdges()[0] }, M?.GetNakedEdges().Skip(1).ToArray() ?? new Polyline[0]) { }

        /// <summary>
        /// Resets the wrapper's boundary to the given boundary curves, pulled
        /// onto a copy of <paramref name="m"/>, and re-runs the solve.
        /// </summary>
        public void ResetBoundary(Mesh m, IEnumerable<Curve> A, IEnumerable<Curve> B)
        {
            ABM2 = m.DuplicateMesh();
            // Curves are pulled within 1/1000 of the mesh diagonal; the constructors taking curves
            // use the same tolerance.
            double d = ABM2.GetBoundingBox(false).Diagonal.Length / 1000;
            var Atp = A.Select(a => ABM2.PullCurve(a, d).ToPolyline()).ToList();
            var Btp = B.Select(b => ABM2.PullCurve(b, d).ToPolyline()).ToList();

            BoundaryPolylines = new Tuple<Polyline, bool>[Atp.Count() + Btp.Count()];

            for (int i = 0; i < Atp.Count(); i++)
            {
                BoundaryPolylines[i] = new Tuple<Polyline, bool>(Atp[i], false);
            }

            for (int i = 0; i < Btp.Count(); i++)
            {
                BoundaryPolylines[i + Atp.Count()] = new Tuple<Polyline, bool>(Btp[i], true);
            }

            // The previous native handle is released before a new one is created. Solver must not
            // be null here.
            Solver.Dispose();
            Solver = new SolverHandle(new List<string>(), null);
            if (!Solver.dllfound)
                return;

            var r = ClassifyBoundary(ABM2, out var stat);

            // A cancelled classification leaves no status; the reset stops here, disposed.
            if (stat == null)
            {
                Dispose();
                return;
            }

            if (r == 1)
                throw new Exception("Tweener error: not all tween curves could be pulled back to the mesh. Cannot tween in this case.");

            // Matlab can do this in a few lines using convn etc ...

            var ABM2Vcoords = ABM2.Vertices
                  .SelectMany(v => new[] { v.X, v.Y, v.Z }).ToArray();
            var ABM2Ttop_vertind = ABM2.Faces
                            .SelectMany(t => new[] { t.A, t.B, t.C }).ToArray();
            var lie = new Tuple<int, int>(0, 0);
            try
            {
                lie = Solver.allocMeshTagged(ABM2Vcoords, ABM2Ttop_vertind, stat);
            }
            catch (Exception e)
            {
                throw new Exception("Could not call into sldm.dll correctly ... version mismatch?" + e.Message);
            }

            // Licence codes: 15 and 18 continue with a log line, 16 and 19 continue but show an
            // on-screen warning, and 17, 20 and 21 dispose and stop. Other values fall through to
            // the mesh check.
            switch (lie.Item1)
            {
                case 15:
                    RhinoApp.WriteLine("Valid MAC address license checked.");
                    break;
                case 16:
                    RunOnUiThread(() =>
                    {
                        new DrawWarningTextConduit("Tweener MAC address license has expired. Please update or write me.").Enabled = true;
                    });
                    break;
                case 17:
                    RhinoApp.WriteLine("Your Tweener MAC address license has expired. Write to support@tweener-licensing.example to renew the license!", 0);
                    Dispose();
                    return;
                case 18:
                    RhinoApp.WriteLine("Tweener trial license checked.");
                    break;
                case 19:
                    RunOnUiThread(() =>
                    {
                        new DrawWarningTextConduit("Tweener trial license expired. Please update or visit https://tweener-licensing.example/Tweeners.").Enabled = true;
                    });
                    break;
                case 20:
                    RhinoApp.WriteLine("Your Tweener trial has expired. Please update or visit https://tweener-licensing.example/Tweeners to renew the license!");
                    Dispose();
                    return;
                case 21:
                    RhinoApp.WriteLine("Your Tweener is too old. Please update with the package manager and restart Rhino to use Tweener.");
                    Dispose();
                    return;
            }
            // Mesh codes: 0 continues, while 22, 23, 24 and any other code dispose and stop.
            switch (lie.Item2)
            {
                case 22:
                    RhinoApp.WriteLine("Error - the input mesh has duplicate points. Please clean your input mesh before passing it to the Tweener. Thank you.");
                    Dispose();
                    return;
                case 23:
                    RhinoApp.WriteLine("Error - the input mesh has degenerate triangles. Please clean your input mesh before passing it to the Tweener. Thank you.");
                    Dispose();
                    return;
                case 24:
                    RhinoApp.WriteLine("Error - the input mesh has lonesome vertices. Please cover all vertices with some triangle. Thank you.");
                    Dispose();
                    return;
                case 0:
                    break;
                default:
                    RhinoApp.WriteLine("Error - some internal error " + lie.Item2 + " - this should not occur. Please kindly write me about it, so Tweener can improve,thank you");
                    Dispose();
                    return;
            }

            if (Info != 0)
            {
                RhinoApp.WriteLine("Caution: numerical issue nr " + Info);
                RhinoApp.WriteLine("This should not happen. Please file a bug report with your input. Thank you.");
            }

            BoundaryValuesAsArrays = new List<double[]>();
            for (int i = 0; i < BoundaryPolylines.Length; i++)
                BoundaryValuesAsArrays.Add(new double[BoundaryPolylines[i].Item1.Count]);

            for (int i = 0; i < BoundaryValuesAsArrays.Count; i++)
            {
                double v = BoundaryPolylines[i].Item2 ? 1.0 : 0.0;
                for (int j = 0; j < BoundaryValuesAsArrays[i].Length; j++)
                    BoundaryValuesAsArrays[i][j] = v;
            }

            BoundaryValuesFlat = BuildInitialBoundaryValuesFlat();

            rho = new double[ABM2.Vertices.Count];
            ZeroOneSolution = new double[ABM2.Vertices.Count];

            try
            {
                Solver.solvepTagged(BoundaryValuesFlat, rho);
                // Copies nv values; ZeroOneSolution has one slot per mesh vertex.
                Array.Copy(Solver.solutions, ZeroOneSolution, Solver.nv);
            }
            catch (Exception emi)
            {
                Dispose();
                throw new Exception("Error during call to native library. Maybe sldm.dll or version mismatch ?" + emi.Message);
            }

            SetTexture(49, 12, true, false);
            for (int i = 0; i < ABM2.Vertices.Count; i++)
                ZeroOneSolution[i] = RhinoMath.Clamp(ZeroOneSolution[i], 0, 1);

            ABM2.TextureCoordinates.Clear();
            // u carries the 0..1 blend and v is fixed at 0.5, so the gradient texture is read
            // along one row.
            ABM2.TextureCoordinates.AddRange(ZeroOneSolution.Select(s => new Point2f((float)s, 0.5f)).ToArray());
            ABM2.SetSurfaceParametersFromTextureCoordinates();

            if (BoundaryPolylines.Length == 1)
            {
                // Same single-boundary source as in the main constructor. gaugeRhoScale and
                // FillInteriorGaussian need firstBoundary, which ClassifyBoundary set above.
                double rs = gaugeRhoScale(Math.Pow(Scale / 5, 2), 1);
                FillInteriorGaussian(rho, Math.Pow(Scale / 5, 2), -rs);
            }
        }

        public TweenRegion3(Mesh ABMi, Polyline[] FromBoundaryPolylines, Polyline[] ToBoundaryPolylines)
        {
            BoundaryPolylines = new Tuple<Polyline, bool>[FromBoundaryPolylines.Length + ToBoundaryPolylines.Length];
            for (int i = 0; i < FromBoundaryPolylines.Length; i++)
            {
                BoundaryPolylines[i] = new Tuple<Polyline, bool>(FromBoundaryPolylines[i], false);
            }
            for (int i = 0; i < ToBoundaryPolylines.Length; i++)
            {
                BoundaryPolylines[i + FromBoundaryPolylines.Length] = new Tuple<Polyline, bool>(ToBoundaryPolylines[i], true);
            }

            // An empty mesh leaves Solver null, so IsValid reports false.
            if (ABMi.Vertices.Count == 0)
                return;

            Solver = new SolverHandle(new List<string>(), null);
            // Without the native library the object stays unsolved; no boundary data or texture is
            // built.
            if (!Solver.dllfound)
                return;

            RunOnUiThread(() =>
            {
                Rhino.UI.StatusBar.ShowProgressMeter(0, 1, "Tweener initializing ...", true, false);
            });
            Stopwatch t = new Stopwatch();
            t.Start();

            Mesh ABM = WeldMesh(ABMi).Item1;
            // Boundary classification and the solver both index by mesh vertex, so every vertex
            // has to be its own topology vertex.
            if (ABM.TopologyVertices.Count != ABM.Vertices.Count)
                throw new Exception("ABM has more vertices than top vertices.");

            ABM2 = ABM;

            var res = ClassifyBoundary(ABM2, out var stat);

            // A cancelled classification leaves no status; the region stops here, disposed.
            if (stat == null)
            {
                Dispose();
                return;
            }

            if (res == 1)
            {
                RhinoApp.WriteLine("Tweener error: not all tween curves could be pulled back to the mesh. Cannot tween in this case.");
                return;
            }

            // Matlab can do this in a few lines using convn etc ...
            var Vcoords = ABM2.Vertices
                  .SelectMany(v => new[] { v.X, v.Y, v.Z }).ToArray();
            var ABMttop_vertind = ABM2.Faces
                            .SelectMany(t => new[] { t.A, t.B, t.C }).ToArray();
            lierror = new Tuple<int, int>(0, 0);
            try
            {
                lierror = Solver.allocMeshTagged(Vcoords, ABMttop_vertind, stat);
            }
            catch (Exception emi)
            {
                RhinoApp.WriteLine("Could not call into sldm.dll correctly ... version mismatch?");
                RhinoApp.WriteLine(emi.Message);
                RunOnUiThread(() =>
                {
                    Rhino.UI.StatusBar.HideProgressMeter();
                });
                return;
            }

            // Same licence code handling as in ResetBoundary; here the codes are also kept in
            // lierror for IsValidWhyNot.
            switch (lierror.Item1)
            {
                case 15:
                    RhinoApp.WriteLine("Valid MAC address license checked.");
                    break;
                case 16:
                    RunOnUiThread(() =>
                    {
                        new DrawWarningTextConduit("Tweener MAC address license has expired. Please update or write me.").Enabled = true;
                    });
                    break;
                case 17:
                    RhinoApp.WriteLine("Your Tweener MAC address license has expired. Write to support@tweener-licensing.example to renew the license!", 0);
                    Dispose();
                    return;
                case 18:
                    RhinoApp.WriteLine("Tweener trial license checked.");
                    break;
                case 19:
                    RunOnUiThread(() =>
                    {
                        new DrawWarningTextConduit("Tweener trial license expired. Please update or visit https://tweener-licensing.example/Tweeners.").Enabled = true;
                    });
                    break;
                case 20:
                    RhinoApp.WriteLine("Your Tweener trial has expired. Please update or visit https://tweener-licensing.example/Tweeners to renew the license!");
                    Dispose();
                    return;
                case 21:
                    RhinoApp.WriteLine("Your Tweener needs an update with the PackageManager command. Then, restart Rhino.");
                    Dispose();
                    return;
            }
            // Mesh status codes; 0 means the mesh was accepted.
            switch (lierror.Item2)
            {
                case 22:
                    RhinoApp.WriteLine("Error - the input mesh has duplicate points. Please clean your input mesh before passing it to the Tweener. Thank you.");
                    Dispose();
                    return;
                case 23:
                    RhinoApp.WriteLine("Error - the input mesh has degenerate triangles. Please clean your input mesh before passing it to the Tweener. Thank you.");
                    Dispose();
                    return;
                case 24:
                    RhinoApp.WriteLine("Error - the input mesh has lonesome vertices. Please cover all vertices with some triangle. Thank you.");
                    Dispose();
                    return;
                case 0:
                    break;
                default:
                    RhinoApp.WriteLine("Error - some internal error " + lierror.Item2 + " - this should not occur. Please kindly write me about it, so Tweener can improve,thank you");
                    Dispose();
                    return;
            }

            if (Info != 0)
            {
                RhinoApp.WriteLine("Caution: numerical issue nr " + Info);
                RhinoApp.WriteLine("This should not happen. Please file a bug report with your input. Thank you.");
            }

            BoundaryValuesAsArrays = new List<double[]>();
            for (int i = 0; i < BoundaryPolylines.Length; i++)
                BoundaryValuesAsArrays.Add(new double[BoundaryPolylines[i].Item1.Count]);

            for (int i = 0; i < BoundaryValuesAsArrays.Count; i++)
            {
                double v = BoundaryPolylines[i].Item2 ? 1.0 : 0.0;
                for (int j = 0; j < BoundaryValuesAsArrays[i].Length; j++)
                    BoundaryValuesAsArrays[i][j] = v;
            }

            BoundaryValuesFlat = BuildInitialBoundaryValuesFlat();

            rho = new double[ABM2.Vertices.Count];
            ZeroOneSolution = new double[ABM2.Vertices.Count];

            try
            {
                Solver.solvepTagged(BoundaryValuesFlat, rho);
                for (int i = 0; i < Solver.nv; i++)
                    ZeroOneSolution[i] = Solver.solutions[i];
            }
            catch (Exception emi)
            {
                RhinoApp.WriteLine("Error during call to native library. Maybe sldm.dll or version mismatch ?");
                RhinoApp.WriteLine(emi.Message);
                Dispose();
                return;
            }

            for (int i = 0; i < ABM2.Vertices.Count; i++)
                ZeroOneSolution[i] = RhinoMath.Clamp(ZeroOneSolution[i], 0, 1);

            ABM2.TextureCoordinates.Clear();
            for (int i = 0; i < ABM2.Vertices.Count; i++)
                ABM2.TextureCoordinates.Add(ZeroOneSolution[i], 0.5);
            ABM2.SetSurfaceParametersFromTextureCoordinates();
            RhinoApp.WriteLine("Tweener operation started successfully.");

            // Scale is the mesh diagonal and is set only here; ResetBoundary keeps the previous
            // value.
            Scale = ABM.GetBoundingBox(false).Diagonal.Length;

            SetTexture(49, 12, true, false);

            if (BoundaryPolylines.Length == 1)
            {
                // With a single boundary curve there is no "to" side, so rho gets a negative
                // Gaussian bump of squared width (Scale/5)² centred on the first boundary vertex.
                // For example, with Scale = 100 the squared width is 400, and a vertex 20 away
                // gets exp(-1) ≈ 0.37 of the peak.
                double rs = gaugeRhoScale(Math.Pow(Scale / 5, 2), 1);
                FillInteriorGaussian(rho, Math.Pow(Scale / 5, 2), -rs);
            }

            // After the base blend is stored, all per-curve offsets are reset to zero. The
            // following BoundaryToScalarField then shows the plain blend, and later SetBoundary
            // values act as offsets on top of it.
            for (int i = 0; i < nboundcomp; i++)
                Array.Clear(BoundaryValuesAsArrays[i], 0, BoundaryValuesAsArrays[i].Length);

            BoundaryToScalarField();

            RunOnUiThread(() =>
            {
                Rhino.UI.StatusBar.HideProgressMeter();
            });
        }

        /// <summary>
        /// Main constructor of TweenRegion3: convenience overload taking a
        /// single start and end curve.
        /// </summary>
        public TweenRegion3(Mesh ABM, Curve from, Curve to)
            : this(ABM,
                   new[] { ABM.PullCurve(from, ABM.GetBoundingBox(false).Diagonal.Length / 1000).ToPolyline() },
                   new[] { ABM.PullCurve(to,   ABM.GetBoundingBox(false).Diagonal.Length / 1000).ToPolyline() })
        { }

        /// <summary>
        /// Main constructor of TweenRegin3: sets its attributes such that
        /// they are ready for Tweening.
        /// </summary>
        public TweenRegion3(Mesh ABM, IEnumerable<Curve> A, IEnumerable<Curve> B)
            : this(ABM,
                   A.Select(a => ABM.PullCurve(a, ABM.GetBoundingBox(false).Diagonal.Length / 1000).ToPolyline()).ToArray(),
                   B.Select(b => ABM.PullCurve(b, ABM.GetBoundingBox(false).Diagonal.Length / 1000).ToPolyline()).ToArray()) { }

        /// <summary>
        /// Shallow or deep copy of other on its constructed and ready TweenRegion3
        /// </summary>
        public TweenRegion3(TweenRegion3 other, bool shallow = true)
        {
            if (shallow)
            {
                // A shallow copy shares the mesh, polylines, maps and base solution with other, so
                // changes to them show in both. Only the solver handle is new, built from other's
                // handle.
                Solver = new SolverHandle(other.Solver, null);
                ABM2 = other.ABM2;
                BoundaryPolylines = other.BoundaryPolylines;
                ABM2boundin2boundplcin1 = other.ABM2boundin2boundplcin1;
                ABM2boundin2boundplcin2 = other.ABM2boundin2boundplcin2;
                ZeroOneSolution = other.ZeroOneSolution;
            }
            else
            {
                var vverts = other.ABM2.Vertices.SelectMany(v => new[] { v.X, v.Y, v.Z }).ToArray();
                var faces = other.ABM2.Faces.SelectMany(t => new[] { t.A, t.B, t.C }).ToArray();
                Solver = new SolverHandle(new List<string>(), null);
                // A deep copy registers the mesh with a new native handle, rebuilding status codes
                // from other's maps. The licence and mesh codes returned here are not checked.
                Solver.allocMeshTagged(vverts, faces, BuildStatusArray(other.ABM2boundin2boundplcin1, other.BoundaryPolylines));
                ABM2 = other.ABM2.DuplicateMesh();
                BoundaryPolylines = other.BoundaryPolylines.ToArray();
                ABM2boundin2boundplcin1 = (int[])other.ABM2boundin2boundplcin1.Clone();
                ABM2boundin2boundplcin2 = (int[])other.ABM2boundin2boundplcin2.Clone();
                ZeroOneSolution = (double[])other.ZeroOneSolution.Clone();
            }

            doc = other.doc;
            // A copy starts hidden with no conduit of its own until SetTexture creates one.
            Hidden = true;
            locked = false;
            // Requires other to be fully constructed; these arrays are dereferenced without null
            // checks.
            DefaultFactors = (double[])other.DefaultFactors.Clone();
            TweenMeshConduit = null;
            Scale = other.Scale;
            BoundaryValuesFlat = (double[])other.BoundaryValuesFlat.Clone();
            BoundaryValuesAsArrays = other.BoundaryValuesAsArrays.Select(a => (double[])a.Clone()).ToList();
            firstBoundary = other.firstBoundary;
            rho = (double[])other.rho.Clone();
            Gradient = other.Gradient?.Clone();
        }

        /// <summary>
        /// Enables this object's conduit and redraws.
        /// </summary>
        public void EnableMeshConduit()
        {
            RunOnUiThread(() =>
            {
                if (TweenMeshConduit != null)
                    TweenMeshConduit.Enabled = true;
                doc.Views.Redraw();
            });
        }

        /// <summary>
        /// Disable this object's conduit
        /// </summary>
        public void DisableMeshConduit()
        {
            RunOnUiThread(() =>
            {
                if (TweenMeshConduit != null)
                    TweenMeshConduit.Enabled = false;
                doc.Views.Redraw();
            });
        }

        /// <summary>
        /// Disable this object's conduit without calling redraw then 
        /// </summary>
        public void DisableMeshConduitWithoutRedraw()
        {
            RunOnUiThread(() =>
            {
                if (TweenMeshConduit != null)
                    TweenMeshConduit.Enabled = false;
            });
        }

        /// <summary>
        /// Copies the given values into the boundary value array of the given curve.
        /// </summary>
        public virtual void SetBoundary(int curveindex, double[] t)
        {
            if (BoundaryValuesAsArrays != null)
            {
                if (BoundaryValuesAsArrays[curveindex] != null)
                {
                    // Copies t.Length values, so t must not be longer than the curve's polyline
                    // point count.
                    Array.Copy(t, BoundaryValuesAsArrays[curveindex], t.Length);
                    return;
                }
                RhinoApp.WriteLine("Internal warning: Aheight was null.");
                return;
            }
            RhinoApp.WriteLine("Internal warning: Boundaryheights was null.");
        }

        /// <summary>
        /// Returns a live reference to the boundary value array for the given
        /// curve index. Mutating it directly is fine — it's the same object
        /// that <see cref="BoundaryToScalarField"/> reads from.
        /// </summary>
        public double[] GetBoundary(int curveindex)
        {
            // Returns the live array; changes take effect at the next BoundaryToScalarField.
            return BoundaryValuesAsArrays[curveindex];
        }

        public TimeSpan Timespentintr { get; private set; }

        // License and mesh status codes returned by the native library in the ctor.

        public Tuple<int, int> lierror { get; }

        /// <summary>
        /// Gauges the scale for rho: solves with zero boundary values and a unit
        /// Gaussian source of squared width <paramref name="bwsq"/> around the
        /// first boundary vertex, and returns Scale divided by the largest absolute
        /// value of the solution.
        /// </summary>
        public double gaugeRhoScale(double bwsq, double userfactor)
        {
            // Overwrites the cached BoundaryValuesFlat with zeros, so any boundary offsets stored
            // there are lost. BoundaryToScalarField rebuilds the vector from
            // BoundaryValuesAsArrays before its own solve.
            Array.Clear(BoundaryValuesFlat, 0, BoundaryValuesFlat.Length);

            var rhobwunit = new double[ABM2.Vertices.Count];
            FillInteriorGaussian(rhobwunit, bwsq, 1.0);

            Solver.solvepTagged(BoundaryValuesFlat, rhobwunit);
            // The result maps the peak response of a unit Gaussian source onto Scale. For example,
            // with Scale = 100 and a peak |solution| of 0.5, it returns 200. A near-zero peak
            // would make the ratio blow up, so it throws instead.
            double maxAbs = Solver.solutions.Max(t => Math.Abs(t));
            if (maxAbs < 1e-15)
                throw new Exception("Could not gauge Poisson model. Is your mesh extremely small? Please file bug report.");

            return Scale / maxAbs;
        }

        public void BoundaryToScalarField()
        {
            for (int i = 0; i < ABM2.Vertices.Count; i++)
            {
                int m = ABM2boundin2boundplcin1[i];
                BoundaryValuesFlat[i] = m < 0 ? 0.0 : BoundaryValuesAsArrays[m][ABM2boundin2boundplcin2[i]];
            }

            Solver.solvepTagged(BoundaryValuesFlat, rho);

            // The displayed value is the offset solve divided by Scale, added to the base 0..1
            // blend and kept inside [0.02, 0.98]. For example, s = 10, Scale = 100 and t = 0.5
            // give 0.6. Zip stops at the shorter sequence.
            var ra = Solver.solutions
                            .Zip(ZeroOneSolution, (s, t) => RhinoMath.Clamp(s / Scale + t, 0.02, 0.98))
                            .ToArray();

            ABM2.TextureCoordinates.SetTextureCoordinates(ra.Select(v => new Point2f((float)v, 0.5f)).ToArray());
            ABM2.SetSurfaceParametersFromTextureCoordinates();

            TweenerG.StampVertexColors(ABM2, ra, Gradient);
        }

        public void Solveppure(double[] bvf, double[] rho)
        {
            Solver.solvepTagged(bvf, rho);
        }

        /// <summary>
        /// Writes this mesh out as an .obj file. Pass-through to the native saver.
        /// </summary>
        public int SaveToObj(string filename)
        {
            return Solver.saveObj(filename);
        }

        /// <summary>
        /// Adds a gradient-coloured copy of the tween mesh to the document.
        /// </summary>
        public Guid BakeMesh()
        {
            if (!HasColors)
                return Guid.Empty;

            var bakedMesh = ABM2.DuplicateMesh();

            var displayed = Displayed();
            // Colours are only stamped when the displayed vector matches the vertex count;
            // otherwise the copy is added without them.
            if (displayed != null && displayed.Length == bakedMesh.Vertices.Count)
                TweenerG.StampVertexColors(bakedMesh, displayed, Gradient);

            var attributes = doc.CreateDefaultAttributes();
            var gid = doc.Objects.AddMesh(bakedMesh, attributes);
            RhinoApp.WriteLine("Added gradient-colored tween region to the document.");
            doc.Views.ActiveView.DisplayPipeline.ShadingRequired = true;
            doc.Views.Redraw();
            // Lets pending UI work, including the redraw, run before returning the id.
            RhinoApp.Wait();

            return gid;
        }

        /// <summary>
        /// IDisposable: Cleans up the native allocation this object owns.
        /// </summary>
        public virtual void Dispose()
        {
            // The progress meter is hidden and the native handle released before the conduit is
            // switched off and dropped.
            RunOnUiThread(() =>
            {
                Rhino.UI.StatusBar.HideProgressMeter();
            });
            Solver?.Dispose();
            DisableMeshConduit();
            RunOnUiThread(() =>
            {
                if (TweenMeshConduit != null)
                    TweenMeshConduit.Enabled = false;
            });
            TweenMeshConduit = null;
        }

        /// <summary>
        /// Hides this mesh in rendermode.
        /// </summary>
        public virtual void Hide(Mode mode)
        {
            DisableMeshConduit();

            string m = "";

            // Any other mode leaves the name empty, and the code then handles a failed lookup.
            switch (mode)
            {
                case Tweener.Mode.Rendered:
                    m = "Rendered";
                    break;
                case Tweener.Mode.Shaded:
                    m = "Shaded";
                    break;
                case Tweener.Mode.Wireframe:
                    m = "Wireframe";
                    break;
                default:
                    break;
            }

            var dmdescr = DisplayModeDescription.FindByName(m);
            if (dmdescr == null)
                RhinoApp.WriteLine("Can't switch display mode back");
            else if (doc.Views.ActiveView != null)
            {
                doc.Views.ActiveView.ActiveViewport.DisplayMode = dmdescr;
                doc.Views.Redraw();
            }
            else
                RhinoApp.WriteLine("Can't switch display mode back");
            Hidden = true;
        }

        /// <summary>
        /// Unhide this object, ie. the object still exists its just its showing is suppressed.
        /// </summary>
        public virtual bool UnHide()
        {
            // An invalid region is not shown and reports false.
            if (!IsValid)
                return false;
            EnableMeshConduit();
            Hidden = false;
            var dmdescr = DisplayModeDescription.FindByName("Shaded");
            if (dmdescr == null)
                RhinoApp.WriteLine("None of your display modes is shaded. Please run the tweener in a shaded display.");
            else if (doc.Views.ActiveView != null)
            {
                doc.Views.ActiveView.ActiveViewport.DisplayMode = dmdescr;
                doc.Views.Redraw();
            }

            return true;
        }

        /// <summary>
        /// Bounding box of the underlying mesh (convenience passthrough).
        /// </summary>
        public BoundingBox BoundingBox()
        {
            return ABM2.GetBoundingBox(false);
        }

        /// <summary>
        /// True once the underlying native solver handle has been successfully
        /// allocated and is bound to a valid mesh.
        /// </summary>
        public bool IsValid => Solver != null && !Solver.IsInvalid;

        public bool Pro => Solver.Pro;

        /// <summary>
        /// Raw solution vector from the last Poisson solve.
        /// </summary>
        public double[] Solutions => Solver?.solutions;

        /// <summary>
        /// The currently *displayed* coordinate vector: the raw solution
        /// recentered, rescaled and clamped to [0.02,0.98] the way
        /// <see cref="BoundaryToScalarField"/> did it.
        /// </summary>
        public double[] Displayed()
        {
            var s = Solver?.solutions;
            if (s == null || ZeroOneSolution == null || s.Length != ZeroOneSolution.Length)
                return null;

            // A zero Scale falls back to 1 so the division stays finite. Otherwise this mirrors
            // the formula in BoundaryToScalarField.
            double scale = Scale == 0 ? 1.0 : Scale;
            var ra = new double[s.Length];
            for (int i = 0; i < s.Length; i++)
                ra[i] = RhinoMath.Clamp(s[i] / scale + ZeroOneSolution[i], 0.02, 0.98);
            return ra;
        }

        /// <summary>
        /// Use count reported by the native solver.
        /// </summary>
        public int UseCount => Solver?.usecount ?? 0;

        public Tuple<DateTime, DateTime> LeasePeriod => Solver?.leasePeriod();

        /// <summary>Info code returned by the last solve (0 = no pathology).</summary>
        public int Info => Solver?.info ?? 0;

        public int nbound => Solver?.nbound ?? 0;

        public int nv => Solver?.nv ?? 0;

        public int nt => Solver?.nt ?? 0;

        /// <summary>
        /// Counts both "from" and "to" polylines.
        /// </summary>
        public int nboundcomp => BoundaryPolylines.Length;

        public string Handle => (Solver?.NativeHandle)?.ToString() ?? "0";
    }
}
