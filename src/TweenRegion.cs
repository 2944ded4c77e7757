/*
 * Builds a tween region from outer curve A minus inner curves B, meshes it, and turns a scalar
 * field on that mesh into tween curves. The constructor meshes the region through ExtractRegion,
 * computes the level factors and calls CommitScalarFieldToIsolines. That method lifts each vertex
 * to its field value, cuts the mesh at each factor height, then flattens, smooths and displays the
 * cuts. Boundary value conduits draw each boundary polyline raised by its values, and SetBoundary
 * keeps them in step with the base class. Hide, UnHide, EnableConduits and DisableConduits switch
 * these conduits together with the base mesh conduit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.UI;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.PlugIns;

namespace Tweener
{
    public sealed class TweenRegion : TweenRegion3
    {
        /// <summary>
        /// One conduit per boundary polyline, in the same order as BoundaryPolylines, so
        /// SetBoundary can index it by curve index.
        /// </summary>
        readonly PolylineCurveScalarFieldDisplayConduit[] BoundaryValueConduits;
        public readonly Curve A;
        public Guid Aguid;
        /// <summary>
        /// Replaced by a new list on every commit of the isolines, after the old conduits are
        /// disabled.
        /// </summary>
        private List<PolylineCurveScalarFieldDisplayConduit> TweenCurvesConduit = new List<PolylineCurveScalarFieldDisplayConduit>();
        Rhino.Geometry.Polyline[] PlanarTweenPolylines;
        public readonly IEnumerable<Curve> B;
        public readonly IEnumerable<Guid> Bguids;
        public readonly List<Curve> planarCurvesUnordered;
        /// <summary>
        /// Subtracts B from A, makes planar breps, joins any extra pieces into the first and meshes
        /// it. Tolerance is a millionth of the region diagonal: a 100-unit diagonal gives 0.0001
        /// and a minimum edge of 0.0003. The maximum edge is A's diagonal / 300. Returns null when
        /// no brep or mesh results, and returns only the first mesh.
        /// </summary>
        public static Mesh ExtractRegion(Curve A, IEnumerable<Curve> B, int qual)
        {
            Brep[] JoinedCurves = Brep.CreatePlanarBreps(Curve.CreateBooleanDifference(A, B, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance), RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            if (JoinedCurves == null || JoinedCurves.Length == 0)
            {
                RhinoApp.WriteLine("Couldn't create drawing brep ... maybe the outer curve appears twice?");
                return null;
            }
            Brep JC = JoinedCurves[0];
            if (JoinedCurves.Length >= 2)
            {
                RhinoApp.WriteLine("Warning - the tween region seems to consist of multiple connected components.");
                // Join components, one by one
                for (int i = 1; i < JoinedCurves.Length; i++)
                    JC.Join(JoinedCurves[i], RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, true);
            }
            double TweenRegionTolerance = JC.GetBoundingBox(false).Diagonal.Length / 1000000;

            MeshingParameters TweenRegionMeshingParams = new MeshingParameters
            {
                ComputeCurvature = false,
                GridMinCount = TweenerG.quadCount(qual, false), // false = clean up edges \ interior
                GridMaxCount = 100000000,
                SimplePlanes = false,
                JaggedSeams = false,
                MinimumEdgeLength = 3 * TweenRegionTolerance,
                MaximumEdgeLength = A.GetBoundingBox(false).Diagonal.Length / 300,
                GridAspectRatio = 2.0,
                RefineGrid = true,
                RefineAngle = Math.PI * 0.25,
            };

            Mesh[] TweenRegion = Mesh.CreateFromBrep(JC, TweenRegionMeshingParams);
            if (TweenRegion == null || TweenRegion.Length == 0)
                return null;

            if (TweenRegion.Length >= 2)
            {
                RhinoApp.WriteLine("Warning - the tween region mesh seems to consist of multiple connected components.");
            }

            return TweenRegion[0];
        }
        /// <summary>
        /// Yields the boundary polyline as 3D segments, with each vertex raised to its boundary
        /// value, ending with a segment back to the first point. The value array needs one entry
        /// per polyline vertex.
        /// </summary>
        public IEnumerable<Line> PinkCurve(int curveindex)
        {
            Polyline flat = BoundaryPolylines[curveindex].Item1;
            double[] diri = BoundaryValuesAsArrays[curveindex];
            Point3d start, a, height;
            a = start = new Point3d(flat[0].X, flat[0].Y, diri[0]);
            for (int i = 1; i < flat.Count; ++i, a = height)
                yield return new Line(a, height = new Point3d(flat[i].X, flat[i].Y, diri[i]));
            yield return new Line(a, start);
        }

        public TweenRegion(Curve A, Guid Aguid, IEnumerable<Curve> B, IEnumerable<Guid> Bguids, RhinoDoc doc, PlugIn plugin, int qual, int smoothness, int nfactors) 
            : base(ExtractRegion(A,B,qual))
        {
            if (!IsValid) // the constructor will return a precomputed default value if the underlying object was null
                return;
            this.A = A;
            this.Aguid = Aguid;
            this.B = B;
            this.Bguids = Bguids;
            // Copies of A and B are kept for PlanarBoundingBox.
            this.planarCurvesUnordered = new List<Curve> { A.DuplicateCurve() };
            planarCurvesUnordered.AddRange(B.Select(b => b.DuplicateCurve()));
            
            // For nfactors = 3 the factors are about 0.146, 0.5 and 0.854, closer together near 0
            // and 1 than in the middle.
            DefaultFactors = Enumerable.Range(1, nfactors).Select(f => Math.Pow(Math.Sin((double)f / (nfactors + 1) * Math.PI / 2.0), 2)).ToArray(); // The square sine function gives the greatest and smallest distance between tween curves

            // Needs DefaultFactors set above, since the cut heights come from it.
            CommitScalarFieldToIsolines(smoothness); // calculates intermediate tween curves

            BoundaryValueConduits = new PolylineCurveScalarFieldDisplayConduit[BoundaryPolylines.Length];
            for (int i = 0; i < BoundaryPolylines.Length; i++)
                BoundaryValueConduits[i] = new PolylineCurveScalarFieldDisplayConduit(BoundaryPolylines[i].Item1, System.Drawing.Color.BlueViolet, true) { Enabled = true };

            UnHide();
        }

        public void EnableConduits()
        {
            EnableBoundaryValueConduits();
            TweenCurvesConduit?.ForEach(b => { b.Enabled = true; });

            EnableMeshConduit();
        }
        public void DisableConduits()
        {
            DisableBoundaryValueConduits();
            TweenCurvesConduit?.ForEach(b => { b.Enabled = false; });

            DisableMeshConduit();
        }
        internal void EnableBoundaryValueConduits()
        {
            if (BoundaryValueConduits != null)
                Array.ForEach(BoundaryValueConduits, b => b.Enabled = true);
        }
        internal void DisableBoundaryValueConduits()
        {
            if (BoundaryValueConduits != null)
                Array.ForEach(BoundaryValueConduits, b => b.Enabled = false);
        }
        public override bool UnHide()
        {
            if (BoundaryValueConduits != null)
                foreach (PolylineCurveScalarFieldDisplayConduit con in BoundaryValueConduits)
                    con.Enabled = true;

            if (TweenCurvesConduit != null)
                foreach (PolylineCurveScalarFieldDisplayConduit con in TweenCurvesConduit)
                    con.Enabled = true;
            return base.UnHide();
        }

        public override void Hide(Mode mode)
        {
            foreach (PolylineCurveScalarFieldDisplayConduit con in BoundaryValueConduits)
                con.Enabled = false;
            foreach (PolylineCurveScalarFieldDisplayConduit con in TweenCurvesConduit)
                con.Enabled = false;
            base.Hide(mode);
        }


        /// <summary>
        /// Treats the first texture coordinate of each vertex as the field value from 0 to 1,
        /// raises the vertex to it, and intersects the mesh with the plane z = factor for each
        /// default factor. The resulting polylines and the mesh are flattened again, so ABM2 is
        /// planar after the call.
        /// </summary>
        public void CommitScalarFieldToIsolines(int smoothness)
        {
            // Commit scalar field to mesh z-coordinates
            for (int i = 0; i < ABM2.Vertices.Count; i++)
                ABM2.Vertices.SetVertex(i, ABM2.Vertices[i].X, ABM2.Vertices[i].Y, ABM2.TextureCoordinates[i].X);

            // line below sets the mesh global isocurves by Z, ABM contains the scalar field from 0 to 1 and thus linspace production 
            PlanarTweenPolylines = Intersection.MeshPlane(ABM2, DefaultFactors.Select(i => new Plane(0, 0, 1, -i)));
            if (PlanarTweenPolylines == null || PlanarTweenPolylines.Length == 0)
            {
                RhinoApp.WriteLine("Some problem, could not find any tween curves ... please file a bug report with your input curves.");
                // No curves: the mesh is still flattened and the previous ones removed below.
                PlanarTweenPolylines = new Rhino.Geometry.Polyline[0];
            }

            // Cut curves lie at their factor height, and setting Z to 0 draws them in the plane of
            // the region.
            for (int j = 0; j < PlanarTweenPolylines.Length; j++)
                for (int jj = 0; jj < PlanarTweenPolylines[j].Count; jj++)
                    PlanarTweenPolylines[j].Z[jj] = 0;

            for (int ii = 0; ii < PlanarTweenPolylines.Length; ii++)
            {
                // For smoothness 5 the smoothing factor is 0.5.
                PlanarTweenPolylines[ii].Smooth(smoothness / 10.0); // Smoothing the polyline
                // Merges segments whose direction changes by less than about 0.0039 radians.
                PlanarTweenPolylines[ii].MergeColinearSegments(Math.PI * 1.25 / 1000.0, true); // Removing some unnecessary points
            }

            // Remove z-coordinates from ABM mesh
            ABM2.Transform(Rhino.Geometry.Transform.PlanarProjection(Plane.WorldXY)); // Flatten ABM mesh

            // If already computed, remove previous isolines from visual
            if (TweenCurvesConduit != null)
            {
                foreach (PolylineCurveScalarFieldDisplayConduit conduit in TweenCurvesConduit)
                    conduit.Enabled = false;
                TweenCurvesConduit.Clear();
            }

            // Add isoline curve visuals
            TweenCurvesConduit = PlanarTweenPolylines.Select(tt => new PolylineCurveScalarFieldDisplayConduit(tt, System.Drawing.Color.MediumPurple, false) { Enabled = true }).ToList();
            if (TweenMeshConduit != null)
                TweenMeshConduit.Enabled = true;

            // Make sure display is updated
            doc.Views.Redraw();
            // Redraw followed by Wait lets the views show the new curves before the call returns.
            RhinoApp.Wait();
        }

        /// <summary>
        /// Updates the raised boundary display for that curve before passing the values to the base
        /// class. A missing conduit only prints a warning.
        /// </summary>
        public override void SetBoundary(int curveindex, double[] t)
        {
            if (BoundaryValueConduits != null)
            {
                if (BoundaryValueConduits[curveindex] != null)
                    BoundaryValueConduits[curveindex].Set(t);
                else
                    RhinoApp.WriteLine("Internal warning: Aheight was null.");
            }
            else
                RhinoApp.WriteLine("Internal warning: Boundaryheights was null.");
            base.SetBoundary(curveindex,t);
        }

        /// <summary>
        /// Adds each current tween curve to the document as a polyline curve, using the flattened
        /// and smoothed curves from the last commit.
        /// </summary>
        public void BakeIsolines()
        {
            foreach (Polyline tt in PlanarTweenPolylines)
                doc.Objects.Add(tt.ToPolylineCurve());
        }
        /// <summary>
        /// Conduits are switched off before the base cleanup, so none keep drawing.
        /// </summary>
        public override void Dispose()
        {
            DisableConduits();
            TweenCurvesConduit?.Clear();
            base.Dispose();
        }
        /// <summary>
        /// Starts from an empty box and unions the boxes of the copied A and B curves.
        /// </summary>
        public BoundingBox PlanarBoundingBox()
        {
            Rhino.Geometry.BoundingBox bb = Rhino.Geometry.BoundingBox.Empty;
            foreach (Curve c in planarCurvesUnordered)
                bb.Union(c.GetBoundingBox(false));
            return bb;
        }
    }

}
