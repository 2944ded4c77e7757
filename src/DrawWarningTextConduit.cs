/*
 * Draws a fixed message as 18-point screen text in the overlay pass. The text is red unless a
 * color is given, and appears in every viewport or only in one chosen viewport.
 */
using Rhino.Display;
using Rhino.Geometry;
using System.Drawing;

namespace Tweener
{
    internal class DrawWarningTextConduit : DisplayConduit
    {
        readonly string message;
        readonly Color col;
        RhinoViewport vp;
        int rank;
        public DrawWarningTextConduit(string m,int r = 0)
        {
            message = m;
            col = Color.Red;
            rank = r;
        }
        public DrawWarningTextConduit(string m, int r, Color col, RhinoViewport vp)
        {
            message = m; this.col = col;
            this.vp = vp;
            rank = r;
        }
        
        /// <summary>
        /// The text starts 10 pixels further right per rank at height 49, so rank 2 starts at x =
        /// 20.
        /// </summary>
        protected override void DrawOverlay(DrawEventArgs e)
        {
            base.DrawOverlay(e);
            if(vp==null|| e.Display.Viewport==vp) //show text only if its for this viewport, not others
                e.Display.Draw2dText(message, col, new Point2d(10*rank, 49), false, 18, "Helvetica");
        }
    }
}
