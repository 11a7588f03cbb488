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

        ThumbnailCache()
		{
		}

		
        private static string GetMD5Hash(string sDataToHash)
        {
            string sResult = "";
            string[] sByte = new string[16];
            MD5 md5 = new MD5CryptoServiceProvider( );
            byte[] bytValue, bytHash;
            bytValue = System.Text.Encoding.ASCII.GetBytes( sDataToHash );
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
                string currentDirectory = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
                currentDirectory = currentDirectory.Substring(0, currentDirectory.LastIndexOf("\\"));
                dataDirectory = currentDirectory;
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

            if (File.Exists(dataDirectory + "thumbnails\\" + destFile + ".jpg"))
            {
                if (File.GetLastWriteTime(sourceFile) > File.GetLastWriteTime(dataDirectory + "thumbnails\\" + destFile + ".jpg"))
                {
                    loadImage=false;
                }

                if (loadImage)
                {
                    Image image = SkinHelper.loadImageFromFile(dataDirectory + "thumbnails\\" + destFile + ".jpg");
                    thumbnailCache[sourceFile] = image;
                    thumbnailDisposeQueue.Enqueue(image);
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
			Image image = new Bitmap(width, height);
			Graphics g = Graphics.FromImage(image);

            return image;
		}
	}
}
