/*
 * Declares recorder and preview classes that hold native DirectShow graph pointers and device
 * settings, plus two plain data holders for program details and program-guide listings. The
 * recorder constructors clear the graph pointer so it starts out empty. The short StartRecording
 * and SubmitTuningRequest overloads forward to longer versions with false as the last argument.
 * DirectPreviewHelper creates its native preview on the first ShowLiveTvPreview call, and its
 * other methods do nothing while no preview exists.
 */
using System;

namespace NativeUtilities
{
    public partial class AnalogHDRecorder
    {
        private unsafe IFilterGraph2* pGB;

        public unsafe AnalogHDRecorder() { this.pGB = null; }

        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }

    /// <summary>
    /// Plain holder for one program's name, number, and video and audio PIDs; the fields are public
    /// and the constructor leaves them unset.
    /// </summary>
    public class ProgramInfo
    {
        public string programName;
        public int programID;
        public int videoPid;
        public int audioPid;

        public ProgramInfo() { }
    }

    /// <summary>
    /// Start time and duration are stored as strings, so nothing here parses or checks them.
    /// </summary>
    public class EpgShowListing
    {
        public int serviceID;
        public string eventID;
        public string title;
        public string description;
        public string startTime;
        public string duration;
        public int genre;

        public EpgShowListing() { }
    }

    public partial class BDARecorder
    {
        private unsafe IBaseFilter* pNetworkProvider;
        private unsafe IBaseFilter* tunerFilter;
        private unsafe ITuningSpace* pTuningSpace;
        private unsafe IFilterGraph2* pGB;
        private unsafe IBDA_SignalStatistics* pSigStats;

        private unsafe IUnknown* pDVRMSRecUnk;

        private DeviceType deviceType;
        private int diseqc;
        private int diseqcMode;
        private bool ac3;
        private bool disableStatusChecks;
        private bool enableMDAPI;

        private int mdInstance;

        private bool gotSequenceHeader;
        private string sequenceKey;

        private unsafe _AMMediaType* videoMediaType;
        private unsafe _AMMediaType* audioMediaType;

        private int serviceID;
        private int pmtPID;
        private int audioPID;
        private int videoPID;
        private int pcrPID;
        private int teletextPID;
        private bool h264VideoStream;

        private int uDvbsPolarization;
        private int specialTuningMode;

        private int lofSwitch;
        private int lnbSwitch;
        private int lnbLOF1;
        private int lnbLOF2;

        private bool forceTSMux;

        private bool parserInitialized;
        private bool recordingTransportStream;
        private bool usingSSMux;
        private bool usingDVRMSMux;

        private bool canShowEncryptedChannels;

        private bool useTwinHanCI;
        private bool useFireDTVCI;
        private bool useTechnoTrendCI;

        private bool enablePsiParser;
        private bool enableDvbSubtitles;

        private bool scanning;
        private bool powered;
        private bool vertical;
        private bool lowBand;

        private string videoPinName;
        private string audioPinName;

        private uint rotID;

        private AudioType currentAudioPinType;

        private VideoType currentVideoPinType;

        private uint technoTrendHandle;

        private string muxFilterName;
        private string currentTransponder;

        private string currentFilename;

        private string cardType;

        /// <summary>
        /// A zero rotID and a null graph are the starting state.
        /// </summary>
        public unsafe BDARecorder() { this.rotID = 0; this.pGB = null; }

        /// <summary>
        /// Forwards all arguments to the full StartRecording and passes false for its final flag.
        /// </summary>
        public string StartRecording(string cardType, int board, string filename, System.IntPtr hwnd, GBPVR.Public.ChannelTuning channelTuning, int lnbLOF1, int lnbSwitch, int lnbLOF2, int diseqc, bool powered)
        {
            return StartRecording(cardType, board, filename, hwnd, channelTuning, lnbLOF1, lnbSwitch, lnbLOF2, diseqc, powered, false);
        }

        public void startEPGListner()
        {
        }

        /// <summary>
        /// Forwards the request with false as the second argument.
        /// </summary>
        public int SubmitTuningRequest(string tuningRequest)
        {
            return SubmitTuningRequest(tuningRequest, false);
        }

        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }

    public partial class ConexantRecorder
    {
        private unsafe IFilterGraph2* pGB;
        private bool tunerRequired;
        private bool blackBirdModel;
        private bool conexantMode;
        private bool needEEPROM;
        private bool initMSP;
        private bool previewViaMPEG2;
        private bool fmRadioPreviewMode;

