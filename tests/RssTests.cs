/*
 * Tests the feed generator that turns scheduled recordings into RSS documents, one per recording
 * status. A temporary install directory with config.xml and a registry entry pointing to it is
 * built once for the class. Each test clears the shared ScheduleHelper singleton, adds three
 * channels and rewrites a 1234-byte recording file before adding its own recordings through Add.
 * genRss either writes one file per status into a folder and returns null, or, given a status
 * filter, returns that one feed as a string, which the tests parse with XmlDocument. A last test
 * checks the RFC 822 date helper under changed time zones and cultures.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using GBPVR.Backend.Common;
using GBPVR.Public;
using GBPVR.RSS;
using Microsoft.Win32;
using Xunit;

namespace GBPVR.Tests
{
    using RSS = GBPVR.RSS.RSS;

    public class RssTests
    {
        const string LocalIP = "http://127.0.0.1:7647";
        /// <summary>
        /// Static, so the directory and registry entry are made once and shared by all tests.
        /// </summary>
        static readonly string install = MakeInstallDirectory();
        static readonly DateTime evening = new DateTime(2026, 12, 11, 20, 0, 0);
        /// <summary>
        /// The singleton is shared across tests, hence the Clear in the constructor.
        /// </summary>
        ScheduleHelper schedule = ScheduleHelper.getInstance();
        string recordingFile = Path.Combine(install, "recordings", "News", "Late Show.mpg");

        // what GB-PVR's installer leaves: the registry entry and config.xml in the install directory
        static string MakeInstallDirectory()
        {
            string dir = SkinTest.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "recordings", "News"));
            File.WriteAllText(Path.Combine(dir, "config.xml"),
                "<settings><RecordingsDirectory>" + Path.Combine(dir, "recordings") + "</RecordingsDirectory></settings>");
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\solridor");
            key.SetValue("GBPVR InstallDir", dir + Path.DirectorySeparatorChar);
            key.Close();
            return dir;
        }

        public RssTests()
        {
            schedule.Clear();
            schedule.AddChannel(new Channel(1, "101 BBC One", 101));
            // The three channels differ in how their number relates to their name, which the
            // descriptions show.
            schedule.AddChannel(new Channel(2, "ITV", 3));
            schedule.AddChannel(new Channel(3, "7", 7));
            File.WriteAllBytes(recordingFile, new byte[1234]);
        }

        void Add(int oid, int channel, int status, int type, string title, string subTitle, DateTime start, string file)
        {
            // A null title adds a recording with no programme; every recording lasts one hour.
            Programme programme = title == null ? null : new Programme(title, subTitle, "About " + title + ".");
            schedule.AddRecording(new ScheduledRecording(oid, channel, status, type, 0, programme, start, start.AddHours(1), file));
        }

        static XmlNodeList Items(XmlDocument feed)
        {
            return feed.SelectNodes("/rss/channel/item");
        }

        static XmlDocument Load(string xml)
        {
            XmlDocument feed = new XmlDocument();
            feed.LoadXml(xml);
            return feed;
        }

        static string Time(DateTime start)
        {
            // Expected time line in the current culture's short time, for the one-hour span Add
            // creates.
            return start.ToShortTimeString() + " - " + start.AddHours(1).ToShortTimeString();
        }

        [Fact]
        public void WithoutAFilterWritesOneFeedFilePerStatus()
        {
            string folder = Path.Combine(install, "feeds");
            Directory.CreateDirectory(folder);
            // With no recordings nothing is written and null is returned.
            Assert.Null(new RSS().genRss(false, null, folder, false, LocalIP, true));
            Assert.Empty(Directory.GetFiles(folder));
            // Statuses 0, 2, 3 and 6 appear; status 6 gives no file in this unfiltered run.
            Add(1, 1, 0, 0, "Film", "Part 2", evening, null);
            Add(2, 2, 0, 1, "News", null, evening.AddHours(-2), "News");
            Add(3, 1, 0, 0, "Another Film", null, evening, null);
            Add(4, 1, 2, 0, "Late Show", null, evening, recordingFile);
            Add(5, 3, 3, 2, "Quiz", null, evening, "Quiz");
            Add(6, 1, 6, 0, "Gone", null, evening, null);

            Assert.Null(new RSS().genRss(false, null, folder, false, LocalIP, true));

            string[] files = Directory.GetFiles(folder);
            Array.Sort(files);
            // Status 0 gives Pending, 2 Completed and 3 Failed.
            Assert.Equal(new string[] { "Completed_Recordings.xml", "Failed_Recordings.xml", "Pending_Recordings.xml" }, Array.ConvertAll(files, Path.GetFileName));
            XmlDocument pending = new XmlDocument();
            pending.Load(Path.Combine(folder, "Pending_Recordings.xml"));
            Assert.Equal("Pending_Recordings", pending.SelectSingleNode("/rss/channel/title").InnerText);
            Assert.Equal(LocalIP + "/gbpvr/public/rss.aspx", pending.SelectSingleNode("/rss/channel/link").InnerText);
            XmlNodeList items = Items(pending);
            // The repeating News recording comes first, then the two one-off recordings at the
            // same time, Another Film before Film.
            Assert.Equal(new string[] { "News", "Another Film", "Film" }, new string[] { items[0]["title"].InnerText, items[1]["title"].InnerText, items[2]["title"].InnerText });
            // Description lines are joined with <br>; these are the expected lines for Film.
            Assert.Equal("Subtitle: Part 2<br>Recording Type: Pending <br>Recorded Date: " + evening.ToLongDateString() + " <br>Recorded Time: " + Time(evening)
                + " <br>Recorded Channel: 101 BBC One <br>Show Description: <br>About Film.", items[2]["description"].InnerText);
            Assert.Equal(Rfc822DateTime.ToString(evening), items[2]["pubDate"].InnerText);
            Assert.Equal("false", items[2]["guid"].GetAttribute("isPermaLink"));
            // A name already starting with its number is shown as is, the channel numbered 3 gets
            // "3 " in front, and a name equal to its number gives the number and an empty name.
            Assert.Contains("Recorded Channel: 3 ITV <br>", items[0]["description"].InnerText);
            Assert.Contains("Recorded Channel: 7  <br>", Items(Load(File.ReadAllText(Path.Combine(folder, "Failed_Recordings.xml"))))[0]["description"].InnerText);
        }

        [Fact]
        public void DateAndTimeLinesFollowTheRecordingType()
        {
            // Expected date lines by recording type 0 to 5: the long date for a one-off recording,
            // otherwise a label, with the weekly one naming the day.
            string[] dates = { evening.ToLongDateString(), "Daily", "Weekly: " + evening.DayOfWeek, "Week Days", "Weekend Days", "Season" };
            for (int type = 0; type < 6; type++)
            {
                Add(10 + type, 2, 0, type, "Show " + type, null, evening.AddMinutes(type), "Show " + type);
            }
            // A season recording starting years earlier at the same time of day.
            Add(20, 2, 0, 5, "Show 6", null, new DateTime(2001, 1, 1, 20, 0, 0), "Show 6");

            // repeating recordings sort by their time of day, before the ones that record once
            XmlNodeList items = Items(Load(new RSS().genRss(false, "pending", null, false, LocalIP, false)));
            for (int type = 0; type < 6; type++)
            {
                // Type 0 comes last at index 6; types 1 to 5, a minute apart, take indices 1 to 5.
                Assert.Contains("Recorded Date: " + dates[type] + " <br>Recorded Time: " + Time(evening.AddMinutes(type)) + " <br>", items[type == 0 ? 6 : type]["description"].InnerText);
            }
            // The old season recording, at 20:00 exactly, takes index 0 and its time line is
            // empty.
            Assert.Contains("Recorded Date: Season <br>Recorded Time:  <br>", items[0]["description"].InnerText);
        }

        [Fact]
        public void AFilterGivesThatStatusFeedAsAString()
        {
            Add(1, 1, 0, 0, "Film", null, evening, null);
            Add(2, 1, 6, 0, "Gone", null, evening, null);
            Add(3, 1, 1, 4, "Match", null, evening, "Match");

            // With a filter the feed comes back as a string and lists only recordings of that
            // status.
            XmlDocument deleted = Load(new RSS().genRss(false, "deleted", null, false, LocalIP, false));
            Assert.Equal("Deleted_Recordings", deleted.SelectSingleNode("/rss/channel/title").InnerText);
            Assert.Equal("Gone", Items(deleted)[0]["title"].InnerText);
            Assert.Single(Items(deleted));
            Assert.Equal("In-Progress_Recordings", Load(new RSS().genRss(false, "in-progress", null, false, LocalIP, false)).SelectSingleNode("/rss/channel/title").InnerText);

            // requests served at the same time each get their own feed back
            Exception failure = null;
            // Two threads each request their own filter twenty times; a mismatch is kept in
            // failure and reported after both joins.
            Thread[] requests = Array.ConvertAll(new string[] { "deleted", "in-progress" }, filter => new Thread(() =>
            {
                try
                {
                    for (int i = 0; i < 20; i++)
                        Assert.Equal(filter, Load(new RSS().genRss(false, filter, null, false, LocalIP, false)).SelectSingleNode("/rss/channel/title").InnerText.Replace("_Recordings", "").ToLower());
                }
                catch (Exception e)
                {
                    failure = e;
                }
            }));
            Array.ForEach(requests, request => request.Start());
            Array.ForEach(requests, request => request.Join());
            Assert.Null(failure);

            XmlDocument none = Load(new RSS().genRss(false, "conflict", null, false, LocalIP, false));
            // A filter with no matching recordings still gives a feed, with a placeholder title
            // and one item.
            Assert.Equal("No Feeds Available For: conflict", none.SelectSingleNode("/rss/channel/title").InnerText);
            Assert.Equal("No items found.", Items(none)[0]["description"].InnerText);
            // Generation leaves no rss*.xml files in the install directory.
            Assert.Empty(Directory.GetFiles(install, "rss*.xml"));

            // an unknown filter is taken as none
            Directory.CreateDirectory(Path.Combine(install, "web", "public"));
            // With no folder given, the files go under web\public in the install directory.
            Assert.Null(new RSS().genRss(false, "everything", null, false, LocalIP, false));
            Assert.True(File.Exists(Path.Combine(install, "web", "public", "Pending_Recordings.xml")));
            Assert.True(File.Exists(Path.Combine(install, "web", "public", "In-Progress_Recordings.xml")));
            // Deleted recordings are not written in the unfiltered run.
            Assert.False(File.Exists(Path.Combine(install, "web", "public", "Deleted_Recordings.xml")));
        }

        [Fact]
        public void CompletedRecordingsLinkToTheirFiles()
        {
            Add(42, 2, 2, 0, "Late Show", null, evening, recordingFile);

            // With the first argument true, the link is a file URI to the recording and no
            // enclosure is added.
            XmlNode local = Items(Load(new RSS().genRss(true, "completed", null, false, LocalIP, false)))[0];
            Assert.Equal(new Uri("file://" + recordingFile).AbsoluteUri, local["link"].InnerText);
            Assert.Null(local["enclosure"]);

            // The two extra arguments, a virtual directory and a port, shape the enclosure URL.
            XmlNode item = Items(Load(new RSS().genRss(false, "completed", null, false, LocalIP, false, "videos", "8080")))[0];
            // The download link carries a recording id and mode=1.
            Assert.Matches("^" + Regex.Escape(LocalIP + "/gbpvr/public/download.aspx?rid=") + "[^&]+&mode=1$", item["link"].InnerText);
            // The enclosure path is the file's path below the recordings directory from
            // config.xml, with the space escaped as %20.
            Assert.Equal("http://127.0.0.1:8080/videos/News/Late%20Show.mpg", item["enclosure"].GetAttribute("url"));
            // The length is the file's size in bytes, as the constructor wrote it.
            Assert.Equal("1234", item["enclosure"].GetAttribute("length"));
            Assert.Equal("video/mpeg-2", item["enclosure"].GetAttribute("type"));
            string description = item["description"].InnerText;
            // The Play link carries the schedule's oid, 42, followed by ",0".
            Assert.Contains("<a href=\"" + LocalIP + "/gbpvr/public/download.ashx/42,0\" ><span>Play File</span></a>", description);
            Assert.Contains("<a href=\"" + item["link"].InnerText + "\" ><span>Download File</span></a>", description);
        }

        [Fact]
        public void Rfc822DatesAreReadInEachZoneForm()
        {
            DateTime utc = new DateTime(2026, 12, 10, 12, 0, 0);
            // Saved so the finally block can restore the zone and culture for other tests.
            string tz = Environment.GetEnvironmentVariable("TZ");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // away from UTC, in zones a half hour off, one of them a summer hour ahead
                foreach (string[] zone in new string[][] { new string[] { "Asia/Kolkata", "+0530", "+0530" }, new string[] { "America/St_Johns", "-0330", "-0230" } })
                {
                    // TZ picks the zone; clearing the cache makes TimeZoneInfo read it again.
                    Environment.SetEnvironmentVariable("TZ", zone[0]);
                    TimeZoneInfo.ClearCachedData();
                    Thread.CurrentThread.CurrentCulture = culture;
                    // FromString returns UTC: 13:00 at +0100 is 12:00, and 12:00 at -0230 is
                    // 14:30, 150 minutes later.
                    Assert.Equal(utc, Rfc822DateTime.FromString("Thu, 10 Dec 2026 13:00:00 +0100"));
                    Assert.Equal(utc.AddMinutes(150), Rfc822DateTime.FromString("Thu, 10 Dec 2026 12:00:00 -0230"));
                    // in a culture of other names and separators
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
                    // ToString writes the local offset for the date: the half-hour offsets in
                    // winter, and the summer hour for the second zone on the summer date.
                    Assert.Equal("Thu, 10 Dec 2026 12:00:00 " + zone[1], Rfc822DateTime.ToString(utc));
                    Assert.Equal("Fri, 10 Jul 2026 12:00:00 " + zone[2], Rfc822DateTime.ToString(new DateTime(2026, 7, 10, 12, 0, 0)));
                }
                Assert.Equal(utc, Rfc822DateTime.FromString("Thu, 10 Dec 2026 12:00:00 GMT"));
                Assert.Equal(utc, Rfc822DateTime.FromString("Thu, 10 Dec 2026 12:00:00 Z"));
                // Single-letter zones: Z is UTC, 12:00 A is read as 13:00 UTC and 12:00 Y as 00:00
                // on the same day.
                Assert.Equal(utc.AddHours(1), Rfc822DateTime.FromString("Thu, 10 Dec 2026 12:00:00 A"));
                Assert.Equal(utc.AddHours(-12), Rfc822DateTime.FromString("Thu, 10 Dec 2026 12:00:00 Y"));
                // Named zones: 12:00 EST is 17:00 UTC and 12:00 PDT is 19:00 UTC.
                Assert.Equal(utc.AddHours(5), Rfc822DateTime.FromString("Thu, 10 Dec 2026 12:00:00 EST"));
                Assert.Equal(utc.AddHours(7), Rfc822DateTime.FromString("Thu, 10 Dec 2026 12:00:00 PDT"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
