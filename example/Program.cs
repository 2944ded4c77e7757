// The host's part, as Rhino plays it: create the document, load the Tweener plug-in, add each
// input file (one point "x y" a line) as a closed curve, run the Tweener command on them and print
// what it added.
using System.Globalization;
using Rhino;
using Rhino.Geometry;
using Rhino.PlugIns;

var doc = RhinoDoc.Create(null);
PlugIn.LoadPlugIn(Path.Combine(AppContext.BaseDirectory, "Tweener.dll"), out Guid plugInId);

var ids = new List<Guid>();
foreach (string file in args)
{
    var points = File.ReadLines(file)
        .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        .Where(w => w.Length >= 2)
        .Select(w => new Point3d(double.Parse(w[0], CultureInfo.InvariantCulture), double.Parse(w[1], CultureInfo.InvariantCulture), 0))
        .ToList();
    points.Add(points[0]);
    ids.Add(doc.Objects.AddCurve(new PolylineCurve(points)));
}

int before = doc.Objects.Count;
RhinoApp.RunScript("Tweener " + string.Join(" ", ids) + " _Enter", true);
foreach (var o in doc.Objects.Skip(before))
{
    var c = (PolylineCurve)o.Geometry;
    Console.WriteLine($"Added {c.GetType().Name}: {c.PointCount} points, box {c.GetBoundingBox(true)}");
}
Console.WriteLine($"{doc.Objects.Count - before} objects added");
