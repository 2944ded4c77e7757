// Plain stand-in for Rhino's display (RhinoCommon): conduits draw into the active view's
// DisplayPipeline, which keeps what it was given in the last frame; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayConduit
    {
        static readonly List<DisplayConduit> enabled = new List<DisplayConduit>();
        bool on;

        public bool Enabled
        {
            get => on;
            set
            {
                lock (enabled)
                {
                    if (on == value)
                        return;
                    on = value;
                    if (value)
                        enabled.Add(this);
                    else
                        enabled.Remove(this);
                }
            }
        }

        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e) { }

        protected virtual void PostDrawObjects(DrawEventArgs e) { }

        protected virtual void DrawOverlay(DrawEventArgs e) { }

        /// <summary>
        /// Each frame runs every enabled conduit's CalculateBoundingBox, then every
        /// PostDrawObjects, then every DrawOverlay, once each; Rhino calls more channels than these
        /// three and does so per viewport, which this stub never does.
        /// </summary>
        internal static void DrawAll(DisplayPipeline pipeline)
        {
            DisplayConduit[] conduits;
            lock (enabled)
                conduits = enabled.ToArray();
            var box = new CalculateBoundingBoxEventArgs();
            var draw = new DrawEventArgs(pipeline);
            foreach (var c in conduits)
                c.CalculateBoundingBox(box);
            foreach (var c in conduits)
                c.PostDrawObjects(draw);
            foreach (var c in conduits)
                c.DrawOverlay(draw);
            pipeline.BoundingBox = box.BoundingBox;
        }
    }

    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs(DisplayPipeline display) { Display = display; }

        public DisplayPipeline Display { get; }
    }

    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        /// <summary>
        /// Display is null in the bounding-box pass here, unlike Rhino, which hands that pass its
        /// pipeline.
        /// </summary>
        internal CalculateBoundingBoxEventArgs() : base(null) { }

        public BoundingBox BoundingBox { get; private set; } = BoundingBox.Empty;

        public void IncludeBoundingBox(BoundingBox box)
        {
            var b = BoundingBox;
            b.Union(box);
            BoundingBox = b;
        }
    }

    public class DisplayModeDescription
    {
        /// <summary>
        /// Only these three modes exist in this stub; any other name gives null, whereas Rhino
        /// would also find its other built-in display modes.
        /// </summary>
        static readonly DisplayModeDescription[] modes = { new DisplayModeDescription("Wireframe"), new DisplayModeDescription("Shaded"), new DisplayModeDescription("Rendered") };

        DisplayModeDescription(string name) { EnglishName = name; }

        public string EnglishName { get; }

        public static DisplayModeDescription FindByName(string englishName) =>
            modes.FirstOrDefault(m => m.EnglishName.Equals(englishName, StringComparison.OrdinalIgnoreCase));
    }

    public class RhinoViewport
    {
        public DisplayModeDescription DisplayMode { get; set; } = DisplayModeDescription.FindByName("Wireframe");
    }

    public class RhinoView
    {
        internal RhinoView()
        {
            DisplayPipeline = new DisplayPipeline();
        }

        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();

        public DisplayPipeline DisplayPipeline { get; }
    }

    /// <summary>
    /// Keeps what the conduits drew in the last frame: meshes, curves and lines with their
    /// colour, and texts.
    /// </summary>
    public class DisplayPipeline
    {
        public RhinoViewport Viewport { get; private set; }

        public bool ShadingRequired { get; set; }

        public BoundingBox BoundingBox { get; internal set; }

        public List<Mesh> Meshes { get; } = new List<Mesh>();

        public List<Tuple<Curve, Color>> Curves { get; } = new List<Tuple<Curve, Color>>();

        public List<Tuple<Line[], Color>> Lines { get; } = new List<Tuple<Line[], Color>>();

        public List<Tuple<string, Color>> Texts { get; } = new List<Tuple<string, Color>>();

        internal void DrawFrame(RhinoViewport viewport)
        {
            Viewport = viewport;
            Meshes.Clear();
            Curves.Clear();
            Lines.Clear();
            Texts.Clear();
            DisplayConduit.DrawAll(this);
        }

        internal string Summary()
        {
            string ByColour<T>(List<Tuple<T, Color>> l) => string.Join(", ", l.GroupBy(t => t.Item2.Name).Select(g => g.Key + " " + g.Count()));
            return $"Frame [{Viewport.DisplayMode.EnglishName}]: meshes {Meshes.Count} ({string.Join(", ", Meshes.Select(m => m.Vertices.Count + " vertices"))}); " +
                   $"curves {Curves.Count} ({ByColour(Curves)}); lines {Lines.Count} ({ByColour(Lines)}); texts {Texts.Count}";
        }

        public void DrawMeshFalseColors(Mesh mesh) => Meshes.Add(mesh);

        public void DrawCurve(Curve curve, Color color) => Curves.Add(Tuple.Create(curve, color));

        public void DrawLine(Point3d from, Point3d to, Color color, int thickness) => Lines.Add(Tuple.Create(new[] { new Line(from, to) }, color));

        public void DrawLines(IEnumerable<Line> lines, Color color, int thickness) => Lines.Add(Tuple.Create(lines.ToArray(), color));

        /// <summary>
        /// Position, justification, height and font are ignored here, as is thickness in DrawLine
        /// and DrawLines; nothing is drawn, unlike Rhino.
        /// </summary>
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height, string fontface) => Texts.Add(Tuple.Create(text, color));
    }
}
