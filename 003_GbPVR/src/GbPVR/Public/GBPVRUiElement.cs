using System.Drawing;

namespace GBPVR.Public
{
    /// <summary>
    /// One image that the front end draws for a screen. rect is in percent of the screen;
    /// oneOffRect, where it is set, is used for the next frame only (animations).
    /// </summary>
    public class GBPVRUiElement
    {
        public string name;
        public Image image;
        public RectangleF rect;
        public RectangleF oneOffRect = RectangleF.Empty;
        public int alpha;
        public int textureAlpha = 255;
        public int textureHandle;
        public bool forceRefresh;

        public GBPVRUiElement(string name, RectangleF rect, Image image)
            : this(name, rect, image, 255)
        {
        }

        public GBPVRUiElement(string name, RectangleF rect, Image image, int alpha)
        {
            this.name = name;
            this.rect = rect;
            this.image = image;
            this.alpha = alpha;
        }

        public void SetRect(RectangleF rect)
        {
            this.rect = rect;
        }
    }
}
