/*
 * Runs the Tweener command through RhinoApp.RunScript on a fresh document with the ids of curves
 * added to it, then reads back the polylines it adds, checking their count, closure and radius,
 * and that refused input adds nothing.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace Tweener.Tests
{
    /// <summary>The Tweener command, run as the example runs it.</summary>
    public class CommandTests
    {
        static Polyline[] RunTweener(RhinoDoc doc, bool succeeds, params Curve[] curves)
        {
            var ids = curves.Select(c => doc.Objects.AddCurve(c)).ToList();
            // RunScript queues every word after the command name, so the ids and the closing
            // _Enter become the command's input.
            Assert.Equal(succeeds, RhinoApp.RunScript("Tweener " + string.Join(" ", ids) + " _Enter", false));
            return doc.Objects.Skip(curves.Length).Select(o => ((PolylineCurve)o.Geometry).ToPolyline()).ToArray();
        }

        [Fact]
        public void TwoCirclesGiveTheAnnulusTweens()
        {
            var tweens = RunTweener(Host.NewDoc(), true, Host.Circle(10), Host.Circle(2));
            Assert.Equal(10, tweens.Length);
            for (int k = 2; k <= 11; k++)
            {
                // The expected radius 10·0.2^level falls from 10 toward 2; for k = 2, level =
                // sin²(π/13) ≈ 0.057, giving about 9.12, checked to within 2%.
                double level = Math.Pow(Math.Sin(k * Math.PI / 26), 2);
                var t = tweens[k - 2];
                Assert.True(t.IsClosed);
                foreach (var p in t)
                    Assert.Equal(10 * Math.Pow(0.2, level), Math.Sqrt(p.X * p.X + p.Y * p.Y), 10 * Math.Pow(0.2, level) * 0.02);
            }
        }

        [Fact]
        public void OuterCurveAloneTweensInsideIt()
        {
            var tweens = RunTweener(Host.NewDoc(), true, Host.Circle(10));
            Assert.NotEmpty(tweens);
            Assert.All(tweens, t => Assert.True(t.IsClosed && t.All(p => Math.Sqrt(p.X * p.X + p.Y * p.Y) < 10)));
        }

        [Fact]
        public void OuterCurveTwiceFailsWithoutARegion()
        {
            var doc = Host.NewDoc();
            Assert.Empty(RunTweener(doc, false, Host.Circle(10), Host.Circle(10)));
            // A failed run must leave only the two input curves in the document.
            Assert.Equal(2, doc.Objects.Count);
        }

        [Fact]
        public void ElevenCurvesAreRefused()
        {
            var doc = Host.NewDoc();
            var curves = new Curve[] { Host.Circle(10) }.Concat(Enumerable.Range(0, 10).Select(i => (Curve)Host.Circle(0.1 + 0.5 * i, 8))).ToArray();
            Assert.Empty(RunTweener(doc, false, curves));
            Assert.Equal(11, doc.Objects.Count);
        }
    }
}
