namespace GBPVR.Public
{
    public class Channel
    {
        private int oid;
        public string channelName;

        public Channel(int oid, string channelName)
        {
            this.oid = oid;
            this.channelName = channelName;
        }

        public int getOID()
        {
            return oid;
        }
    }
}
