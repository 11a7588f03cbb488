// Stand-in for the native halves of the recorders, which build DirectShow graphs for the tuner
// cards: they keep the request in the recorder's fields and create the recording file, empty.
using System;
using System.IO;

namespace NativeUtilities
{
    public partial class BDARecorder
    {
        public unsafe string StartRecording(string cardType, int board, string filename, System.IntPtr hwnd, GBPVR.Public.ChannelTuning channelTuning, int lnbLOF1, int lnbSwitch, int lnbLOF2, int diseqc, bool powered, bool scanning)
        {
            this.cardType = cardType;
            this.lnbLOF1 = lnbLOF1;
            this.lnbSwitch = lnbSwitch;
            this.lnbLOF2 = lnbLOF2;
            this.diseqc = diseqc;
            this.powered = powered;
            this.scanning = scanning;
            try
            {
                File.Create(filename).Close();
            }
            catch (Exception e)
            {
                return e.Message;
            }
            this.currentFilename = filename;
            this.pGB = (IFilterGraph2*)NativeMethods.@new(sizeof(IFilterGraph2));
            return "";
        }

        public int SubmitTuningRequest(string tuningRequest, bool scanning)
        {
            this.currentTransponder = tuningRequest;
            this.scanning = scanning;
            return 0;
        }
    }

    public partial class GO7007Recorder
    {
        public unsafe string StartRecording(string cardType, int recordingSource, string videoStandard, int qualitySetting, int board, string filename, int channel, int countryCode, int tuningType, bool useStreamingEngineIfAvailable, bool previewOnly)
        {
            this.cardType = cardType;
            this.useStreamingEngine = useStreamingEngineIfAvailable;
            this.requiresTuner = recordingSource == (int)GoRecordSource.GO_RECORD_FORMAT_TUNER;
            try
            {
                File.Create(filename).Close();
            }
            catch (Exception e)
            {
                return e.Message;
            }
            this.pGB = (IFilterGraph2*)NativeMethods.@new(sizeof(IFilterGraph2));
            return "";
        }
    }
}
