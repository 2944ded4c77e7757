/*
 * Checks the grid solve and its outputs, mesh welding, the refusal of broken meshes and the basic
 * tier's limits. Each test starts a new document, so the baked object is the only one in it.
 */
using System.IO;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace Tweener.Tests
{
    public class SolverTests
    {
        [Fact]
        public void GridTweenSolvesBakesAndSaves()
        {
            var doc = Host.NewDoc();
            var r = Host.GridRegion();
            Assert.True(r.IsValid);
            for (int i = 0; i < r.ABM2.Vertices.Count; i++)
                Assert.Equal(r.ABM2.Vertices[i].X / 4, r.ZeroOneSolution[i], 6);

            var id = r.BakeMesh();
            var baked = (Mesh)doc.Objects.Find(id).Geometry;
            Assert.Single(doc.Objects);
            Assert.Equal(baked.Vertices.Count, baked.VertexColors.Count);

            // SaveToObj returns 0 here, and the file is read back as OBJ, with its v lines holding
            // x, y and z.
            string path = Path.GetTempFileName();
            Assert.Equal(0, r.SaveToObj(path));
            var lines = File.ReadAllLines(path);
            var v = lines.Where(l => l.StartsWith("v ")).Select(l => l.Split(' ').Skip(1).Select(double.Parse).ToArray()).ToList();
            Assert.Equal(r.ABM2.Vertices.Select(p => new[] { (double)p.X, p.Y, p.Z }), v);
            var f = lines.Where(l => l.StartsWith("f ")).Select(l => l.Split(' ').Skip(1).Select(int.Parse).ToArray()).ToList();
            // Faces are written from their first three indices, each plus one because OBJ counts
            // from 1.
            Assert.Equal(r.ABM2.Faces.Select(t => new[] { t.A + 1, t.B + 1, t.C + 1 }), f);
            r.Dispose();
        }

        [Fact]
        public void SeparateQuadsAreWeldedBeforeTheSolve()
        {
            Host.NewDoc();
            var m = new Mesh();
            // Four quads, each with its own corners, make 16 vertices; the shared edges at x = 1,
            // 2 and 3 duplicate 6 of them, so welding leaves 10.
            for (int x = 0; x < 4; x++)
            {
                foreach (var (px, py) in new[] { (x, 0), (x + 1, 0), (x + 1, 1), (x, 1) })
                    m.Vertices.Add(px, py, 0);
                m.Faces.AddFace(4 * x, 4 * x + 1, 4 * x + 2, 4 * x + 3);
            }
            var r = new TweenRegion3(m, Host.Line(0, 0, 0, 1), Host.Line(4, 0, 4, 1));
            Assert.True(r.IsValid);
            Assert.Equal(10, r.ABM2.Vertices.Count);
            for (int i = 0; i < 10; i++)
                Assert.Equal(r.ABM2.Vertices[i].X / 4, r.ZeroOneSolution[i], 6);
        }

        [Fact]
        public void BrokenMeshesAreRefused()
        {
            Host.NewDoc();
            var lonely = Host.Grid(4, 1);
            // A vertex at (2, 5) that no face uses.
            lonely.Vertices.Add(2, 5, 0);
            var r = new TweenRegion3(lonely, Host.Line(0, 0, 0, 1), Host.Line(4, 0, 4, 1));
            Assert.False(r.IsValid);
            Assert.Equal("Mesh is disconnected", r.IsValidWhyNot);

            var flat = Host.Grid(4, 1);
            // Vertices 0, 1 and 2 all lie on y = 0, so this triangle has no area.
            flat.Faces.AddFace(0, 1, 2);
            r = new TweenRegion3(flat, Host.Line(0, 0, 0, 1), Host.Line(4, 0, 4, 1));
            Assert.False(r.IsValid);
            Assert.Equal("Mesh contains degenerate triangles", r.IsValidWhyNot);
        }

        [Fact]
        public void TrialExpiredAnswerKeepsTheBasicTier()
        {
            Host.NewDoc();
            Assert.False(TweenerG.Pro);
            Assert.Equal(9, TweenerG.Maxqual);
            Assert.Equal(10, TweenerG.Maxncurves(false));
            // Asking for quality 14 yields the same quad count as 9.
            Assert.Equal(TweenerG.quadCount(9, false), TweenerG.quadCount(14, false));
            var r = Host.GridRegion();
            Assert.True(r.IsValid);
            // A valid region reports an empty reason.
            Assert.Equal("", r.IsValidWhyNot);
            Assert.Equal(19, r.lierror.Item1);
        }
    }
}
