/*
 * Builds that setup in a temporary folder and in the ScheduleHelper singleton, then calls genRss
 * twice, printing the first result and listing whatever files are in web/public afterwards.
 */
using System;
using System.IO;
using GBPVR.Backend.Common;
using GBPVR.Public;
using Microsoft.Win32;

namespace RssFeedExample
{
    // Does what GB-PVR does before its web admin asks for a feed: an install directory with
    // config.xml, named in the registry, and a schedule with a few channels and recordings.
    public class Program
    {
        public static void Main(string[] args)
        {
            string install = Path.Combine(Path.GetTempPath(), "gbpvr-rss-example") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(install, "web", "public"));
            // Needs config.xml beside the example's executable; the true argument overwrites a
            // copy left by an earlier run.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml"), Path.Combine(install, "config.xml"), true);
            // Needs the right to write under HKEY_LOCAL_MACHINE; without it, CreateSubKey throws.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\solridor");
            key.SetValue("GBPVR InstallDir", install);
            key.Close();

            ScheduleHelper schedule = ScheduleHelper.getInstance();
            schedule.AddChannel(new Channel(1, "101 BBC One", 101));
            schedule.AddChannel(new Channel(2, "ITV", 3));
            DateTime tonight = DateTime.Today.AddHours(20);
            // The three recordings cover several of the codes listed on ScheduledRecording: a
            // pending, once, high-quality film from 20:00 to 22:00 with no file; a pending, daily,
            // medium-quality news from 18:00 to 18:30; and a completed quiz from 20:00 to 21:00
            // yesterday with a full path.
            schedule.AddRecording(new ScheduledRecording(1, 1, 0, 0, 0, new Programme("Film Night", "Part 2", "A film."), tonight, tonight.AddHours(2), null));
            schedule.AddRecording(new ScheduledRecording(2, 2, 0, 1, 1, new Programme("News", null, "The news."), tonight.AddHours(-2), tonight.AddHours(-1.5), "News"));
            schedule.AddRecording(new ScheduledRecording(3, 2, 2, 0, 0, new Programme("Quiz", null, "A quiz."), tonight.AddDays(-1), tonight.AddDays(-1).AddHours(1), @"C:\Recordings\Quiz.mpg"));

            Console.WriteLine(new GBPVR.RSS.RSS().genRss(false, "pending", null, false, "http://127.0.0.1:7647", false));
            new GBPVR.RSS.RSS().genRss(false, null, null, false, "http://127.0.0.1:7647", true);
            foreach (string file in Directory.GetFiles(Path.Combine(install, "web", "public")))
            {
                Console.WriteLine("wrote " + file);
            }
        }
    }
}
