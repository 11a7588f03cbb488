/*
 * Builds RSS feeds of scheduled recordings, grouped into one feed per recording status, and either
 * saves them as XML files or returns one feed's XML as text. A public genRss overload records the
 * options, turns a filter name into a status bitmask and calls genRSSInfo. genRSSInfo picks the
 * base address for links, then processRecordings loads, caches and sorts the schedule and fills
 * feeds through setRSSChannel. The generated feeds live in shared instance fields (rss,
 * rss_channel, rssArray, arrayIdx) until they are saved. RecordingComparer orders the schedule so
 * that recordings with the same status sit next to each other, which lets each status be emitted
 * as a single feed.
 */
using System;
using System.Xml;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Net;
using System.Text;
using System.Collections;
using System.Web.UI;
using Microsoft.Win32;
using GBPVR.Public;
using GBPVR.Backend.Common;
using Rss;

namespace GBPVR.RSS
{
	/// <summary>
	/// State is kept in instance fields between calls, so one instance carries its filter mask and
	/// feed counter from one genRss call into the next.
	/// </summary>
	public class RSS {

			/// <summary>
			/// Counts setRSSChannel calls; -1 means no feed has been started yet, so the first new
			/// feed has no earlier one to push into rssArray.
			/// </summary>
			private int arrayIdx = -1;
			/// <summary>
			/// Maps channel OID to Channel; filled in processRecordings and shared with
			/// RecordingComparer so sorting does not look channels up again.
			/// </summary>
			private Hashtable channelCache = new Hashtable();

			private static IScheduleHelper scheduleHelper
			{
				get { return ScheduleHelper.getInstance(); }
			}

			private static string	macKeyModifier = string.Empty;

			private static string installDirectory = string.Empty;
			/// <summary>
			/// Static, so the normalised recordings path is worked out once per process and reused
			/// by every instance.
			/// </summary>
			private static string recordingsLocation = null;

			/// <summary>
			/// Bit n allows recording status n; 65471 is 0xFFBF, every low 16 bit set except bit 6,
			/// so by default status 6 (deleted) is left out.
			/// </summary>
			private int recordingTypeFilter = 65471;
			/// <summary>
			/// True only when a known filter name was given; genRSSInfo then returns or saves a
			/// single feed instead of all of them.
			/// </summary>
			private bool filter = false;
			private bool genFile = true;
			private string rtnValue = string.Empty;
			private string vlcDirectory = string.Empty;

			private string feedFilter = "No Filter";

			// For Encl Support
			string enclPort = null;
			/// <summary>
			/// Enclosure settings: with enclPort set, completed items get an enclosure URL built
			/// from ENCL_URI plus the file's path relative to the recordings directory.
			/// </summary>
			string enclDir = null;
			string ENCL_URI = null;

		/// <summary>
		/// The shorter overloads fill the missing options with defaults (no filter, default store
		/// location, WAN lookup on, no enclosures) and forward to the full overload.
		/// </summary>
		public string genRss(bool UseLocalFileLink, bool genRSSFile) 
		{
			genFile = genRSSFile;
			return rtnValue = genRss(UseLocalFileLink, null, null, true, null, genRSSFile, null, null);
		} 

		public string genRss(bool UseLocalFileLink, string Filter, bool genRSSFile) 
		{
			genFile = genRSSFile;
			return rtnValue = genRss(UseLocalFileLink,Filter, null, true, null, genRSSFile, null, null);
		} 

		public string genRss(bool UseLocalFileLink, string Filter, string RSSStoreLocaction, bool genRSSFile) 
		{
			genFile = genRSSFile;
			return rtnValue = genRss(UseLocalFileLink,Filter, RSSStoreLocaction, true, null, genRSSFile, null, null);
		} 

		public string genRss(bool UseLocalFileLink, string Filter, string RSSStoreLocaction, bool UseWAN, string LocalIP, bool genRSSFile) 
		{
			genFile = genRSSFile;
			return rtnValue = genRss(UseLocalFileLink,Filter, RSSStoreLocaction, UseWAN, LocalIP, genRSSFile, null, null);
		} 

