/*
 * Draws a polyline after the scene objects, optionally closed, and uses each vertex height to show
 * one scalar value per vertex. The first constructor flattens a copy to Z = 0. The second
 * constructor and Set write values into Z, and SetAt changes one vertex. Box b is kept alongside
 * so views include the raised points.
 */
using System.Drawing;
using System.Linq;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;

namespace Tweener
{
    public class PolylineCurveScalarFieldDisplayConduit : DisplayConduit
    {
        Polyline A;
        readonly Color col;
        readonly bool closed;
        BoundingBox b;
        public PolylineCurveScalarFieldDisplayConduit(Polyline A, Color col, bool closed)
        {
            this.A = A.Duplicate();
            this.A.SetAllZ(0);
            b = this.A.BoundingBox;
            this.col = col;
            this.closed = closed;
        }
        public PolylineCurveScalarFieldDisplayConduit(Polyline A, double[] vals, Color col, bool closed)
        {
            this.A = A.Duplicate();
            BoundingBox BB = this.A.BoundingBox; // stupid, but still better than setting Z=0
            double zmin = vals.Min();
            double zmax = vals.Max();
            // The box takes X and Y from the polyline and Z from the value range. vals needs an
            // entry for every vertex.
            this.b = new BoundingBox(BB.Min.X, BB.Min.Y, zmin, BB.Max.X, BB.Max.Y, zmax);
            for (int i = 0; i < this.A.Count; i++)
                this.A.Z[i] = vals[i];
            this.col = col;
            this.closed = closed;
        }

        public void SetAt(int i, double t)
        {
            this.A.Z[i] = t;
            // Union only grows the box, so lowering a value keeps the old extent until Set
            // rebuilds it.
            b.Union(this.A[i]);
        }
        public void Set(double[] vals)
        {
            BoundingBox BB = A.BoundingBox; // stupid, but still better than setting Z=0
            double zmin = vals.Min();
            double zmax = vals.Max();
            this.b = new BoundingBox(BB.Min.X, BB.Min.Y, zmin, BB.Max.X, BB.Max.Y, zmax);
            for (int i = 0; i < A.Count; i++)
                A.Z[i] = vals[i];
        }
        protected override void PostDrawObjects(DrawEventArgs e)
        {
            base.PostDrawObjects(e);
            e.Display.DrawLines(A.GetSegments(), col, 3);
            if (closed) e.Display.DrawLine(A.Last, A.First, col, 3);
        }
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBox(e);
            e.IncludeBoundingBox(b);
        }
    }
}
