// Stand-in for RSS.NET (namespace Rss), which NuGet doesn't serve: the feed, channel and item
// members that GBPVR.RSS sets, written out as RSS 2.0.
using System;
using System.Collections;
using System.Text;
using System.Xml;
using GBPVR.RSS;

namespace Rss
{
    public class RssFeed
    {
        public RssChannelCollection Channels = new RssChannelCollection();

        public void Write(string file)
        {
            XmlTextWriter writer = new XmlTextWriter(file, new UTF8Encoding(false));
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("rss");
            writer.WriteAttributeString("version", "2.0");
            foreach (RssChannel channel in Channels)
            {
                writer.WriteStartElement("channel");
                WriteElement(writer, "title", channel.Title);
                WriteElement(writer, "link", channel.Link);
                WriteElement(writer, "description", channel.Description);
                WriteElement(writer, "generator", channel.Generator);
                WriteElement(writer, "language", channel.Language);
                WriteElement(writer, "copyright", channel.Copyright);
                WriteElement(writer, "pubDate", channel.PubDate);
                WriteElement(writer, "lastBuildDate", channel.LastBuildDate);
                foreach (RssItem item in channel.Items)
                {
                    writer.WriteStartElement("item");
                    WriteElement(writer, "title", item.Title);
                    WriteElement(writer, "link", item.Link);
                    WriteElement(writer, "description", item.Description);
                    writer.WriteStartElement("guid");
                    writer.WriteAttributeString("isPermaLink", item.Guid.PermaLink ? "true" : "false");
                    writer.WriteString(item.Guid.Name);
                    writer.WriteEndElement();
                    WriteElement(writer, "pubDate", item.PubDate);
                    if (item.Enclosure != null)
                    {
                        writer.WriteStartElement("enclosure");
                        writer.WriteAttributeString("url", item.Enclosure.Url.AbsoluteUri);
                        writer.WriteAttributeString("length", ((long)item.Enclosure.Length).ToString());
                        writer.WriteAttributeString("type", item.Enclosure.Type);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.Close();
        }

        private static void WriteElement(XmlTextWriter writer, string name, object value)
        {
            if (value is DateTime)
            {
                value = Rfc822DateTime.ToString((DateTime)value);
            }
            if (value is Uri)
            {
                value = ((Uri)value).AbsoluteUri;
            }
            if (value != null)
            {
                writer.WriteElementString(name, value.ToString());
            }
        }
    }

    public class RssChannelCollection : CollectionBase
    {
        public RssChannel this[int index]
        {
            get { return (RssChannel)List[index]; }
        }

        public int Add(RssChannel channel)
        {
            return List.Add(channel);
        }
    }

    public class RssItemCollection : CollectionBase
    {
        public int Add(RssItem item)
        {
            return List.Add(item);
        }
    }

    public class RssChannel
    {
        public string Title;
        public Uri Link;
        public string Description;
        public string Generator;
        public string Language;
        public string Copyright;
        public DateTime PubDate;
        public DateTime LastBuildDate;
        public RssItemCollection Items = new RssItemCollection();
    }

    public class RssItem
    {
        public string Title;
        public Uri Link;
        public string Description;
        public RssGuid Guid;
        public DateTime PubDate;
        public RssEnclosure Enclosure;
    }

    public class RssGuid
    {
        public bool PermaLink;
        public string Name;
    }

    public class RssEnclosure
    {
        public Uri Url;
        public double Length;
        public string Type;
    }
}
