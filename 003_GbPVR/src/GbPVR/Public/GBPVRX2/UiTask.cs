/*
 * Declares the contracts for UI tasks, popups and panels. Each supplies elements to draw, handles
 * clicks or rendering checks, and can be reinitialised and disposed. Popups report commands
 * through IUiPopupCallback.
 */
using System.Collections;
using System.Drawing;

namespace GBPVRX2
{
    public interface IUiTask
    {
        ArrayList GetRenderList();
        bool OnUiClick(PointF location);
        bool OnUiDoubleClick(PointF location);
        void Reinitialise();
        void Dispose();
    }

    public interface IUiPopup : IUiTask
    {
        void Dispose();
    }

    public interface IUiPopupCallback
    {
        void handlePopupCallback(object popup, string command);
    }

    public interface IUiPanel
    {
        string GetName();
        bool needsRendering();
        ArrayList GetRenderList();
        void Reinitialise();
        void Dispose();
    }
}