		/// <summary>
		/// Full entry point: records the enclosure options, works out the recordings path once,
		/// applies the filter to the status mask, then builds the feeds; returns feed XML only for
		/// a filtered call with genRSSFile false, otherwise null.
		/// </summary>
		public string genRss(bool UseLocalFileLink, string Filter, string RSSStoreLocaction, bool UseWAN, string LocalIP, bool genRSSFile, string ENCL_DIR, string ENCL_PORT) 
		{

			genFile = genRSSFile;
			enclDir = ENCL_DIR;
			enclPort = ENCL_PORT;
			
			if (recordingsLocation == null) 
			{
			
				string sLocation = Config.SelectSingleNode("/settings/RecordingsDirectory").InnerText;
				
				//add \ if not exist at end of path
				
				char[] cPathSeperator = new char[1];
				cPathSeperator[0] = '\\';
				// Splitting on backslashes and dropping empty pieces collapses repeated
				// separators; for example "D:\Rec\\TV" becomes "D:\Rec\TV\" after the trailing
				// backslash is added below.
				string[] sVideoFolders = sLocation.Split(cPathSeperator);
				
				foreach (string sItem in sVideoFolders)
				{
					if (!sItem.Contains("\\") && (sItem != "")) 
					{
						if (recordingsLocation == null) {
							recordingsLocation += sItem;
						} else {
							recordingsLocation += ("\\" + sItem);
						}
					}
				}
				recordingsLocation += ("\\");
			}
			
			

			// The filter is applied to the stored mask and is not reset afterwards, so a later
			// call on the same instance starts from the mask this call leaves.
			if (Filter != null && Filter.Length > 0) 
			{
			
				feedFilter = Filter;

				filter = true;

				// Each case sets the bit of one status and clears bits 0 to 6 for the rest; for
				// "pending", 0xFFBF becomes 0xFF81 (65409), so status 0 passes and statuses 1 to 6
				// are skipped.
				switch (Filter)
				{
										
					case "pending":
						checkRecordingType(ref recordingTypeFilter,0, true);
						checkRecordingType(ref recordingTypeFilter,1, false);
						checkRecordingType(ref recordingTypeFilter,2, false);
						checkRecordingType(ref recordingTypeFilter,3, false);
						checkRecordingType(ref recordingTypeFilter,5, false);
						checkRecordingType(ref recordingTypeFilter,4, false);
						checkRecordingType(ref recordingTypeFilter,6, false);
						break;
					case "in-progress":
						checkRecordingType(ref recordingTypeFilter,0, false);
						checkRecordingType(ref recordingTypeFilter,1, true);
						checkRecordingType(ref recordingTypeFilter,2, false);
						checkRecordingType(ref recordingTypeFilter,3, false);
						checkRecordingType(ref recordingTypeFilter,5, false);
						checkRecordingType(ref recordingTypeFilter,4, false);
						checkRecordingType(ref recordingTypeFilter,6, false);
						break;
					case "completed":
						checkRecordingType(ref recordingTypeFilter,0, false);
						checkRecordingType(ref recordingTypeFilter,1, false);
						checkRecordingType(ref recordingTypeFilter,2, true);
						checkRecordingType(ref recordingTypeFilter,3, false);
						checkRecordingType(ref recordingTypeFilter,5, false);
						checkRecordingType(ref recordingTypeFilter,4, false);
						checkRecordingType(ref recordingTypeFilter,6, false);
						break;
					case "failed":
						checkRecordingType(ref recordingTypeFilter,0, false);
						checkRecordingType(ref recordingTypeFilter,1, false);
						checkRecordingType(ref recordingTypeFilter,2, false);
						checkRecordingType(ref recordingTypeFilter,3, true);
						checkRecordingType(ref recordingTypeFilter,5, false);
						checkRecordingType(ref recordingTypeFilter,4, false);
						checkRecordingType(ref recordingTypeFilter,6, false);
						break;
					case "conflict":
						checkRecordingType(ref recordingTypeFilter,0, false);
						checkRecordingType(ref recordingTypeFilter,1, false);
						checkRecordingType(ref recordingTypeFilter,2, false);
						checkRecordingType(ref recordingTypeFilter,3, false);
						checkRecordingType(ref recordingTypeFilter,5, true);
						checkRecordingType(ref recordingTypeFilter,4, false);
						checkRecordingType(ref recordingTypeFilter,6, false);
						break;
					case "season":
						checkRecordingType(ref recordingTypeFilter,0, false);
						checkRecordingType(ref recordingTypeFilter,1, false);
						checkRecordingType(ref recordingTypeFilter,2, false);
						checkRecordingType(ref recordingTypeFilter,3, false);
						checkRecordingType(ref recordingTypeFilter,5, false);
						checkRecordingType(ref recordingTypeFilter,4, true);
						checkRecordingType(ref recordingTypeFilter,6, false);
						break;
					case "deleted":
						checkRecordingType(ref recordingTypeFilter,0, false);
						checkRecordingType(ref recordingTypeFilter,1, false);
						checkRecordingType(ref recordingTypeFilter,2, false);
						checkRecordingType(ref recordingTypeFilter,3, false);
						checkRecordingType(ref recordingTypeFilter,5, false);
						checkRecordingType(ref recordingTypeFilter,4, false);
						checkRecordingType(ref recordingTypeFilter,6, true);
						break;
					// An unknown filter name leaves the mask unchanged and makes the call behave
					// as unfiltered.
					default:
						filter = false;
						break;					
						
				}

			}

			rtnValue = genRSSInfo(UseLocalFileLink, RSSStoreLocaction, UseWAN, LocalIP);

			return rtnValue;

		}

