using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using GBPVR.Public;
using GBPVRX2;
using Microsoft.Win32;
using Xunit;

namespace GBPVR.Tests
{
    public class CacheTests : SkinTest
    {
        /// <summary>
        /// Writes a one-colour image, so each test file can be told apart by its width or its
        /// colour.
        /// </summary>
        static void SaveImage(string file, int width, int height, Color color, ImageFormat format)
        {
            Bitmap image = new Bitmap(width, height);
            Graphics.FromImage(image).Clear(color);
            image.Save(file, format);
        }

        [Fact]
        public void ChannelIconComesFromTheChannelLogos()
        {
            string install = TempDir() + Path.DirectorySeparatorChar;
            string logos = Path.Combine(install, "media", "ChannelLogos");
            Directory.CreateDirectory(logos);
            helper.installDirectory = install;
            // Each logo has its own width (10, 11, 12, 13), so the width of the returned icon
            // shows which file was picked.
            SaveImage(Path.Combine(logos, "BBC One.jpg"), 10, 8, Color.Red, ImageFormat.Jpeg);
            SaveImage(Path.Combine(logos, "News 247.gif"), 11, 8, Color.Blue, ImageFormat.Gif);
            SaveImage(Path.Combine(logos, "ITV.jpeg"), 12, 8, Color.Blue, ImageFormat.Jpeg);
            SaveImage(Path.Combine(logos, "Film4.png"), 13, 8, Color.Blue, ImageFormat.Png);

            Assert.Equal(10, ChannelIconCache.GetIcon(new Channel(9001, "BBC One", 0)).Width);
            // "News: 24/7" finds "News 247.gif", so ':' and '/' are dropped from the channel name
            // before the lookup.
            Assert.Equal(11, ChannelIconCache.GetIcon(new Channel(9002, "News: 24/7", 0)).Width);
            Assert.Equal(12, ChannelIconCache.GetIcon(new Channel(9003, "ITV", 0)).Width);
            // a guide lookup prefix is taken off when there is no logo for the full name
            Image film = ChannelIconCache.GetIcon(new Channel(9004, "104 Film4", 0));
            Assert.Equal(13, film.Width);
            Assert.Null(ChannelIconCache.GetIcon(new Channel(9005, "Dave ja vu", 0)));
            // A leading "0 " is not taken off, so this name finds no logo.
            Assert.Null(ChannelIconCache.GetIcon(new Channel(9006, "0 Film4", 0)));

            // With the file gone the same instance still comes back, so the icon for a channel is
            // kept after the first load and not read from disk again.
            File.Delete(Path.Combine(logos, "Film4.png"));
            Assert.Same(film, ChannelIconCache.GetIcon(new Channel(9004, "104 Film4", 0)));
        }

        [Fact]
        public void ThumbnailIsMadeSavedAndThenLoadedFromTheCache()
        {
            string data = TempDir() + Path.DirectorySeparatorChar;
            // Writing under HKLM needs rights to that hive when the test runs.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\solridor");
            key.SetValue("DataDir", data);
            key.Close();
            string source = Path.Combine(data, "show.png");
            SaveImage(source, 240, 120, Color.Red, ImageFormat.Png);

            Bitmap thumbnail = (Bitmap)ThumbnailCache.GetThumnail(source);
            // A 240x120 source gives a 120x120 thumbnail. The picture fills the width, its top
            // rows stay transparent (alpha 0 at y=10), and the centre is the picture.
            Assert.Equal(new Size(120, 120), thumbnail.Size);
            Assert.Equal(0, thumbnail.GetPixel(60, 10).A);
            Assert.Equal(Color.Red.ToArgb(), thumbnail.GetPixel(60, 60).ToArgb());
            string[] saved = Directory.GetFiles(Path.Combine(data, "thumbnails"), "*.jpg");
            Assert.Single(saved);

            // The second call loads the saved JPEG, so it is a new object. Red is only checked as
            // R > 200 because JPEG is lossy. The third call returns the same instance, so loaded
            // thumbnails are also kept in memory.
            Bitmap cached = (Bitmap)ThumbnailCache.GetThumnail(source);
            Assert.NotSame(thumbnail, cached);
            Assert.True(cached.GetPixel(60, 60).R > 200);
            Assert.Same(cached, ThumbnailCache.GetThumnail(source));

            // a file that isn't an image gets the blank thumbnail, and nothing is saved
            File.WriteAllText(Path.Combine(data, "notes.txt"), "not an image");
            Assert.Equal(0, ((Bitmap)ThumbnailCache.GetThumnail(Path.Combine(data, "notes.txt"))).GetPixel(60, 60).A);
            // Still one file, so the text file left no thumbnail behind.
            Assert.Single(Directory.GetFiles(Path.Combine(data, "thumbnails")));

            // a saved thumbnail that doesn't load is made again
            string blue = Path.Combine(data, "café.png");
            // The two names differ only in the accent on the last letter.
            string red = Path.Combine(data, "cafè.png");
            SaveImage(blue, 120, 120, Color.Blue, ImageFormat.Png);
            SaveImage(red, 120, 120, Color.Red, ImageFormat.Png);
            ThumbnailCache.GetThumnail(blue);
            // Overwrites every saved thumbnail except the first with text, so the blue one can no
            // longer be loaded and has to be made again.
            foreach (string file in Directory.GetFiles(Path.Combine(data, "thumbnails")))
                if (file != saved[0]) File.WriteAllText(file, "not an image");
            Assert.True(((Bitmap)ThumbnailCache.GetThumnail(blue)).GetPixel(60, 60).B > 200);

            // names that differ only outside ASCII have a thumbnail each
            Assert.True(((Bitmap)ThumbnailCache.GetThumnail(red)).GetPixel(60, 60).R > 200);

            // without a data folder in the registry they go in the program's folder
            key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\solridor");
            key.DeleteValue("DataDir");
            key.Close();
            // The data folder is kept in a static field. Clearing it makes the cache read the
            // registry again; otherwise the earlier DataDir would stay in use.
            typeof(ThumbnailCache).GetField("dataDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            string programThumbnails = Path.Combine(Path.GetDirectoryName(typeof(ThumbnailCache).Assembly.Location), "thumbnails");
            ThumbnailCache.GetThumnail(red);
            Assert.True(Directory.Exists(programThumbnails));
            // Removes the folder so nothing is left beside the assembly.
            Directory.Delete(programThumbnails, true);
        }
    }
}
