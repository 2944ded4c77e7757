// Plain stand-in for the Eto platform that Rhino provides (no rendering). Every Eto handler
// interface is answered by a System.Reflection.DispatchProxy that keeps the values set on it;
// showing or closing a window prints one line with its title.
using System;
using System.Collections.Generic;
using System.Reflection;
using Eto.Forms;

namespace Rhino.UI
{
    public static class PlainEtoPlatform
    {
        static readonly object Gate = new object();
        static bool initialized;

        /// <summary>Sets Eto up with the plain platform and an Application; later calls do nothing.</summary>
        public static void Initialize()
        {
            lock (Gate)
            {
                if (initialized) return;
                // Application's constructor calls Eto.Platform.Initialize (the first platform becomes the
                // one every thread gets); Form.Show needs Application.Instance. Windows are shown from
                // worker threads too, so Eto's UI-thread check is off.
                new Application(new Plain()) { UIThreadCheckMode = UIThreadCheckMode.None };
                initialized = true;
            }
        }

        // Eto.Platform's only abstract member is ID. Its handler lookup (Find) is not virtual, so every
        // handler interface of Eto is registered with Add, each answered by a new Handler proxy.
        sealed class Plain : Eto.Platform
        {
            public override string ID => "Plain";

            public Plain()
            {
                foreach (var type in typeof(Eto.Platform).Assembly.GetTypes())
                    if (type.IsInterface && type.Name.EndsWith("Handler", StringComparison.Ordinal))
                        Add(type, () => DispatchProxy.Create(type, typeof(Handler)));
            }
        }

        /// <summary>Keeps the property values set on it; other members return default values.</summary>
        class Handler : DispatchProxy
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                string name = method.Name;
                args ??= Array.Empty<object>();
                lock (values)
                {
                    if (name.StartsWith("set_", StringComparison.Ordinal) && args.Length == 1)
                    {
                        values[name.Substring(4)] = args[0];
                        return null;
                    }
                    if (name.StartsWith("get_", StringComparison.Ordinal) && args.Length == 0
                        && values.TryGetValue(name.Substring(4), out var value))
                        return value;
                }
                if (this is Window.IHandler && args.Length == 0 && (name == "Show" || name == "Close"))
                {
                    object title;
                    lock (values) values.TryGetValue("Title", out title);
                    Console.WriteLine($"{title} {(name == "Show" ? "shown" : "closed")}");
                }
                var type = method.ReturnType;
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}