		/// <summary>
		/// IP and ENCL_URI must be set before processRecordings runs, because setRSSChannel and
		/// each item's links are built from them.
		/// </summary>
		private string genRSSInfo(bool UseLocalFileLink, string RSSStoreLocaction, bool UseWAN, string LocalIP) 
		{

			string rssChannel = string.Empty;
			string itemInfo = string.Empty;

			IP = null;
			ENCL_URI = null;
			
			// With UseWAN the public address is fetched; any failure in that lookup falls back to
			// the local address on port 7647.
			if (UseWAN) {
				
				try
				{
					IP = getIP();
					if (enclPort != null) {
						string prefixstr = IP.Substring(0, IP.LastIndexOf(":")) ;
						if (prefixstr.Length > 4) {
							ENCL_URI = prefixstr + ":" + enclPort + "/" + HttpUtility.UrlEncode(enclDir) + "/";
						} else {
							ENCL_URI = IP + ":" + enclPort + "/" + HttpUtility.UrlEncode(enclDir) + "/";
						}
					}
				}
				catch
				{
					IP = "http://localhost:7647";
					if (enclPort != null) {
						string prefixstr = IP.Substring(0, IP.LastIndexOf(":")) ;
						if (prefixstr.Length > 4) {
							ENCL_URI = prefixstr + ":" + enclPort + "/" + HttpUtility.UrlEncode(enclDir) + "/";
						} else {
							ENCL_URI = IP + ":" + enclPort + "/" + HttpUtility.UrlEncode(enclDir) + "/";
						}
					}
				}
			}
			else
			{
				if (LocalIP != null && LocalIP != "http://000.000.000.000:7647") 
				{
					IP = LocalIP;
					if (enclPort != null) {
						string prefixstr = IP.Substring(0, IP.LastIndexOf(":")) ;
						if (prefixstr.Length > 4) {
							ENCL_URI = prefixstr + ":" + enclPort + "/" + HttpUtility.UrlEncode(enclDir) + "/";
						} else {
							ENCL_URI = IP + ":" + enclPort + "/" + HttpUtility.UrlEncode(enclDir) + "/";
						}
					}
				}
				else
				{
					IP = "http://localhost:7647";
					if (enclPort != null) {
						string prefixstr = IP.Substring(0, IP.LastIndexOf(":")) ;
						if (prefixstr.Length > 4) {
							ENCL_URI = prefixstr + ":" + enclPort + "/" + HttpUtility.UrlEncode(enclDir) + "/";
						} else {
							ENCL_URI = IP + ":" + enclPort + "/" + HttpUtility.UrlEncode(enclDir) + "/";
						}
					}
				}
			}

			// Fills rss with the last feed built and rssArray with the earlier ones; with a
			// filter, only one status passes, so at most one feed is produced.
			processRecordings(UseLocalFileLink, ref rssChannel, ref itemInfo);


			if (filter) 
			{
				if (rss != null)
				{
					Rss.RssChannel channel = rss.Channels[0];
					// When saving to a file the method falls through to return null; only the
					// branch below returns the XML text.
					if (genFile)
					{
						SaveToFile(rss, RSSStoreLocaction, channel.Title);
					}
					else
					{
						// The feed library writes to a path, so the XML goes to a uniquely named
						// file in the install directory, is read back and then deleted.
						string sFile = Path.Combine(GetInstallDir(), "rss" + Guid.NewGuid().ToString("N") + ".xml");
						rss.Write(sFile);
						FileStream fsReadXML = new FileStream(sFile,System.IO.FileMode.Open);
						StreamReader sXMLRead = new StreamReader(fsReadXML);
						string sXMLFile = string.Empty;
						sXMLFile = sXMLRead.ReadToEnd();
						sXMLRead.Close();
						fsReadXML.Close();
						File.Delete(sFile);
						return sXMLFile;
					}
				}
				else
				{
					//no rss feeds created give a default.
					setRSSChannel("No Feeds Available For: " + feedFilter, "Nothing to view.");
					// The placeholder item keeps the returned feed valid when no recording matched
					// the filter.
					Rss.RssItem item = new RssItem();
					item.Description = "No items found.";
					RssGuid itemGuid = new RssGuid();
					itemGuid.PermaLink = false;
					itemGuid.Name = Guid.NewGuid().ToString().Replace("-", string.Empty).Substring(0,10);
					item.Guid = itemGuid;
					item.PubDate = System.DateTime.Now;
					rss_channel.Items.Add(item);
					string sFile = Path.Combine(GetInstallDir(), "rss" + Guid.NewGuid().ToString("N") + ".xml");
					rss.Write(sFile);
					FileStream fsReadXML = new FileStream(sFile,System.IO.FileMode.Open);
					StreamReader sXMLRead = new StreamReader(fsReadXML);
					string sXMLFile = string.Empty;
					sXMLFile = sXMLRead.ReadToEnd();
					sXMLRead.Close();
					fsReadXML.Close();
					File.Delete(sFile);
					return sXMLFile;
				}

			}
			else
			{
				// The last feed is still only in rss, since setRSSChannel pushes a feed into
				// rssArray only when the next one starts.
				if (rss != null)
					rssArray.Add(rss);
				foreach(Rss.RssFeed rssItem in rssArray)
				{
					Rss.RssChannel channel = rssItem.Channels[0];
					// Each feed's file is named after its channel title, e.g.
					// "Completed_Recordings.xml".
					SaveToFile(rssItem, RSSStoreLocaction, channel.Title);		
				}
			}

			return null;

		}

