/*
 * Wraps one skin composite image as a single GBPVRUiElement placed at the skin's placement
 * rectangle, and redraws its bitmap only when its arguments change. SetArgs compares a string
 * built from the arguments with the last one; on a change it clears the existing image, renders
 * into it again and sets forceRefresh, which needsRendering reports. Dispose releases the texture
 * through the plugin helper only when a texture handle is set.
 */
using GBPVR.Public;
using System.Drawing;
using System.Collections;

namespace GBPVRX2.UiSupport
{
    public class UiStatic
    {
        private GBPVRUiElement staticUiElement;
        private string compositeImageName;
        private string hash="";
        private SkinHelper2 skinHelper;

        public UiStatic(SkinHelper2 skinHelper, string compositeImageName, Hashtable args)
        {
            this.skinHelper = skinHelper; 
            this.compositeImageName = compositeImageName;
            staticUiElement = new GBPVRUiElement("static (" + compositeImageName + ")",
                                                skinHelper.getPlacementRect(compositeImageName),
                                                skinHelper.getNamedImage(compositeImageName, args));
            
            hash = GetHashString(args);
        }
        
        public bool needsRendering()
        {
            if (staticUiElement.forceRefresh)
            {
                return true;
            }
            return false;
        }
        
        
        /// <summary>
        /// Moves the element while keeping its current width and height.
        /// </summary>
        public void setLocation(PointF loc)
        {
            this.staticUiElement.SetRect(new RectangleF(loc.X, loc.Y, this.staticUiElement.rect.Width, this.staticUiElement.rect.Height));
        }




        /// <summary>
        /// Concatenates "key:value~" for each argument in the Hashtable's enumeration order; e.g.
        /// {title=News} gives "title:News~". Values are turned into strings through concatenation.
        /// </summary>
        private string GetHashString(Hashtable args)
        {
            string hash = "";
            foreach (string key in args.Keys)
            {
                hash = hash + key + ":" + args[key] + "~";
            }
            return hash;
        }

        public void SetArgs(Hashtable args)
        {
            string newHash = GetHashString(args);
            if (newHash != hash)
            {
                // The existing image is cleared to transparent and drawn into in place, so the
                // element keeps the same bitmap.
                Graphics g = Graphics.FromImage(staticUiElement.image);
                g.Clear(Color.Transparent);
                g.Dispose();
                skinHelper.getNamedImage(staticUiElement.image, compositeImageName, args);
                staticUiElement.forceRefresh = true;
                hash = newHash;
            }
        }


        public ArrayList GetRenderList()
        {
            ArrayList renderList = new ArrayList();
            renderList.Add(staticUiElement);
            return renderList;
        }

        public void Dispose()
        {
            if (staticUiElement.textureHandle > 0)
            {
                ArrayList l = new ArrayList();
                l.Add(staticUiElement);
                PluginHelperFactory.getPluginHelper().DisposeResources(l);
            }
        }
    }
}
