// Plain stand-in for Rhino's document objects, tables, commands, input and plug-in loading
// (RhinoCommon), as far as Tweener, the example and the tests call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>
    /// Holds nothing in this stub, unlike Rhino's attributes, which carry layer, colour, name and
    /// more.
    /// </summary>
    public class ObjectAttributes
    {
    }

    [Flags]
    public enum ObjectType : uint
    {
        None = 0,
        Curve = 4,
        Mesh = 32,
    }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Id = Guid.NewGuid();
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
        }

        public Guid Id { get; }

        public GeometryBase Geometry { get; }

        public ObjectAttributes Attributes { get; }

        public ObjectType ObjectType => Geometry is Curve ? ObjectType.Curve : Geometry is Mesh ? ObjectType.Mesh : ObjectType.None;
    }

    public class ObjRef
    {
        public ObjRef(RhinoObject rhinoObject)
        {
            Object = rhinoObject;
        }

        public RhinoObject Object { get; }

        public Guid ObjectId => Object.Id;

        public Curve Curve() => Object.Geometry as Curve;
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly List<RhinoObject> objects = new List<RhinoObject>();

        public int Count => objects.Count;

        public Guid Add(GeometryBase geometry) => Add(geometry, null);

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            var o = new RhinoObject(geometry, attributes);
            objects.Add(o);
            return o.Id;
        }

        public Guid AddCurve(Curve curve) => Add(curve.DuplicateCurve(), null);

        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh.DuplicateMesh(), attributes);

        public RhinoObject Find(Guid id) => objects.FirstOrDefault(o => o.Id == id);

        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ViewTable
    {
        public RhinoView ActiveView { get; } = new RhinoView();

        /// <summary>
        /// Draws every enabled conduit into the active view and prints one line that sums the
        /// frame up.
        /// </summary>
        public void Redraw()
        {
            ActiveView.DisplayPipeline.DrawFrame(ActiveView.ActiveViewport);
            RhinoApp.WriteLine(ActiveView.DisplayPipeline.Summary());
        }
    }
}

namespace Rhino.UI
{
    public static class StatusBar
    {
        /// <summary>
        /// Shows nothing and returns 1 for any arguments, whereas Rhino displays a progress meter
        /// in its status bar.
        /// </summary>
        public static int ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercent) => 1;

        public static void HideProgressMeter() { }
    }
}

namespace Rhino.Commands
{
    public enum Result
    {
        Success = 0,
        Cancel = 1,
        Nothing = 2,
        Failure = 3,
    }

    public enum RunMode
    {
        Interactive = 0,
        Scripted = 1,
    }

    public abstract class Command
    {
        static readonly List<Command> registered = new List<Command>();

        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc) => RunCommand(doc, RunMode.Scripted);

        internal static void Register(Command command)
        {
            registered.RemoveAll(c => c.EnglishName == command.EnglishName);
            registered.Add(command);
        }

        internal static Command Find(string englishName) =>
            registered.FirstOrDefault(c => string.Equals(c.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));
    }
}

namespace Rhino.Input
{
    using Rhino.Commands;

    /// <summary>
    /// Picks take object ids from the queued command-line input of RhinoApp.RunScript.
    /// </summary>
    public static class RhinoGet
    {
        static readonly Queue<string> input = new Queue<string>();

        internal static void Queue(IEnumerable<string> words)
        {
            input.Clear();
            foreach (var w in words)
                input.Enqueue(w);
        }

        /// <summary>Takes the next word if it is _Enter.</summary>
        static bool TakeEnter()
        {
            if (input.Count == 0 || !input.Peek().Equals("_Enter", StringComparison.OrdinalIgnoreCase))
                return false;
            input.Dequeue();
            return true;
        }

        static RhinoObject Pick(ObjectType filter)
        {
            var o = Guid.TryParse(input.Dequeue(), out var id) ? RhinoDoc.ActiveDoc.Objects.Find(id) : null;
            return o != null && (o.ObjectType & filter) != 0 ? o : null;
        }

        /// <summary>
        /// The prompt is never shown; the answer is the next queued word, not a pick made by the
        /// user as in Rhino.
        /// </summary>
        public static Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef rhObject)
        {
            rhObject = null;
            if (input.Count == 0)
                return Result.Cancel;
            if (TakeEnter())
                return acceptNothing ? Result.Nothing : Result.Cancel;
            var o = Pick(filter);
            if (o == null)
                return Result.Cancel;
            rhObject = new ObjRef(o);
            return Result.Success;
        }

        public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
        {
            rhObjects = null;
            if (input.Count == 0)
                return Result.Cancel;
            var picked = new List<ObjRef>();
            while (input.Count > 0 && !TakeEnter())
            {
                var o = Pick(filter);
                if (o == null)
                    return Result.Cancel;
                picked.Add(new ObjRef(o));
            }
            if (picked.Count == 0)
                return acceptNothing ? Result.Nothing : Result.Cancel;
            rhObjects = picked.ToArray();
            return Result.Success;
        }
    }
}

namespace Rhino.PlugIns
{
    using Rhino.Commands;

    /// <summary>
    /// Rhino's ErrorNoDialog code has no member here.
    /// </summary>
    public enum LoadReturnCode
    {
        Success = 0,
        ErrorShowDialog = 1,
    }

    public enum LoadPlugInResult
    {
        Success = 0,
        ErrorUnknown = 2,
    }

    public abstract class PlugIn
    {
        public Guid Id { get; private set; }

        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        /// <summary>
        /// The host's part: sets Eto up, loads the assembly, creates its PlugIn subclass,
        /// registers its commands and calls OnLoad.
        /// </summary>
        public static LoadPlugInResult LoadPlugIn(string path, out Guid plugInId)
        {
            Rhino.UI.PlainEtoPlatform.Initialize();
            var assembly = Assembly.LoadFrom(path);
            var types = assembly.GetTypes().Where(t => !t.IsAbstract).ToList();
            var plugin = (PlugIn)Activator.CreateInstance(types.First(t => typeof(PlugIn).IsAssignableFrom(t)));
            var guid = assembly.GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>();
            plugin.Id = plugInId = guid != null ? new Guid(guid.Value) : Guid.NewGuid();
            foreach (var t in types.Where(t => typeof(Command).IsAssignableFrom(t)))
                Command.Register((Command)Activator.CreateInstance(t));
            string error = "";
            if (plugin.OnLoad(ref error) == LoadReturnCode.Success)
                return LoadPlugInResult.Success;
            // Any code other than Success only prints the error text here, whereas Rhino shows it
            // in a dialog for ErrorShowDialog.
            RhinoApp.WriteLine(error);
            return LoadPlugInResult.ErrorUnknown;
        }
    }
}
