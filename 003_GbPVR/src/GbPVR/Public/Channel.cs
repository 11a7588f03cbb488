/*
 * Holds one channel: an oid, by which IScheduleHelper.GetChannelByOID finds it, a name and a
 * number; only the name, a public field, can change after construction.
 */
namespace GBPVR.Public
{
    public class Channel
    {
        private int oid;
        private int channelNumber;
        public string channelName;

        public Channel(int oid, string channelName, int channelNumber)
        {
            this.oid = oid;
            this.channelName = channelName;
            this.channelNumber = channelNumber;
        }

        public int getOID()
        {
            return oid;
        }

        public string getName()
        {
            return channelName;
        }

        public int getChannelNumber()
        {
            return channelNumber;
        }
    }
}
