// Plain stand-in for the Rhino host (RhinoCommon): the application, the document and the command
// line as far as Tweener, the example and the tests call them. Rhino itself cannot run here.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Input;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);

        public static void WriteLine(string format, object arg0) => Console.WriteLine(format, arg0);

        public static void Wait() { }

        public static bool InvokeRequired => false;

        public static void InvokeOnUiThread(Delegate method, params object[] args) => method.DynamicInvoke(args);

        /// <summary>
        /// The first word names a loaded command; the rest is queued as command-line input for
        /// RhinoGet. True when the command ran and succeeded.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            var words = script.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var command = words.Length == 0 ? null : Command.Find(words[0].TrimStart('_', '!', '-'));
            if (command == null)
            {
                WriteLine("Unknown command: " + script);
                return false;
            }
            if (echo)
                WriteLine("Command: " + command.EnglishName);
            RhinoGet.Queue(words.Skip(1));
            return command.Run(RhinoDoc.ActiveDoc) == Result.Success;
        }
    }

    public sealed class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; private set; }

        public static RhinoDoc Create(string modelTemplateFileName)
        {
            ActiveDoc = new RhinoDoc();
            return ActiveDoc;
        }

        public double ModelAbsoluteTolerance => 0.001;

        public ObjectTable Objects { get; } = new ObjectTable();

        public ViewTable Views { get; } = new ViewTable();

        public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes();
    }

    public static class RhinoMath
    {
        public static double Clamp(double value, double bound1, double bound2) => Math.Min(Math.Max(value, bound1), bound2);
    }
}