		/// <summary>
		/// Loads the settings XML once per web session and keeps it in the session; outside a
		/// request the session access throws and the catch loads the file fresh on every call
		/// without caching.
		/// </summary>
		public static System.Xml.XmlDocument Config
		{
			get
			{
				try
				{
					if (HttpContext.Current.Session["config"] == null)
					{
						string file = Path.Combine(GetInstallDir(), "config.xml");
						// When config.xml is missing from the install directory, a fixed copy
						// under c:\temp is tried; if neither exists only an error is logged and
						// Load then fails on the missing file.
						if (!File.Exists(file)) {
							if (File.Exists(@"c:\temp\config-master.dont-edit-me.xml")) {
								file = @"c:\temp\config-master.dont-edit-me.xml";
							} else {
								Logger.Error("Error finding config.xml");
							}
						}
						System.Xml.XmlDocument config = new System.Xml.XmlDocument();
						// A null resolver stops the document from fetching external DTDs or
						// entities while loading.
						config.XmlResolver = null;
						config.Load(file);
						HttpContext.Current.Session["config"] = config;
					}
					return (XmlDocument) HttpContext.Current.Session["config"];
				}
				catch
				{
					string file = Path.Combine(GetInstallDir(), "config.xml");
					if (!File.Exists(file)) {
						if (File.Exists(@"c:\temp\config-master.dont-edit-me.xml")) {
							file = @"c:\temp\config-master.dont-edit-me.xml";
						} else {
							Logger.Error("Error finding config.xml");
						}
					}
					System.Xml.XmlDocument config = new System.Xml.XmlDocument();
					config.XmlResolver = null;
					config.Load(file);
					return config;
				}
			}
		}

