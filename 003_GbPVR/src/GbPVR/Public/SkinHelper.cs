/*
 * Loads skin images from files for screens through one static method.
 */
using System;
using System.Drawing;
using System.IO;

namespace GBPVR.Public
{
    public class SkinHelper
    {
        // loads a copy of the image, so that the file isn't held open
        public static Image loadImageFromFile(string filename)
        {
            // A missing or unreadable file, or data that isn't an image, ends in the catch: the
            // cause goes to Logger.Warning and the caller gets null, which it has to check for.
            try
            {
                using (FileStream f = new FileStream(filename, FileMode.Open, FileAccess.Read))
                using (Image image = Image.FromStream(f))
                {
                    return new Bitmap(image);
                }
            }
            catch (Exception e)
            {
                Logger.Warning("Unable to load image " + filename + ": " + e.Message);
                return null;
            }
        }
    }
}
