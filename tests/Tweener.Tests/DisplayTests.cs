/*
 * Checks what the plug-in draws by redrawing the active view and reading back the display
 * pipeline's recorded meshes, lines and texts, filtered by colour. Conduits and the active
 * document are host-wide state, so tests turn off or dispose what they enable before they end.
 */
using System;
using System.Drawing;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Xunit;

namespace Tweener.Tests
{
    /// <summary>What the plug-in shows: conduits in the active view, display modes, the startup window.</summary>
    public class DisplayTests
    {
        /// <summary>
        /// Redraw first so the pipeline holds the draw calls of a fresh frame rather than those of
        /// the previous one.
        /// </summary>
        static DisplayPipeline Frame(RhinoDoc doc)
        {
            doc.Views.Redraw();
            return doc.Views.ActiveView.DisplayPipeline;
        }

        /// <summary>
        /// System.Drawing colours compare by name as well as by value, so only lines drawn with
        /// these named colours are counted.
        /// </summary>
        static int LinesOf(DisplayPipeline p, Color c) => p.Lines.Count(l => l.Item2 == c);

        [Fact]
        public void FrameHoldsTheRegionsMeshBoundaryAndTweenCurves()
        {
            var doc = Host.NewDoc();
            var r = new TweenRegion(Host.Circle(10), Guid.NewGuid(), new[] { Host.Circle(2) }, new[] { Guid.NewGuid() }, doc, TweenerPlugIn.Instance, TweenerG.Maxqual, 5, 12);
            // Read without a redraw: building the region is expected to have drawn a frame
            // already.
            var p = doc.Views.ActiveView.DisplayPipeline;
            Assert.Contains(r.ABM2, p.Meshes);
            Assert.Equal(4, LinesOf(p, Color.BlueViolet));
            Assert.Equal(10, LinesOf(p, Color.MediumPurple));
            Assert.Contains(p.Texts, t => t.Item1.Contains("trial license expired"));

            r.DisableConduits();
            // Disabling alone is not enough; the previous frame still holds the region's mesh and
            // lines until a new one is drawn.
            p = Frame(doc);
            Assert.DoesNotContain(r.ABM2, p.Meshes);
            Assert.Equal(0, LinesOf(p, Color.BlueViolet) + LinesOf(p, Color.MediumPurple));
            r.EnableConduits();
            p = Frame(doc);
            // The 4 violet and 10 purple lines seen before disabling are all back.
            Assert.Equal(14, LinesOf(p, Color.BlueViolet) + LinesOf(p, Color.MediumPurple));
            r.Dispose();
        }

        [Fact]
        public void HideAndUnHideSwitchTheDisplayMode()
        {
            var doc = Host.NewDoc();
            var r = Host.GridRegion();
            var vp = doc.Views.ActiveView.ActiveViewport;
            Assert.True(r.UnHide());
            Assert.Equal("Shaded", vp.DisplayMode.EnglishName);
            Assert.Contains(r.ABM2, Frame(doc).Meshes);
            r.Hide(Mode.Rendered);
            Assert.Equal("Rendered", vp.DisplayMode.EnglishName);
            Assert.True(r.Hidden);
            Assert.DoesNotContain(r.ABM2, Frame(doc).Meshes);
            r.Dispose();
        }

        [Fact]
        public void WarningTextIsDrawnInItsViewportOnly()
        {
            var doc = Host.NewDoc();
            // This conduit is bound to a new viewport that belongs to none of the document's
            // views.
            var elsewhere = new DrawWarningTextConduit("elsewhere", 1, Color.Red, new RhinoViewport()) { Enabled = true };
            var here = new DrawWarningTextConduit("here", 2, Color.Red, doc.Views.ActiveView.ActiveViewport) { Enabled = true };
            var texts = Frame(doc).Texts.Select(t => t.Item1).ToList();
            // Switched off before the assertions run, so a failure leaves no conduit enabled for
            // later tests.
            elsewhere.Enabled = here.Enabled = false;
            Assert.Contains("here", texts);
            Assert.DoesNotContain("elsewhere", texts);
        }

        [Fact]
        public void StartupWindowBuildsWithLogoTitleLabelsAndLink()
        {
            Host.NewDoc();
            var w = new BRADERO.SplashScreen();
            Assert.Equal("Tweener", w.Title);
            // The indices below rely on the layout order: the image comes first, the link fourth
            // and the labels between them.
            var items = ((StackLayout)w.Content).Items.Select(i => i.Control).ToList();
            Assert.NotNull(((ImageView)items[0]).Image);
            Assert.Equal(new[] { "Tweener", "Made by maker.example" }, items.OfType<Label>().Select(l => l.Text));
            Assert.Equal("Visit author.example/Tweeners", ((LinkButton)items[3]).Text);
        }
    }
}
