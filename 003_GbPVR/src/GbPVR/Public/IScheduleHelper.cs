using System.Collections;

namespace GBPVR.Public
{
    /// <summary>
    /// GB-PVR's recording schedule, as its recording service keeps it.
    /// </summary>
    public interface IScheduleHelper
    {
        // the ScheduledRecording objects of the schedule
        ArrayList LoadRecordingSchedule();
        Channel GetChannelByOID(int oid);
    }
}
