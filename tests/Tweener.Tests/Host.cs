using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.PlugIns;
using Xunit;

// The host's state (active document, enabled conduits, queued input) is global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tweener.Tests
{
    /// <summary>What the host does before the plug-in runs, and the inputs the tests share.</summary>
    static class Host
    {
        static bool loaded;

        /// <summary>A new active document, with the plug-in loaded once as Rhino loads it.</summary>
        public static RhinoDoc NewDoc()
        {
            var doc = RhinoDoc.Create(null);
            if (!loaded)
                PlugIn.LoadPlugIn(Path.Combine(AppContext.BaseDirectory, "Tweener.dll"), out _);
            loaded = true;
            return doc;
        }

        /// <summary>Unit squares, w wide and h high, as quads.</summary>
        public static Mesh Grid(int w, int h)
        {
            var m = new Mesh();
            for (int y = 0; y <= h; y++)
                for (int x = 0; x <= w; x++)
                    m.Vertices.Add(x, y, 0);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    m.Faces.AddFace(y * (w + 1) + x, y * (w + 1) + x + 1, (y + 1) * (w + 1) + x + 1, (y + 1) * (w + 1) + x);
            return m;
        }

        public static PolylineCurve Line(double x0, double y0, double x1, double y1) =>
            new PolylineCurve(new[] { new Point3d(x0, y0, 0), new Point3d(x1, y1, 0) });

        public static PolylineCurve Circle(double r, int n = 96) =>
            new PolylineCurve(Enumerable.Range(0, n + 1).Select(k => new Point3d(r * Math.Cos(2 * Math.PI * (k % n) / n), r * Math.Sin(2 * Math.PI * (k % n) / n), 0)));

        /// <summary>The 4 by 1 grid tweened from its left edge (0) to its right edge (1).</summary>
        public static TweenRegion3 GridRegion() => new TweenRegion3(Grid(4, 1), Line(0, 0, 0, 1), Line(4, 0, 4, 1));
    }
}
