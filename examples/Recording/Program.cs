using System;
using System.IO;
using GBPVR.Public;
using NativeUtilities;

namespace RecordingExample
{
    // Does what GB-PVR's recording service does around a recording: keeps the machine awake,
    // starts a DVB-T recording, looks for its live TV ring buffer and stops.
    public class Program
    {
        public static void Main(string[] args)
        {
            string file = Path.Combine(Path.GetTempPath(), "gbpvr-recording.ts");
            PowerManagementHelper.getInstance().SystemStillInUse();

            BDARecorder recorder = new BDARecorder();
            string error = recorder.StartRecording("DVB-T", 0, file, IntPtr.Zero, new ChannelTuning(), 0, 0, 0, 0, false);
            Console.WriteLine(error == "" ? "recording to " + file : "recording failed: " + error);
            Console.WriteLine("tuning: " + recorder.SubmitTuningRequest("506000"));
            Console.WriteLine("live TV ring buffer: " + (RingBufferHelper.LookupRingBuffer(file) == null ? "none" : "found"));
            recorder.Dispose();

            MediaHelper media = MediaHelper.initializeRender("VMR9 Custom");
            Console.WriteLine("VMR9 custom renderer: " + media.isUsingVmr9CustomRenderer() + ", menu images: " + media.wantsMenuImages());
        }
    }
}
