/*
 * Two Rhino display conduits for a tween region mesh. WireframeDisplayConduit3 computes isolines
 * of a working mesh once, at levels 0.2, 0.4, 0.6 and 0.8, and draws them in the overlay pass.
 * AnimDisplayConduit3 stamps vertex colors onto a region's mesh through
 * TweenerG.StampVertexColors, using the region's gradient and an alpha. It then draws the mesh
 * with those colors after the scene objects. Both report the mesh bounding box so views include
 * it.
 */
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Linq;
using Rhino.Collections;

namespace Tweener
{
    /// <summary>
    /// The purpose of this class is only to display the background ABM in wireframe
    /// </summary>
    public class WireframeDisplayConduit3 : DisplayConduit
    {
        readonly TR3WorkingMesh r;
        System.Collections.Generic.List<Curve> isolines;
        Color slateBlue = Color.FromName("SlateBlue");
        public WireframeDisplayConduit3(TR3WorkingMesh r)
        {
            this.r = r;
            // The isolines are fixed here, so later changes to the mesh are not shown until a new
            // conduit is built. Only the curve part of each returned tuple is kept.
            isolines = r.Isolines(new System.Collections.Generic.List<double> { 0.2, 0.4, 0.6, 0.8 }).Select(t => t.Item1).ToList();
        }

        protected override void DrawOverlay(DrawEventArgs e)
        {
            base.DrawOverlay(e);
            foreach (Curve c in isolines)
                e.Display.DrawCurve(c, slateBlue);
        }
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            e.IncludeBoundingBox(r.WorkingABM2.GetBoundingBox(false));
        }
    }

    /// <summary>
    /// This class shows the final animation mesh
    /// </summary>
    public class AnimDisplayConduit3 : DisplayConduit
    {
        readonly TweenRegion3 r;
        byte alpha = 216;
        public AnimDisplayConduit3(TweenRegion3 r)
        {
            this.r = r;
            ResetTexture();
        }
        public void ResetTexture()
        {
            if (r == null)
                return;
            TweenerG.StampVertexColors(r.ABM2, r.Displayed(), r.Gradient, alpha);
        }
        public void SetTransp(double t) // Liniar transparency, t given between 0 and 1
        {
            if (t < 0)
                t = 0;
            else if (t > 1)
                t = 1;
            // Example: t = 0.25 gives round(191.25) = 191, and t = 0 gives fully opaque 255. An
            // unchanged alpha skips the re-stamp.
            byte newAlpha = (byte)System.Math.Round(255 * (1 - t));
            if (newAlpha == alpha)
                return;
            alpha = newAlpha;
            ResetTexture();

        }
        protected override void PostDrawObjects(DrawEventArgs e)
        {
            base.PostDrawObjects(e);
            Mesh m = r?.ABM2;
            if (m == null) return;

            // A vertex count that differs from the color count means the mesh changed since the
            // last stamp, so colors are rebuilt before drawing.
            if (m.VertexColors.Count != m.Vertices.Count)
                ResetTexture();

            e.Display.DrawMeshFalseColors(m);
        }
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            Mesh m = r?.ABM2;
            if (m != null)
                e.IncludeBoundingBox(m.GetBoundingBox(false));
        }
    }
}
