using Rhino.PlugIns;

namespace Tweener
{
    /// <summary>
    /// The class Rhino loads: shows the startup window when the plug-in is loaded.
    /// </summary>
    public class TweenerPlugIn : PlugIn
    {
        public TweenerPlugIn()
        {
            Instance = this;
        }

        public static TweenerPlugIn Instance { get; private set; }

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            TweenerG.ShowSplashScreen();
            return LoadReturnCode.Success;
        }
    }
}