        private uint rotID;

        private string captureFilterName;
        private string encoderFilterName;
        private string colorConverterFilterName;

        private string cardType;

        private string sourcePreviewVideoFilterName;
        private string sourcePreviewVideoPinName;

        private string sourceAudioFilterName;
        private string sourceAudioPinName;

        private string sourceCaptureVideoFilterName;
        private string sourceCaptureVideoPinName;

        private string sourceVBIFilterName;
        private string sourceVBIPinName;

        private EEPROM eeprom;

        /// <summary>
        /// Starts with no graph, no tuner required, EEPROM access required and a zero rotID; the
        /// other flags stay false.
        /// </summary>
        public unsafe ConexantRecorder() { this.pGB = null; this.tunerRequired = false; this.needEEPROM = true; this.rotID = 0; }
        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }

    public partial class DirectPreviewHelper
    {
        private unsafe DirectPreview* pPreview;
        private unsafe HWND__* ownerWindow;

        private bool usePVR350Playback;

        private int countryCode;
        private int tuningType;
        private int channel;

        /// <summary>
        /// Stores the tuning values for when the preview is created later; no native object is
        /// built here.
        /// </summary>
        public unsafe DirectPreviewHelper(int countryCode, int tuningType, int channel)
        {
            this.pPreview = null;
            this.usePVR350Playback = false;

            this.countryCode = countryCode;
            this.tuningType = tuningType;
            this.channel = channel;
        }

        /// <summary>
        /// Creates the native preview only on the first call; later calls return at once, even when
        /// given a different form.
        /// </summary>
        public unsafe void ShowLiveTvPreview(System.Windows.Forms.Form form)
        {
            if (this.pPreview == null)
            {
                ownerWindow = (HWND__*)form.Handle.ToInt32();
                // Allocates 496 bytes of native memory for the preview object, then runs its
                // native constructor on that memory.
                DirectPreview* directPreview = (DirectPreview*)NativeMethods.@new(496);
                bool constructed = false;
                // The constructed flag makes sure the raw memory is deleted if the native
                // constructor throws. On success, and when the allocation returned null, nothing
                // is freed.
                try
                {
                    if (directPreview != null)
                    {
                        this.pPreview = DirectPreview.ctor(directPreview, form.Handle.ToInt32(), 0, countryCode, tuningType, channel);
                        constructed = true;
                        return;
                    }

                    // Allocation returned null, so pPreview stays null and the other methods keep
                    // doing nothing.
                    this.pPreview = null;
                    constructed = true;
                }
                finally
                {
                    if (!constructed)
                    {
                        NativeMethods.delete(directPreview);
                    }
                }
            }
        }

        /// <summary>
        /// Throws if image is not a Bitmap, because the as cast then yields null; the HBITMAP from
        /// GetHbitmap is passed to the native preview as a 32-bit pointer.
        /// </summary>
        public unsafe void overlayBitmap(System.Drawing.Image image)
        {
            if (pPreview != null)
            {
                System.IntPtr overlay = (image as System.Drawing.Bitmap).GetHbitmap();
                HBITMAP__* pBitmap = (HBITMAP__*)overlay.ToInt32();
                DirectPreview.overlayImage(pPreview, ownerWindow, pBitmap);
            }
        }

        public unsafe void removeOverlay()
        {
            if (this.pPreview != null)
            {
                DirectPreview.removeOverlay(this.pPreview);
            }
        }

        public unsafe void SwitchToChannel(int channel)
        {
            if (this.pPreview != null)
            {
                DirectPreview.switchToChannel(this.pPreview, channel);
            }
        }

        /// <summary>
        /// When usePVR350Playback is set, returns fully transparent white with alpha 0. Otherwise
        /// the native 0x00RRGGBB value is split into red, green and blue with alpha 255.
        /// </summary>
        public unsafe System.Drawing.Color getTransparencyColor()
        {
            if (usePVR350Playback)
            {
                return System.Drawing.Color.FromArgb(0, 255, 255, 255);
            }

            // Used when no preview exists, which gives the color red 0, green 0, blue 1.
            uint color = 0x0001;

            if (this.pPreview != null)
            {
                color = DirectPreview.getTransparencyColor(this.pPreview);
            }

            // Example: 0x00FF8040 gives red 255, green 128 and blue 64; the top byte is dropped.
            return System.Drawing.Color.FromArgb((int)(color >> 16) & 0xff, (int)(color >> 8) & 0xff, (int)color & 0xff);
        }
        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }
}
