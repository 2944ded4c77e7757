/*
 * Takes the outer curve and then any inner curves from the command line, refuses more curves than
 * TweenerG.Maxncurves(false) allows, builds a TweenRegion from the curves, their object ids, the
 * document and the plug-in, and on a valid region calls BakeIsolines and then disposes of it. A
 * pick that ends neither in Success nor, for the inner curves, in Nothing ends the command with
 * that same result.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;

namespace Tweener
{
    /// <summary>
    /// Tweens between an outer curve and inner curves and adds the tween curves to the document.
    /// </summary>
    public class TweenerCommand : Command
    {
        public override string EnglishName => "Tweener";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var rc = RhinoGet.GetOneObject("Select the outer curve", false, ObjectType.Curve, out ObjRef outer);
            if (rc != Result.Success)
                return rc;
            rc = RhinoGet.GetMultipleObjects("Select the inner curves, or press Enter for none", true, ObjectType.Curve, out ObjRef[] inner);
            if (rc != Result.Success && rc != Result.Nothing)
                return rc;
            // Enter with no curves gives Nothing, and inner may then be null; the empty array lets
            // the count check and the two Select calls below run with no inner curves.
            inner = inner ?? new ObjRef[0];

            // The licence tier sets how many curves one tween takes.
            if (inner.Length + 1 > TweenerG.Maxncurves(false))
            {
                RhinoApp.WriteLine("Tweener takes at most " + TweenerG.Maxncurves(false) + " curves.");
                return Result.Failure;
            }

            var region = new TweenRegion(outer.Curve(), outer.ObjectId, inner.Select(o => o.Curve()).ToArray(), inner.Select(o => o.ObjectId).ToArray(),
                doc, TweenerPlugIn.Instance, TweenerG.Maxqual, 5, 12);
            if (!region.IsValid)
            {
                RhinoApp.WriteLine(region.IsValidWhyNot);
                return Result.Failure;
            }
            region.BakeIsolines();
            region.Dispose();
            return Result.Success;
        }
    }
}
