namespace Tweener
{
  public static class ModuleInitializer
  {
    public static void Initialize()
    {
      // Any exception from a WriteLine call is swallowed by the empty catch, so this method never
      // throws.
      try
      {
        Rhino.RhinoApp.WriteLine("Module initialization in .NET Framework (net48).");
        // These lines warn that net48 is unsupported and give two ways to switch Rhino to .NET
        // Core.
        Rhino.RhinoApp.WriteLine("WARNING! Running Tweener under .NET Framework (net48) is deprecated and unsupported.");
        Rhino.RhinoApp.WriteLine("Please restart Rhino with the /netcore switch, and/or run the SetDotNetRuntime command and choose .NET Core.");
        Rhino.RhinoApp.WriteLine("Tweener will most likely fail to load or run under net48.");
        Rhino.RhinoApp.WriteLine("Questions: contact@plugin-support.example");
      }
      catch { }
    }
  }
}
