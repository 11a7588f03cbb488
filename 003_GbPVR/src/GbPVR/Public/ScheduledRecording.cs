/*
 * Holds one recording of the schedule as plain values fixed at construction: the programme, start
 * and end times, the file name and three integer codes whose meanings the class summary lists. The
 * recording names its channel only by channelOID, which IScheduleHelper.GetChannelByOID turns into
 * a Channel. Nothing is checked, so codes outside the listed ranges, an end before the start or a
 * null file name are kept as given.
 */
using System;

namespace GBPVR.Public
{
    /// <summary>
    /// A recording in the schedule. Status: 0 pending, 1 in progress, 2 completed, 3 failed,
    /// 4 season, 5 conflict, 6 deleted. Type: 0 once, 1 daily, 2 weekly, 3 week days,
    /// 4 weekend days, 5 season. Quality: 0 high, 1 medium, 2 low, 3 custom 1, 4 custom 2, 5 live TV.
    /// </summary>
    public class ScheduledRecording
    {
        private int oid;
        /// <summary>
        /// Matches a Channel's oid, not its channel number; in the RSS example, oid 2 is channel
        /// number 3.
        /// </summary>
        private int channelOID;
        private int recordingStatus;
        private int recordingType;
        private int qualitySetting;
        private Programme programme;
        private DateTime startTime;
        private DateTime endTime;
        /// <summary>
        /// May be null, a bare name or a full path; the RSS example passes all three.
        /// </summary>
        private string fileName;

        public ScheduledRecording(int oid, int channelOID, int recordingStatus, int recordingType, int qualitySetting,
            Programme programme, DateTime startTime, DateTime endTime, string fileName)
        {
            this.oid = oid;
            this.channelOID = channelOID;
            this.recordingStatus = recordingStatus;
            this.recordingType = recordingType;
            this.qualitySetting = qualitySetting;
            this.programme = programme;
            this.startTime = startTime;
            this.endTime = endTime;
            this.fileName = fileName;
        }

        public int getOID()
        {
            return oid;
        }

        public int getChannelOID()
        {
            return channelOID;
        }

        public int getRecordingStatus()
        {
            return recordingStatus;
        }

        public int getRecordingType()
        {
            return recordingType;
        }

        public int getQualitySetting()
        {
            return qualitySetting;
        }

        public Programme getProgramme()
        {
            return programme;
        }

        public DateTime getStartTime()
        {
            return startTime;
        }

        public DateTime getEndTime()
        {
            return endTime;
        }

        public string getFileName()
        {
            return fileName;
        }
    }
}
