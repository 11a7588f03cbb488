/*
 * Shared scaffolding for the tests: a plugin helper that logs each call as a string, and a
 * SkinTest base that installs it and the Blue skin at 720x576 before every test. It also offers
 * helpers for temporary folders, waiting out animations and finding element centres.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using GBPVR.Public;
using GBPVRX2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GBPVR.Tests
{
    // the front end's helper, as a test hands it in: it records what the screens ask of it
    public class RecordingPluginHelper : IPluginHelper
    {
        /// <summary>
        /// Holds one string per call, such as "ShowInset {X=3,...}", "RunCommandSet guide" or
        /// "DisposeResources 13", in call order.
        /// </summary>
        public ArrayList calls = new ArrayList();
        public string installDirectory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Null unless a test sets it; tests set it before showing two-button message boxes.
        /// </summary>
        public object videoPlayer;

        public string GetInstallDirectory() { return installDirectory; }
        public void RunCommandSet(string commandSet) { calls.Add("RunCommandSet " + commandSet); }
        /// <summary>
        /// Logs only the number of elements handed over.
        /// </summary>
        public void DisposeResources(ArrayList uiElements) { calls.Add("DisposeResources " + uiElements.Count); }
        public object GetActiveVideoPlayer() { return videoPlayer; }
        public void ReturnToMainMenu() { calls.Add("ReturnToMainMenu"); }
        public void ShowInsetAtLocation(RectangleF location) { calls.Add("ShowInset " + location); }
        public void HideInset() { calls.Add("HideInset"); }
    }

    public abstract class SkinTest
    {
        protected RecordingPluginHelper helper = new RecordingPluginHelper();

        /// <summary>
        /// The helper, skin and screen size are set through static calls, so they are shared by all
        /// tests; that is why the assembly turns off parallel test runs.
        /// </summary>
        protected SkinTest()
        {
            PluginHelperFactory.setPluginHelper(helper);
            SkinHelper2.setSkinDirectories(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin"), "Blue");
            SkinHelper2.SetCurrentScreenSize(new Size(720, 576));
        }

        internal static string TempDir()
        {
            // The "N" format gives 32 hex digits without hyphens.
            string dir = Path.Combine(Path.GetTempPath(), "gbpvr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // renders until an animation of the given length is over
        protected static ArrayList RenderAfter(Func<ArrayList> render, double seconds)
        {
            render();
            // For 0.3 seconds this sleeps 350 ms, a 50 ms margin past the animation; only the
            // second render's list is returned.
            Thread.Sleep((int)(seconds * 1000) + 50);
            return render();
        }

        protected static PointF Centre(GBPVRUiElement element)
        {
            // For a rect of (20, 32, 60, 36) this gives (50, 50).
            return new PointF(element.rect.X + element.rect.Width / 2, element.rect.Y + element.rect.Height / 2);
        }
    }
}
