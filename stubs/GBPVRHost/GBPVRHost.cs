// Stand-in for GB-PVR's front end, which renders the screens with Direct3D and plays video: a plain
// Windows Forms window that hosts one UiButtonListTask, draws its render list and hands it the keys
// and the mouse. Its command sets are printed, not run; its live TV inset is a dark rectangle.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using GBPVR.Public;
using GBPVRX2;

namespace GBPVRHost
{
    public class HostForm : Form, IPluginHelper
    {
        private UiButtonListTask screen;
        private RectangleF insetRect;
        private bool insetShown;

        public HostForm(string name, ArrayList buttonData)
        {
            Text = "GB-PVR - " + name;
            ClientSize = new Size(720, 576);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            DoubleBuffered = true;

            SkinHelper2.setSkinDirectories(Path.Combine(GetInstallDirectory(), "skin"), "Blue");
            SkinHelper2.SetCurrentScreenSize(ClientSize);
            PluginHelperFactory.setPluginHelper(this);
            screen = new UiButtonListTask(name, buttonData);
            screen.Activate();

            Timer timer = new Timer();
            timer.Interval = 40;
            timer.Tick += delegate { if (screen.needsRendering()) Invalidate(); };
            timer.Start();
        }

        private Rectangle ToPixels(RectangleF rect)
        {
            return Rectangle.Round(new RectangleF(rect.X * ClientSize.Width / 100, rect.Y * ClientSize.Height / 100,
                rect.Width * ClientSize.Width / 100, rect.Height * ClientSize.Height / 100));
        }

        private PointF ToPercent(Point location)
        {
            return new PointF(location.X * 100f / ClientSize.Width, location.Y * 100f / ClientSize.Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.Black);
            if (insetShown)
            {
                e.Graphics.FillRectangle(Brushes.DarkSlateGray, ToPixels(insetRect));
            }
            foreach (GBPVRUiElement element in screen.GetRenderList())
            {
                RectangleF rect = element.oneOffRect.IsEmpty ? element.rect : element.oneOffRect;
                element.oneOffRect = RectangleF.Empty;
                ColorMatrix matrix = new ColorMatrix();
                matrix.Matrix33 = Math.Max(0, Math.Min(255, element.alpha)) / 255f;
                ImageAttributes attributes = new ImageAttributes();
                attributes.SetColorMatrix(matrix);
                e.Graphics.DrawImage(element.image, ToPixels(rect), 0, 0, element.image.Width, element.image.Height, GraphicsUnit.Pixel, attributes);
                element.forceRefresh = false;
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            screen.OnKeyDown(e);
            Invalidate();
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            screen.OnKeyPress(e);
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            screen.OnUiClick(ToPercent(e.Location));
            Invalidate();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            screen.OnUiDoubleClick(ToPercent(e.Location));
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            screen.OnMouseWheel(e);
            Invalidate();
        }

        public string GetInstallDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        // the stand-in has no command sets to run
        public void RunCommandSet(string commandSet)
        {
            Console.WriteLine("RunCommandSet: " + commandSet);
        }

        // nothing is held in textures here
        public void DisposeResources(ArrayList uiElements)
        {
        }

        // no video plays in the stand-in
        public object GetActiveVideoPlayer()
        {
            return null;
        }

        public void ReturnToMainMenu()
        {
            screen.Activate();
            Invalidate();
        }

        public void ShowInsetAtLocation(RectangleF location)
        {
            insetRect = location;
            insetShown = true;
            Invalidate();
        }

        public void HideInset()
        {
            insetShown = false;
            Invalidate();
        }

        // GBPVRHost.exe [name] label=command label=first;second ...
        [STAThread]
        public static void Main(string[] args)
        {
            string name = "GB-PVR";
            ArrayList buttonData = new ArrayList();
            foreach (string arg in args)
            {
                if (arg.IndexOf('=') < 0)
                {
                    name = arg;
                    continue;
                }
                Hashtable button = new Hashtable();
                button["label"] = arg.Substring(0, arg.IndexOf('='));
                string[] commands = arg.Substring(arg.IndexOf('=') + 1).Split(';');
                for (int i = 0; i < commands.Length; i++)
                {
                    button["command" + (i + 1)] = commands[i];
                }
                buttonData.Add(button);
            }
            Application.Run(new HostForm(name, buttonData));
        }
    }
}
