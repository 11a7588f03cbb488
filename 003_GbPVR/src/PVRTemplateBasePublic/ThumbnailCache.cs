/*
 * Produces 120x120 thumbnails for image files using two caches: a static in-memory table keyed by
 * source path, and JPEG files in a thumbnails folder under the data directory, named by an MD5
 * hash of that path. A thumbnail file older than its source is ignored and redrawn. The data
 * directory is resolved once, on the first call, and all state is static.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;

using GBPVR.Public;

namespace GBPVRX2
{
    public class ThumbnailCache
    {
		private static Hashtable thumbnailCache = new Hashtable();
        private static string dataDirectory = null;
        private static Queue thumbnailDisposeQueue = new Queue();

        /// <summary>
        /// Not instantiable from outside the class; every member is static.
        /// </summary>
        ThumbnailCache()
		{
		}

		
        /// <summary>
        /// Each hash byte is appended as lowercase hex with no zero padding, so 0x0A contributes a;
        /// this format fixes the file names the disk cache looks up.
        /// </summary>
        private static string GetMD5Hash(string sDataToHash)
        {
            string sResult = "";
            string[] sByte = new string[16];
            MD5 md5 = new MD5CryptoServiceProvider( );
            byte[] bytValue, bytHash;
            bytValue = System.Text.Encoding.UTF8.GetBytes( sDataToHash );
            bytHash = md5.ComputeHash( bytValue );
            for (int i=0; i < bytHash.Length; i++)
            {
                sByte[i] = bytHash[i].ToString("x");
                sResult += sByte[i];
            }
            return sResult;
        }
		
		public static Image GetThumnail(string sourceFile)
		{
            if (dataDirectory == null)
            {
                // The default data directory is the folder holding this assembly, including its
                // trailing separator.
                string currentDirectory = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
                currentDirectory = currentDirectory.Substring(0, currentDirectory.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                dataDirectory = currentDirectory;
                // A DataDir value in the registry replaces the default; if the key is missing the
                // exception is swallowed and the assembly folder is kept.
                try
                {
                    RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\solridor\");
                    string installDir = (string)regKey.GetValue("InstallDir");
					if (installDir == null) installDir = (string) regKey.GetValue("GBPVR InstallDir");

                    if (installDir != null) currentDirectory = installDir;

					installDir = (string)regKey.GetValue("DataDir");
                    if (installDir != null) dataDirectory = installDir;

                    regKey.Close();
                }
                catch (Exception)
                {
                }

            }
			if (thumbnailCache.ContainsKey(sourceFile))
			{
				return (Image)thumbnailCache[sourceFile];
			}

			string destFile = GetMD5Hash(sourceFile);
            bool loadImage = true;

            if (File.Exists((dataDirectory + "thumbnails\\" + destFile + ".jpg").Replace('\\', Path.DirectorySeparatorChar)))
            {
                // A source modified after its thumbnail was written skips the cached file and
                // falls through to regenerate it.
                if (File.GetLastWriteTime(sourceFile) > File.GetLastWriteTime((dataDirectory + "thumbnails\\" + destFile + ".jpg").Replace('\\', Path.DirectorySeparatorChar)))
                {
                    loadImage=false;
                }

                Image image = loadImage ? SkinHelper.loadImageFromFile((dataDirectory + "thumbnails\\" + destFile + ".jpg").Replace('\\', Path.DirectorySeparatorChar)) : null;
                if (image != null)
                {
                    thumbnailCache[sourceFile] = image;
                    thumbnailDisposeQueue.Enqueue(image);
                    // Only images loaded from disk enter the table; past 200 entries the oldest is
                    // removed and disposed, so an Image returned earlier can be disposed after 200
                    // later loads.
                    while (thumbnailDisposeQueue.Count > 200)
                    {// dispose of old thumbnails if cache gets to large
                        Image oldImage = (Image)thumbnailDisposeQueue.Dequeue();
                        object oldKey = null;
                        foreach (DictionaryEntry entry in thumbnailCache)
                        {
                            if (entry.Value == oldImage)
                            {
                                oldKey = entry.Key;
                                break;
                            }
                        }
                        if (oldKey != null) thumbnailCache.Remove(oldKey);
                        oldImage.Dispose();
                    }
                    return image;
                }
            }

            int width = 120;
            int height = 120;
			// A freshly drawn thumbnail is returned without entering the in-memory table, so the
			// next call for the same file loads it back from disk.
			Image thumbnail = new Bitmap(width, height);
			Graphics g = Graphics.FromImage(thumbnail);

            // draw the source image scaled to fit, and save it where the cache looks for it
            Image source = SkinHelper.loadImageFromFile(sourceFile);
            // If the source cannot be loaded, a blank bitmap is returned and nothing is written.
            if (source != null)
            {
                // The image is scaled to fit and centred; e.g. 640x480 gives scale 0.1875, drawn
                // at 120x90 and offset 15 down.
                float scale = Math.Min((float)width / source.Width, (float)height / source.Height);
                g.DrawImage(source, (width - source.Width * scale) / 2, (height - source.Height * scale) / 2, source.Width * scale, source.Height * scale);
                source.Dispose();
                string thumbnailFile = (dataDirectory + "thumbnails\\" + destFile + ".jpg").Replace('\\', Path.DirectorySeparatorChar);
                Directory.CreateDirectory(Path.GetDirectoryName(thumbnailFile));
                thumbnail.Save(thumbnailFile, ImageFormat.Jpeg);
            }
            g.Dispose();
            return thumbnail;
		}
	}
}
