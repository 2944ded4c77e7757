/*
 * Exercises regions built on Host.GridRegion, whose field rises linearly as u = x/4 across the 4
 * by 1 grid, so every expected value can be worked out by hand. The tests lower a boundary,
 * re-solve, and read back the displayed values, working-mesh transforms, level lines, copies,
 * vertex colours and cancellation.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using Rhino.Geometry;
using Xunit;

namespace Tweener.Tests
{
    public class RegionTests
    {
        /// <summary>
        /// Vertex X values in mesh order, so Array.IndexOf finds the first vertex at a given x.
        /// </summary>
        static double[] Xs(Mesh m) => m.Vertices.Select(v => (double)v.X).ToArray();

        [Fact]
        public void BoundaryOffsetsMoveTheFieldAndShowAsProfiles()
        {
            var doc = Host.NewDoc();
            var r = Host.GridRegion();
            // The "to" edge lowered by a quarter: u = x/4 - x/16.
            Array.Fill(r.GetBoundary(1), -0.25 * r.Scale);
            // Boundary offsets are filled in units of r.Scale, so the fill above lowers u itself
            // by a quarter; Displayed and the texture coordinates are read only after this
            // re-solve.
            r.BoundaryToScalarField();
            var x = Xs(r.ABM2);
            var shown = r.Displayed();
            for (int i = 0; i < x.Length; i++)
            {
                // Displayed is u = 3x/16 floored at 0.02: x = 0 gives 0.02, x = 2 gives 0.375 and
                // x = 4 gives 0.75, and the texture U carries the same value.
                Assert.Equal(Math.Max(0.02, 3 * x[i] / 16), shown[i], 6);
                Assert.Equal(shown[i], r.ABM2.TextureCoordinates[i].X, 6);
            }
            Assert.Equal(0.75, shown[Array.IndexOf(x, 4.0)], 6);
            Assert.Equal(0.375, shown[Array.IndexOf(x, 2.0)], 6);

            var tr = new TweenRegion(Host.Circle(4), Guid.NewGuid(), new[] { Host.Circle(1) }, new[] { Guid.NewGuid() }, doc, TweenerPlugIn.Instance, 0, 5, 12);
            Assert.True(tr.IsValid);
            var flat = tr.BoundaryPolylines[1].Item1;
            // A distinct height for each boundary point, 1 + sin(0.1 j), so each drawn segment can
            // be matched to its point.
            var z = Enumerable.Range(0, flat.Count).Select(j => 1 + Math.Sin(j * 0.1)).ToArray();
            tr.SetBoundary(1, z);
            doc.Views.Redraw();
            // Single picks the one violet profile that starts at the first height, and fails if
            // none or several do.
            var drawn = doc.Views.ActiveView.DisplayPipeline.Lines.Where(l => l.Item2 == Color.BlueViolet).Select(l => l.Item1).Single(l => l[0].From.Z == z[0]);
            // The profile is open: segment j ends at point j + 1 lifted to z[j + 1], so n points
            // give n - 1 segments.
            Assert.Equal(flat.Skip(1).Zip(z.Skip(1), (p, h) => new Point3d(p.X, p.Y, h)), drawn.Select(l => l.To));

            // The pink curve is closed instead: it has n segments, each starting at point j with
            // height z[j], and the last one ends back at z[0].
            var pink = tr.PinkCurve(1).ToList();
            Assert.Equal(z, pink.Select(l => l.From.Z));
            Assert.Equal(z.Skip(1).Append(z[0]), pink.Select(l => l.To.Z));
            Assert.Equal(flat.Select(p => (p.X, p.Y)), pink.Select(l => (l.From.X, l.From.Y)));
            tr.Dispose();
            r.Dispose();
        }

        [Fact]
        public void WorkingMeshMovesSolvesAndTracesLevelLines()
        {
            var doc = Host.NewDoc();
            var r = Host.GridRegion();
            // Lifted, then flattened: the order of the two shows in WorkingXform.
            var wm = new TR3WorkingMesh(r, Transform.Translation(1, 2, 1));
            wm.Transform(Transform.PlanarProjection(Plane.WorldXY));
            // Translation then projection sends the origin to (1, 2, 1) and then to (1, 2, 0); in
            // the reverse order it would end at (1, 2, 1).
            Assert.Equal(new Point3d(1, 2, 0), wm.WorkingXform * new Point3d(0, 0, 0));
            Assert.Equal(r.ABM2.Vertices.Select(v => new Point3d(v.X + 1, v.Y + 2, 0)), wm.WorkingABM2.Vertices.Select(v => (Point3d)v));
            Assert.Equal(0, r.ABM2.GetBoundingBox(false).Min.X);

            // Level f of u = x/4 - x/16 lies at x = 16 f / 3, moved by one.
            Array.Fill(wm.WorkingBoundaryValuesAsArrays[1], -0.25 * r.Scale);
            wm.SolveIntoWorkingTextureCoordinates();
            // With the shift of one, levels 0.3, 0.45 and 0.6 lie at x = 2.6, 3.4 and 4.2.
            var f = new[] { 0.3, 0.45, 0.6 };
            AssertLevelLines(wm.Isolines(f).Select(t => t.Item1), f.Select(v => 1 + 16 * v / 3));

            // Swapped curves: u = (5 - x) / 4, and the transform starts anew.
            wm.ResetBoundary(new[] { Host.Line(5, 2, 5, 3) }, new[] { Host.Line(1, 2, 1, 3) });
            Assert.Equal(new Point3d(0, 0, 0), wm.WorkingXform * new Point3d(0, 0, 0));
            // The quarter offset no longer shows: the levels fall at x = 3.8, 3.2 and 2.6, in the
            // order of f rather than of x.
            AssertLevelLines(wm.Isolines(f).Select(t => t.Item1), f.Select(v => 5 - 4 * v));

            var id = Guid.NewGuid();
            wm.insertTweenedCurve(id);
            Assert.True(wm.alreadyTweenedCurve(id));
            Assert.False(wm.alreadyTweenedCurve(Guid.NewGuid()));

            var wire = new WireframeDisplayConduit3(wm) { Enabled = true };
            doc.Views.Redraw();
            wire.Enabled = false;
            // 0.2 and 0.8 fall in the end cells, where the edge vertices are clamped to 0.02 and 0.98.
            var wx = new[] { 4 + 0.05 / 0.23, 3.4, 2.6, 2 - 0.05 / 0.23 };
            AssertLevelLines(doc.Views.ActiveView.DisplayPipeline.Curves.Where(c => c.Item2.Name == "SlateBlue").Select(c => c.Item1), wx);
            r.Dispose();
        }

        /// <summary>One straight line across the moved grid (y from 2 to 3) at each x, in order.</summary>
        static void AssertLevelLines(System.Collections.Generic.IEnumerable<Curve> curves, System.Collections.Generic.IEnumerable<double> xs)
        {
            var boxes = curves.Select(c => c.GetBoundingBox(false)).ToList();
            // Counts are checked first because Zip stops at the shorter sequence and would hide
            // extra or missing lines.
            Assert.Equal(xs.Count(), boxes.Count);
            foreach (var (b, x) in boxes.Zip(xs))
            {
                Assert.Equal(x, b.Min.X, 5);
                Assert.Equal(x, b.Max.X, 5);
                Assert.Equal(2, b.Min.Y, 5);
                Assert.Equal(3, b.Max.Y, 5);
            }
        }

        [Fact]
        public void CopiesSolveWithoutTouchingTheOriginal()
        {
            Host.NewDoc();
            var r = Host.GridRegion();
            var before = r.Solutions.ToArray();
            var x = Xs(r.ABM2);
            foreach (var copy in new[] { new TweenRegion3(r), new TweenRegion3(r, false) })
            {
                // Fed the vertex x values and zeros, each copy's solution reproduces x at every
                // vertex, while the original keeps its own solution.
                copy.Solveppure(x, new double[x.Length]);
                for (int i = 0; i < x.Length; i++)
                    Assert.Equal(x[i], copy.Solutions[i], 6);
                Assert.Equal(before, r.Solutions);
                // The copy's offsets are its own: the "to" edge lowered by a quarter moves x = 4 to 0.75.
                Array.Fill(copy.GetBoundary(1), -0.25 * r.Scale);
                copy.BoundaryToScalarField();
                Assert.Equal(0.75, copy.Displayed()[Array.IndexOf(x, 4.0)], 6);
                // The original's offsets stay zero, so the copy does not share its boundary
                // arrays.
                Assert.All(r.GetBoundary(1), v => Assert.Equal(0, v));
                Assert.True(copy.gaugeRhoScale(1, 1) > 0);
                copy.Dispose();
            }
            r.Dispose();
        }

        [Fact]
        public void GradientsStampVertexColours()
        {
            Host.NewDoc();
            var r = Host.GridRegion();
            // Displayed: 0.02, 0.25, 0.5, 0.75, 0.98 at x = 0..4.
            var at = Enumerable.Range(0, 5).Select(k => Array.IndexOf(Xs(r.ABM2), (double)k)).ToArray();
            Color[] Row() => at.Select(i => r.ABM2.VertexColors[i]).ToArray();
            // C applies the given alpha to an RGB value; R(k) is stop k of theme 2, at alpha 216
            // by default.
            Color C(int alpha, int rgb) => Color.FromArgb(alpha, Color.FromArgb(rgb));
            uint[] royal = TweenColorThemes.Themes[2];
            Color R(int k, int alpha = 216) => C(alpha, (int)royal[k]);

            // Discrete: edges 0, 0.3, 0.6, 1; the last band takes the full stop.
            r.SetTexture(new TweenGradient(2, new[] { 0.3, 0.6 }, true, false));
            // 0.02 and 0.25 fall in the first band, 0.5 in the second, and 0.75 and 0.98 in the
            // last.
            Assert.Equal(new[] { R(0), R(0), R(1), R(4), R(4) }, Row());

            // Zebra: edges 0, 0.095, 0.345, 0.655, 0.905, 1; even bands black.
            r.SetTexture(2, 4, false, true);
            var black = C(216, 0);
            // 0.02, 0.5 and 0.98 land in even bands and turn black; 0.25 and 0.75 take stops 1 and
            // 3.
            Assert.Equal(new[] { black, R(1), black, R(3), black }, Row());

            // Out-of-range theme: the blue, green, red sweep.
            r.SetTexture(new TweenGradient(99, null, false, false));
            Assert.Equal(new[] { C(216, 0x0014FF), C(216, 0x00FF00), C(216, 0xFF1400) }, new[] { Row()[0], Row()[2], Row()[4] });

            // Null gradient: theme 1, opaque.
            TweenerG.StampVertexColors(r.ABM2, r.Displayed(), null);
            // Row has five items, one for each x, so theme 1 must hold exactly five stops for the
            // sequences to match.
            Assert.Equal(TweenColorThemes.Themes[1].Select(c => C(255, (int)c)), Row());

            new AnimDisplayConduit3(r).SetTransp(0.25);
            // Transparency 0.25 leaves 255 × 0.75 = 191.25, kept as 191, on every vertex colour
            // and not only on the sampled row.
            Assert.All(r.ABM2.VertexColors, c => Assert.Equal(191, c.A));
            r.Dispose();
        }

        [Fact]
        public void CancelledTokenStopsConstruction()
        {
            Host.NewDoc();
            TweenRegion3 r;
            // The token is global, so it is cleared in finally to keep a failing construction from
            // leaving later tests cancelled.
            Cancel.SetToken(new CancellationToken(true));
            try
            {
                r = Host.GridRegion();
            }
            finally
            {
                Cancel.ClearToken();
            }
            // Cancellation yields an invalid region rather than an exception, with no solution and
            // a use count of zero.
            Assert.False(r.IsValid);
            Assert.Null(r.ZeroOneSolution);
            Assert.Equal(0, r.UseCount);
            r.Dispose();

            r = Host.GridRegion();
            Assert.True(r.IsValid);
            // Once the token is cleared, the same construction solves: x = 2 gives 2/4 = 0.5.
            Assert.Equal(0.5, r.ZeroOneSolution[Array.IndexOf(Xs(r.ABM2), 2.0)], 6);

            // A cancelled reset stops too, disposed.
            Cancel.SetToken(new CancellationToken(true));
            try
            {
                r.ResetBoundary(r.ABM2, new[] { Host.Line(4, 0, 4, 1) }, new[] { Host.Line(0, 0, 0, 1) });
            }
            finally
            {
                Cancel.ClearToken();
            }
            Assert.False(r.IsValid);
            r.Dispose();
        }
    }
}
