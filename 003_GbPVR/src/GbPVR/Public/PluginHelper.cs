using System.Collections;
using System.Drawing;

namespace GBPVR.Public
{
    /// <summary>
    /// The services of the GB-PVR front end that hosts the screens.
    /// </summary>
    public interface IPluginHelper
    {
        string GetInstallDirectory();
        void RunCommandSet(string commandSet);
        void DisposeResources(ArrayList uiElements);
        object GetActiveVideoPlayer();
        void ReturnToMainMenu();
        void ShowInsetAtLocation(RectangleF location);
        void HideInset();
    }

    public class PluginHelperFactory
    {
        private static IPluginHelper pluginHelper;

        // called by the front end when it starts
        public static void setPluginHelper(IPluginHelper helper)
        {
            pluginHelper = helper;
        }

        public static IPluginHelper getPluginHelper()
        {
            return pluginHelper;
        }
    }
}
