/*
 * Declares what a screen of the front end implements: render, whose out flag asks for more frames,
 * and handlers for keys, clicks and the wheel; IExtendedKeyProcessing adds key presses as
 * characters.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace GBPVR.Public
{
    public interface IMenuTask
    {
        string getName();
        bool needsRendering();
        Image render(out bool requiresMoreRendering);
        bool OnKeyDown(KeyEventArgs e);
        void OnClick(Point location);
        void OnDoubleClick(Point location);
        string getDescription();
        Image getTaskImage();
        void Activate();
        void Deactivate();
        string getSkinSubdirectory();
        void OnMouseWheel(MouseEventArgs e);
        Form GetConfigFormInstance(XmlDocument document);
    }

    public interface IExtendedKeyProcessing
    {
        bool OnKeyPress(KeyPressEventArgs e);
    }
}