		#region private methods
		/// <summary>
		/// Two passes: the first caches every channel referenced by the schedule, the second, after
		/// sorting, turns each recording that passes the status mask into an RSS item.
		/// </summary>
		private void processRecordings(bool UseLocalFileLink, ref string rssChannel, ref string itemInfo)
		{

			// Stored in a field so the sorted list stays available after the loop.
			myScheduledRecordings = scheduleHelper.LoadRecordingSchedule();
			
			foreach (object oSchedRec in myScheduledRecordings)
			{
				ScheduledRecording schedRec = (ScheduledRecording) oSchedRec;
				
				Int32 channelOID = schedRec.getChannelOID();
				if (!channelCache.Contains(channelOID))
				{
					channel = scheduleHelper.GetChannelByOID(channelOID);
					channelCache.Add(channelOID, channel);
				}						
			}
			
			// Sort order is status, then channel number, then start time, then title; status comes
			// first so each status forms one run and therefore one feed.
			string sAttr = "status,channel,datetime,title";
			
			ArrayList sortParams = new ArrayList(sAttr.Split(','));
						
			// Only an ArrayList is sorted; any other IList is used in the order it was loaded.
			if (myScheduledRecordings is ArrayList)
				((ArrayList) myScheduledRecordings).Sort(new RecordingComparer(sortParams, channelCache));

			// Started empty on every call; earlier feeds are pushed into it by setRSSChannel.
			rssArray = new ArrayList();

			foreach (object oSchedRec in myScheduledRecordings)
			{
				
				ScheduledRecording schedRec = (ScheduledRecording) oSchedRec;
				// Turns status n into bit n of the mask: status 2 gives 4, which 65471 allows,
				// while status 6 gives 64 and 65471 & 64 is 0, so it is skipped.
				int recStatus = (int) Math.Pow(2,schedRec.getRecordingStatus());
				
				// get recording status from recording status bar
				if ( (recordingTypeFilter & recStatus) == 0)
					continue;

				String quality;
				switch (schedRec.getQualitySetting())
				{
					case 2:
						quality = "Low";
						break;
					case 1:
						quality = "Medium";
						break;
					case 0:
						quality = "High";
						break;
					case 3:
						quality = "Custom 1";
						break;
					case 4:
						quality = "Custom 2";
						break;
					case 5:
						quality = "LiveTV";
						break;
					default:
						quality = string.Empty;
						break;
				}			
				
				
				Programme programme = schedRec.getProgramme();

				// Read from the cache filled in the first pass; a channel lookup that returned
				// null stays null and the channel line is left out.
				channel = (Channel) channelCache[schedRec.getChannelOID()];
				Boolean completeRec = false;
				// Assigning itemInfo here clears the previous item's text; a new feed is started
				// only when the status differs from the one tracked in rssChannel, which works
				// because the list is sorted by status.
				switch (schedRec.getRecordingStatus())
				{
					case 0:
						if (rssChannel != "Pend")
						{
							setRSSChannel("Pending_Recordings","Programmes set to record.");
							rssChannel = "Pend";
						}			
						itemInfo = "Recording Type: Pending <br>";
						break;
					case 1:
						if (rssChannel != "InProg")
						{
							setRSSChannel("In-Progress_Recordings","Programmes currently recording.");
							rssChannel = "InProg";
						}
						itemInfo = "Recording Type: In-Progress <br>";
						break;
					case 2:
						if (rssChannel != "Completed")
						{
							setRSSChannel("Completed_Recordings","Programmes that are recorded.");
							rssChannel = "Completed";
						}	
						itemInfo = "Recording Type: Completed <br>";
						completeRec = true;
						break;
					case 3:
						if (rssChannel != "Failed")
						{
							setRSSChannel("Failed_Recordings","Programmes that failed to record.");
							rssChannel = "Failed";
						}
						itemInfo = "Recording Type: Failed <br>";
						break;
					case 5:
						if (rssChannel != "Conflict")
						{
							setRSSChannel("Conflict_Recordings","Programmes scheduled to record but have a scheduling conflict.");
							rssChannel = "Conflict";
						}	
						itemInfo = "Recording Type: Conflict <br>";
						break;
					case 4:
						if (rssChannel != "Season")
						{
							setRSSChannel("Season_Recordings","Programmes scheduled to record for the season.");
							rssChannel = "Season";
						}	
						itemInfo = "Recording Type: Season <br>";
						break;
					case 6:
						if (rssChannel != "Deleted")
						{
							setRSSChannel("Deleted_Recordings","Programmes that have been deleted.");
							rssChannel = "Deleted";
						}	
						itemInfo = "Recording Type: Deleted <br>";
						break;
					default:
						if (rssChannel != "Unknown")
						{
							setRSSChannel("Unknown_Status_Recordings","Programmes with an unknown type of recording status.");
							rssChannel = "Unknown";
						}
						itemInfo = "Recording Type: Unknown <br>";
						break;
				}
				
				string recordedDate = null;
				string recordedDateOnly = null;
				string recordedTimeSpan = null;

				
				// Only one-off recordings (type 0) set recordedDate, which later becomes the
				// item's publication date; repeating types show a schedule label instead of a
				// date.
				switch (schedRec.getRecordingType())
				{
					case 0:
						recordedDate = schedRec.getStartTime().ToLongDateString() + " " + schedRec.getStartTime().ToLongTimeString();
						recordedDateOnly = schedRec.getStartTime().ToLongDateString();
						recordedTimeSpan = schedRec.getStartTime().ToShortTimeString() + " - " + schedRec.getEndTime().ToShortTimeString();
						break;
					case 1:
						recordedDateOnly = "Daily";
						recordedTimeSpan = schedRec.getStartTime().ToShortTimeString() + " - " + schedRec.getEndTime().ToShortTimeString();
						break;
					case 3:
						recordedDateOnly = "Week Days";
						recordedTimeSpan = schedRec.getStartTime().ToShortTimeString() + " - " + schedRec.getEndTime().ToShortTimeString();
						break;
					case 4:
						recordedDateOnly = "Weekend Days";
						recordedTimeSpan = schedRec.getStartTime().ToShortTimeString() + " - " + schedRec.getEndTime().ToShortTimeString();
						break;
					case 2:
						recordedDateOnly = "Weekly: " + schedRec.getStartTime().DayOfWeek;
						recordedTimeSpan = schedRec.getStartTime().ToShortTimeString() + " - " + schedRec.getEndTime().ToShortTimeString();
						break;
					case 5:
						recordedDateOnly = "Season";
						if (schedRec.getStartTime().Year != 2001) 
							recordedTimeSpan = schedRec.getStartTime().ToShortTimeString() + " - " + schedRec.getEndTime().ToShortTimeString();
						break;						
				}
				// Recording types not handled above leave both values null, so these lines show
				// empty values.
				itemInfo = itemInfo + "Recorded Date: " + recordedDateOnly + " <br>";
				itemInfo = itemInfo + "Recorded Time: " + recordedTimeSpan + " <br>";
				
				if (channel != null)
				{
					string channelName = channel.getName();

					// Drops a leading channel number and one separator character from the name:
					// number 5 and name "5 News" give "News", and a name of just "5" becomes
					// empty.
					if (channelName.StartsWith(channel.getChannelNumber().ToString())) 
					{
						if (channelName != channel.getChannelNumber().ToString()) {
							channelName = channelName.Substring(channel.getChannelNumber().ToString().Length +1);
						} else {
							channelName = "";
						}
					}
					
					itemInfo = itemInfo + "Recorded Channel: " + channel.getChannelNumber() + " " + channelName + " <br>";

				}

                string backslash = "\\";
                string forwardslash = "/";


                Rss.RssItem item = new RssItem();

				if(completeRec) 
				{
					if (schedRec.getFileName() != null)
					{
						if (UseLocalFileLink)
						{
							// Backslashes are turned into forward slashes so the Windows path
							// forms a file URI.
							Uri locationURI = new Uri("file://" + schedRec.getFileName().Replace(backslash, forwardslash));
							item.Link = locationURI;
						} 
						else 
						{
							// The record OID is passed through Serialize so the download page gets
							// it in the MAC-protected, URL-adjusted form.
							Uri locationURI = new Uri(IP + "/gbpvr/public/download.aspx?rid=" + Serialize(schedRec.getOID()) + "&mode=1");
							item.Link = locationURI;
						}			
						if (enclPort != null) {
							Rss.RssEnclosure enclosure = new RssEnclosure();
							// convert filename to http request version
							string httpEncl = schedRec.getFileName().Replace(Config.SelectSingleNode("/settings/RecordingsDirectory").InnerText , "").Replace(backslash, forwardslash);
							// The leading slash left after removing the recordings directory is
							// dropped: with directory "D:\Rec", "D:\Rec\Show\ep 1.mpg" becomes
							// "Show/ep 1.mpg", is encoded as "Show%2fep+1.mpg", and ends as
							// "Show/ep%201.mpg".
							httpEncl = httpEncl.Substring(1, httpEncl.Length-1 );
							httpEncl = HttpUtility.UrlEncode(httpEncl);
							httpEncl = httpEncl.Replace("%2f", "/");
							httpEncl = httpEncl.Replace("+", "%20");

							Uri enclURI = new Uri(ENCL_URI + httpEncl);
							enclosure.Url = enclURI;
							enclosure.Type = "video/mpeg-2";
							// The file is opened only to read its size for the enclosure length;
							// if it cannot be opened the error is logged and the item has no
							// enclosure.
							try {
								FileStream fs = new FileStream( schedRec.getFileName(), System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
								enclosure.Length = Convert.ToDouble(fs.Length);
								item.Enclosure = enclosure;
								fs.Close(); 
								fs.Dispose();
								item.Enclosure = enclosure;
							} catch(Exception e) 
							{
								Logger.Error("Error in determining enclosure length = " + e);
							}
						}
					}
					// The VLC link is added only when GetVLCDir found a VLC install; the play and
					// download links are always added for completed recordings.
					itemInfo = itemInfo + "<br><br> Direct Access Links: <br>";
					if (GetVLCDir())
					{
						itemInfo = itemInfo + "<a href=\"" + IP + "/gbpvr/public/Player.aspx?rid=" + schedRec.getOID() + "&type=mr\" ><span>VLC Stream</span></a> (If configured in GBPVR EWA)<br>";
					}
					itemInfo = itemInfo + "<a href=\"" + IP + "/gbpvr/public/download.ashx/" + schedRec.getOID() + ",0\" ><span>Play File</span></a><br>";
					itemInfo = itemInfo + "<a href=\"" + IP + "/gbpvr/public/download.aspx?rid=" + Serialize(schedRec.getOID()) + "&mode=1\" ><span>Download File</span></a><br><br>";
				}

				if (programme != null)
				{
					itemInfo = itemInfo + "Show Description: <br>";
					itemInfo = itemInfo + programme.getDescription();
					
					item.Title = programme.getTitle();
					
					if (programme.getSubTitle() != null) 
					{
						// The subtitle goes in front of the text built so far, so it appears first
						// in the description.
						itemInfo = "Subtitle: " + programme.getSubTitle() + "<br>" + itemInfo;
					}
				}
				else
				{
					// Without programme data the file name is the title, which is null when the
					// recording has no file.
					item.Title = schedRec.getFileName();
				}
				
				item.Description = itemInfo;
				RssGuid itemGuid = new RssGuid();
				itemGuid.PermaLink = false;
				// Ten random hex characters marked non-permalink, so an item gets a different guid
				// each time the feed is generated.
				itemGuid.Name = Guid.NewGuid().ToString().Replace("-", string.Empty).Substring(0,10);
				item.Guid = itemGuid;

				// Round-trips the long date and time string built above, so it parses back under
				// the same culture settings that formatted it.
				if (recordedDate != null) 
				{
					item.PubDate = Convert.ToDateTime(recordedDate);
				}
				else
				{
					item.PubDate = System.DateTime.Now;
				}

				rss_channel.Items.Add(item);

			}

		}

		/// <summary>
		/// Closes the current feed by pushing it into rssArray (except on the first call) and
		/// starts a new feed with one channel; callers add items through rss_channel.
		/// </summary>
		private Rss.RssChannel setRSSChannel(string rssTitle, string Description)
		{
			if (arrayIdx >= 0) 
			{
				rssArray.Add(rss);
			}
			
			arrayIdx ++;
	
			rss = new RssFeed();

			rss_channel = new RssChannel();
				
			rss.Channels.Add(rss_channel);

			rss_channel.Title = rssTitle; 

			// Uses IP, so the base address must be chosen before the first feed is started.
			Uri channelURI = new Uri(IP + "/gbpvr/public/rss.aspx");	
			rss_channel.Link = channelURI;

			rss_channel.Description = Description;
			rss_channel.Generator = "Rss.Net"; 
			rss_channel.Language = "en";
			rss_channel.Copyright = " 2007 solridor and others";
			rss_channel.PubDate = System.DateTime.Now;
			rss_channel.LastBuildDate = System.DateTime.Now;
			
			return rss_channel;

		}

		private void SaveToFile(Rss.RssFeed rssfeed, string fileLocation, string fileName)
		{
			Logger.Verbose("RSS Feed: SaveToFile()");

			if (fileLocation == null || fileLocation == "") {
				// With no location given, feeds go to the web\public folder under the install
				// directory; the backslashes in that relative part become the platform separator.
				rssfeed.Write(Path.Combine(GetInstallDir(), ("web\\public\\" + fileName + ".xml").Replace('\\', Path.DirectorySeparatorChar)));
			} else {
				rssfeed.Write(Path.Combine(fileLocation, fileName + ".xml"));	
			}
		}
		
		#endregion

		#region Registry
		/// <summary>
		/// Reads the install path once and keeps it in a static field; the built-in default stays
		/// if the registry key or value is missing or reading it throws.
		/// </summary>
		private static string GetInstallDir()
		{
			if (installDirectory != string.Empty)
			{
				return installDirectory;
			}
			else
			{
				//Default directory
				installDirectory = @"c:\program files\solridor\gbpvr\";
				try
				{
					// If the key is missing, OpenSubKey returns null, the call below throws, and
					// the catch logs it while keeping the default.
					using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\solridor\"))
					{
						string directory = (string) regKey.GetValue(@"GBPVR InstallDir");

						if (null != directory)
						{
							installDirectory = directory;
						}
					}

				}
				catch (Exception err)
				{
					Logger.Error("Error reading install location from registry: " + err);
				}
				return installDirectory;
			}
		}

		/// <summary>
		/// Reports whether VLC's install directory is in the registry; the answer is cached in
		/// vlcDirectory, with "not found" standing for a failed lookup so the registry is read once
		/// per instance.
		/// </summary>
		private bool GetVLCDir()
		{
			if (vlcDirectory != string.Empty)
			{
				if (vlcDirectory == "not found")
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			else
			{	
				try
				{
					using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\videolan\vlc\"))
					{
						string directory = (string) regKey.GetValue(@"InstallDir");

						if (null != directory)
						{
							vlcDirectory = directory;
						}
						else
						{
							vlcDirectory = "not found";
						}
					}

				}
				catch (Exception err)
				{
					Logger.Error("Error reading install location from registry: " + err);
					vlcDirectory = "not found";
				}
				if (vlcDirectory != string.Empty)
				{
					if (vlcDirectory == "not found")
					{
						return false;
					}
					else
					{
						return true;
					}
				}
				else
					return false;
				
			}
		}
		#endregion

		/// <summary>
		/// Sets or clears bit "value" in the mask; clearing masks with 65535 minus the bit, so bits
		/// above 15 are cleared too.
		/// </summary>
		private void checkRecordingType(ref int recordingTypeFilter, int value, bool Selected)
		{
			// Value 4 gives 16: selecting ORs 16 in, deselecting ANDs with 65519.
			int valueRec = (int) Math.Pow(2,value);
			
			if (Selected == true)
			{
				recordingTypeFilter = recordingTypeFilter | valueRec;
			}
			else
			{
				recordingTypeFilter = recordingTypeFilter & (65535 - valueRec);
			}
		}

		/// <summary>
		/// Downloads a public web page into a temporary file, reads it and deletes it, then cuts
		/// the address out of the HTML; the result has no port.
		/// </summary>
		private string getIP()
		{

			//To get the system's public ip address.

			WebClient webClient = new WebClient();
			string temp = Path.Combine(GetInstallDir(), @"web\public\ipaddress.txt");
			webClient.DownloadFile("http://www.whatismyip.com/", temp);
			FileStream fsReadXML = new FileStream(temp,System.IO.FileMode.Open);
			StreamReader sr = new StreamReader(fsReadXML);
			string sIP = sr.ReadToEnd();
			sr.Close(); 
			fsReadXML.Close();
			File.Delete(temp);
			// The address is taken from 15 characters after the start of the "<h1>Your IP" marker
			// up to the next closing tag; stray tag letters and spaces are then trimmed from its
			// end.
			int iStartPos = sIP.IndexOf("<h1>Your IP");
			int iEndPos = sIP.IndexOf("</", iStartPos);
			string sIPAddress = sIP.Substring(iStartPos+15, iEndPos-iStartPos-15);
			string sTrimIP = sIPAddress.TrimEnd("<>brh1 ".ToCharArray());

			return "http://" + sTrimIP.Trim();

		}

		#region Encryption...Serialisation Support
		/// <summary>
		/// Serialises the value with ASP.NET's LosFormatter with MAC enabled, then makes the base64
		/// text fit a query string by replacing "+", "/" and "=" with "-", "_" and "*".
		/// </summary>
		private static string Serialize(Object value)
		{
			LosFormatter formatter = new LosFormatter(true, macKeyModifier);
			MemoryStream output = new MemoryStream();
			formatter.Serialize(output, value);
			return Encoding.ASCII.GetString(output.ToArray()).Replace("+", "-").Replace("/", "_").Replace("=", "*");
		}
		#endregion
		
		#region private vars

		/// <summary>
		/// Feed-building state shared by processRecordings, setRSSChannel and genRSSInfo: channel
		/// is the current recording's channel, rss and rss_channel the feed being filled, and
		/// rssArray the finished ones.
		/// </summary>
		private IList				myScheduledRecordings;
		private Channel				channel;
		private Rss.RssChannel		rss_channel;
		private ArrayList			rssArray;
		private Rss.RssFeed			rss;
		/// <summary>
		/// Base URL for channel links and item links, chosen at the start of genRSSInfo.
		/// </summary>
		private string				IP = null;


		#endregion


	}

    /// <summary>
    /// Sorts scheduled recordings by a list of keys, each optionally ending in " desc" to reverse
    /// it.
    /// </summary>
    class RecordingComparer : IComparer
    {
        private IList sortKeys;
        private Hashtable channelCache;

        public RecordingComparer(IList SortKeys, Hashtable ChannelCache)
        {
            sortKeys = SortKeys;
            channelCache = ChannelCache;
        }

        /// <summary>
        /// Each key returns one comparable type for every recording (text for status and title,
        /// ticks for datetime), so values of the same key compare directly.
        /// </summary>
        private IComparable getRecordingValue(object obj, string key)
        {

            ScheduledRecording schedRec = (ScheduledRecording) obj;
			
			switch (key)
			{
				// Statuses are compared by these labels, so the order is Available, Conflict,
				// Deleted, Failed, In Progress, NONE!!, Pending, Reoccurring rather than by status
				// number.
				case "status":
					switch (schedRec.getRecordingStatus())
					{
						case 0:
							return "Pending";
						case 1:
							return "In Progress";
						case 2:
							return "Available";
						case 3:
							return "Failed";
						case 5:
							return "Conflict";
						case 4:
							return "Reoccurring";
						case 6:
							return "Deleted";		
						default:
							return "NONE!!";
					}
				// One-off recordings sort by full start time; repeating ones by time of day only,
				// so a daily 08:00 recording sorts before a daily 20:00 one whatever their start
				// dates.
				case "datetime":
					if (schedRec.getRecordingType() == 0) 
					{
						return schedRec.getStartTime().Ticks;
					}
					else
					{
						return schedRec.getStartTime().TimeOfDay.Ticks;
					}
				case "channel":
					Channel channel = (Channel) channelCache[schedRec.getChannelOID()];
					if (channel != null)
					{
						return channel.getChannelNumber();
					}
					else
					{
						return 0;
					}
				// One-off recordings sort by title and subtitle, or "Manual Recording" when there
				// is no programme; repeating ones sort by file name.
				case "title":
					Programme programme = schedRec.getProgramme();
					if (schedRec.getRecordingType() == 0) 
 					{
 						if (programme == null) return "Manual Recording";
 						if (programme.getSubTitle() != null && programme.getSubTitle().Length > 0)
 							return programme.getTitle() + ": " + programme.getSubTitle();
 						else
 							return programme.getTitle();
 					}
 					else
 						return schedRec.getFileName();

			default:
					return string.Empty;
			}

        }

		/// <summary>
		/// Compares key by key and returns at the first difference; 0 only when every key is equal.
		/// </summary>
		public int Compare(object x, object y)
		{
			for (int i=0; i< sortKeys.Count; i++) 
			{
				string sortKey = sortKeys[i].ToString();
				int direction = 1;
				// Strips the five-character " desc" suffix to get the key name and flips the sign
				// of its result.
				if (sortKey.EndsWith(" desc")) 
				{
					sortKey = sortKey.Substring(0, sortKey.Length - 5);
					direction = -1;
				}
			
				int result = getRecordingValue(x,sortKey).CompareTo(getRecordingValue(y,sortKey));
				if (result != 0) return result * direction;
			}
			return 0;
		}
	}
}
