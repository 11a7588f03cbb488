// Stand-in for GB-PVR's schedule helper, the client of its recording service and database:
// it keeps the channels and recordings it is given and answers the schedule from them.
using System.Collections;
using GBPVR.Public;

namespace GBPVR.Backend.Common
{
    public class ScheduleHelper : IScheduleHelper
    {
        private static ScheduleHelper instance = new ScheduleHelper();
        private ArrayList recordings = new ArrayList();
        private Hashtable channels = new Hashtable();

        public static ScheduleHelper getInstance()
        {
            return instance;
        }

        public void AddChannel(Channel channel)
        {
            channels[channel.getOID()] = channel;
        }

        public void AddRecording(ScheduledRecording recording)
        {
            recordings.Add(recording);
        }

        public void Clear()
        {
            recordings.Clear();
            channels.Clear();
        }

        public ArrayList LoadRecordingSchedule()
        {
            return new ArrayList(recordings);
        }

        public Channel GetChannelByOID(int oid)
        {
            return (Channel)channels[oid];
        }
    }
}
