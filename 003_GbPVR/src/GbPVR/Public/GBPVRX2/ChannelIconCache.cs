/*
 * Maps a channel to a logo image from the install directory's media\ChannelLogos folder. The
 * result is remembered per channel OID in a static table that every caller shares. The channel
 * name is stripped of a fixed set of characters, then four extensions are tried in order. If no
 * file is found and the name starts with a positive integer followed by a space, the same search
 * runs again on the name without that number.
 */
using System;
using System.Collections;
using GBPVR.Public;
using System.Drawing;
using System.IO;

namespace GBPVRX2
{
    public class ChannelIconCache
    {
        /// <summary>
        /// Keyed by channel OID. A value may be null, which records that no logo was found.
        /// </summary>
        static Hashtable channelIcons = new Hashtable();


        public static Image GetIcon(Channel channel)
        {
            // A cached null also counts as a hit, so a channel without a logo is never searched on
            // disk again for the life of the process.
            if (channelIcons.ContainsKey(channel.getOID()))
            {
                return (Image)channelIcons[channel.getOID()];
            }
            string channelPic = channel.channelName;

            // Strips these characters from the channel name before it becomes part of a file path.
            channelPic = channelPic.Replace(":", "");
            channelPic = channelPic.Replace("/", "");
            channelPic = channelPic.Replace("?", "");
            channelPic = channelPic.Replace("*", "");
            channelPic = channelPic.Replace("'", "");
            channelPic = channelPic.Replace("%", "");
            channelPic = channelPic.Replace(">", "");
            channelPic = channelPic.Replace("<", "");
            channelPic = channelPic.Replace("|", "");

            channelPic = PluginHelperFactory.getPluginHelper().GetInstallDirectory() + "media\\ChannelLogos\\" + channelPic;
            Image icon = null;

            string[] extensions = { ".png", ".jpg", ".jpeg", ".gif" };

            foreach (string extension in extensions)
            {
                try
                {
                    // Paths are built with backslashes and converted to the platform separator
                    // only where they are used. Load failures are swallowed, so a broken file with
                    // one extension lets the loop try the next extension.
                    if (File.Exists((channelPic + extension).Replace('\\', Path.DirectorySeparatorChar)))
                    {
                        icon = SkinHelper.loadImageFromFile((channelPic + extension).Replace('\\', Path.DirectorySeparatorChar));
                        break;
                    }
                }
                catch (Exception) { }
            }

            if (icon == null)
            {
                // have a look to see if we have a logo with a guide lookup prefix
                // so strip that off and see if the plain version exists
                string channelName = channelPic.Substring(channelPic.LastIndexOf("\\") + 1);
                // Example: "101 BBC One" gives prefix "101", which parses to 101, so "BBC One"
                // with .png, .jpg, .jpeg and .gif is tried next. A non-numeric prefix makes
                // int.Parse throw; the outer catch absorbs it and icon stays null. A prefix of 0
                // is skipped.
                if (channelName.IndexOf(" ") != -1)
                {
                    try
                    {
                        string prefix = channelName.Substring(0, channelName.IndexOf(" "));
                        int prefixValue = int.Parse(prefix);
                        if (prefixValue > 0)
                        {
                            // This is the logo folder part of the path, reused with the unprefixed
                            // name.
                            string path = channelPic.Substring(0, channelPic.LastIndexOf("\\"));
                            channelName = channelName.Substring(channelName.IndexOf(" ") + 1);
                            string plainPic = path + "\\" + channelName;

                            foreach (string extension in extensions)
                            {
                                try
                                {
                                    if (File.Exists((plainPic + extension).Replace('\\', Path.DirectorySeparatorChar)))
                                    {
                                        icon = SkinHelper.loadImageFromFile((plainPic + extension).Replace('\\', Path.DirectorySeparatorChar));
                                        break;
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            // The result is stored whether a logo was found or not. This is the only place the
            // table is written.
            channelIcons[channel.getOID()] = icon;
            return icon;
        }
    }
}
