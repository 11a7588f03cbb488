/*
 * Wraps native Windows and device calls in small managed classes, and declares the enums that
 * choose recording sources, recording formats and stream types. The ring buffer helper does the
 * most work. LookupRingBuffer builds an instance with both handles set to the -1 sentinel, calls
 * Initialize, and keeps the instance only if a control block was mapped and its magic value passes
 * the check. Read then copies bytes out of the shared circular buffer while holding the shared
 * mutex. The Dispose methods suppress finalization and then hand off to Cleanup.
 */
using System;

namespace NativeUtilities
{
    public partial class FilterSettingsHelper
    {
        public FilterSettingsHelper() { }

        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }

    public partial class GO7007Recorder
    {
        private string cardType;
        private unsafe IFilterGraph2* pGB;

        private bool useStreamingEngine;
        private bool requiresRouting;

        private bool requiresTuner;

        /// <summary>
        /// Starts with no filter graph and with routing required; the other flags keep their
        /// default false.
        /// </summary>
        public unsafe GO7007Recorder() { this.pGB = null; this.requiresRouting = true; }

        /// <summary>
        /// Forwards every argument to the full StartRecording and passes false for its final
        /// parameter.
        /// </summary>
        public string StartRecording(string cardType, int recordingSource, string videoStandard, int qualitySetting, int board, string filename, int channel, int countryCode, int tuningType, bool useStreamingEngineIfAvailable)
        {
            return StartRecording(cardType, recordingSource, videoStandard, qualitySetting, board, filename, channel, countryCode, tuningType, useStreamingEngineIfAvailable, false);
        }
        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }

    public partial class IR200LHelper
    {
        private int comPort;

        private unsafe HINSTANCE__* deviceDLL;

        private uint carrierFreq;

        private uint bitTime;

        private unsafe command* m_pCommandList;

        /// <summary>
        /// Forwards straight to the native sender with the COM port stored on this instance; the
        /// repeat count and button delay pass through unchanged.
        /// </summary>
        public void SetChannel(string channelNumber, string filename, bool sendEnter, int repeatCount, int buttonDelay, bool prependEnter)
        {
            NativeMethods.SendIR200ChannelNumber(comPort, channelNumber, filename, repeatCount, buttonDelay, sendEnter, prependEnter);
        }

        public uint getCarrierFrequency()
        {
            return carrierFreq;
        }

        public uint getBitTimey()
        {
            return bitTime;
        }

        /// <summary>
        /// Appends a command to a singly linked list held in native memory; each node stores the
        /// link to the next node as a 32-bit value 8 bytes into the node, and zero marks the end.
        /// </summary>
        protected unsafe void AddCommand(command* Command)
        {
            if (m_pCommandList != null)
            {
                command* current = m_pCommandList;
                // Walks to the node whose link is zero; with nodes A then B, the loop stops on B,
                // B's link is set to the new node, and the new node's link is cleared so it
                // becomes the tail.
                while (*(int*)((byte*)current + 8) != 0)
                {
                    current = (command*)*(int*)((byte*)current + 8);
                }

                *(int*)((byte*)current + 8) = (int)Command;
                *(int*)((byte*)Command + 8) = 0;
            }
            else
            {
                // Empty list: the new node becomes the head, and its link is zeroed so the list
                // ends there.
                m_pCommandList = Command;
                *(int*)((byte*)Command + 8) = 0;
            }
        }
        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }

    public class MDBCompactor
    {
        public static void CompactDatabase(string databaseFile) 
        {
        }

        public MDBCompactor()
        {
        }
    }

    public partial class MyBlasterHelper
    {
        public int comPort;

        /// <summary>
        /// -1 means no port has been chosen yet.
        /// </summary>
        public MyBlasterHelper() { comPort = -1; }

        public unsafe void Close()
        {
            NativeMethods.CloseHandle(NativeMethods.myHandle);
        }

        /// <summary>
        /// Marshals the code to an unmanaged ANSI copy, counts bytes up to the terminating zero,
        /// and sends that many bytes through the shared native handle; the terminator is not
        /// counted, so "ABC" sends a length of 3.
        /// </summary>
        public unsafe void SendCode(string code)
        {
            System.IntPtr buffer32 = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(code);
            byte* lpCode = (byte*)buffer32.ToPointer();

            byte* next = lpCode;

            int length;
            for (length = 0; *next++ != '\0'; length += 1)
            {
            }

            NativeMethods.blaster_send(NativeMethods.myHandle, length, lpCode);
            // The unmanaged copy is freed only after blaster_send returns, because lpCode points
            // into it.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer32);
        }
        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }

    public partial class PowerManagementHelper
    {
        private static PowerManagementHelper singleton = null;

        public PowerManagementHelper() { }

        /// <summary>
        /// Creates the instance on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public static PowerManagementHelper getInstance()
        {
            if (singleton == null)
            {
                singleton = new PowerManagementHelper();
            }

            return singleton;
        }

        /// <summary>
        /// Calls SetThreadExecutionState without the continuous flag, so it only resets the system
        /// idle timer and has to be called again periodically.
        /// </summary>
        public void SystemStillInUse()
        {
            NativeMethods.SetThreadExecutionState(EXECUTION_STATE.ES_SYSTEM_REQUIRED);
        }

        public void DisplayStillInUse()
        {
            // Resets the display idle timer first and then the system idle timer, as two separate
            // calls.
            NativeMethods.SetThreadExecutionState(EXECUTION_STATE.ES_DISPLAY_REQUIRED);
            NativeMethods.SetThreadExecutionState(EXECUTION_STATE.ES_SYSTEM_REQUIRED);
        }
        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }

    public partial class RemoteStream
    {
        private unsafe IFilterGraph2* pGB;

        public RemoteStream() { }
        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }

    public partial class RingBufferHelper
    {
        /// <summary>
        /// Points into the mapping opened by Initialize; it is null while nothing is mapped.
        /// </summary>
        private unsafe LIVE_STREAM_CTRL* ringBufferCtrl;
        /// <summary>
        /// (void*)(-1) is the "no handle" value for both handles; the constructor and
        /// ReleaseResources set it.
        /// </summary>
        private unsafe void* hRingMutex;
        private unsafe void* hMappedMemory;

        public unsafe void ReleaseResources()
        {
            // The mapping handle doubles as the "something is open" flag, so once the handles are
            // reset below, a second call does nothing.
            if (hMappedMemory != (void*)(-1))
            {
                NativeMethods.UnmapViewOfFile(ringBufferCtrl);
                NativeMethods.CloseHandle(hMappedMemory);
                NativeMethods.CloseHandle(hRingMutex);

                ringBufferCtrl = null;
                hRingMutex = (void*)(-1);
                hMappedMemory = (void*)(-1);
            }
        }

        public unsafe void LockMutex()
        {
            // Waits up to 10000 ms for the shared mutex; ReleaseMutex must follow once the caller
            // is done.
            NativeMethods.WaitForSingleObject(hRingMutex, 10000);
        }

        public unsafe void ReleaseMutex()
        {
            NativeMethods.ReleaseMutex(hRingMutex);
        }

        /// <summary>
        /// Copies size bytes into bArray, starting at the shared position wPos, and advances wPos,
        /// wrapping at 1000000. The copy and the position update both happen while the mutex is
        /// held.
        /// </summary>
        public unsafe void Read(byte[] bArray, int size)
        {
            NativeMethods.WaitForSingleObject(hRingMutex, 10000);
            int wPos = ringBufferCtrl->wPos;

            // Wrap example: with wPos at 999990 and size 30, toEnd is 10 and fromStart is 20.
            // Bytes 999990 to 999999 fill bArray[0..9], bytes 0 to 19 fill bArray[10..29], and
            // wPos ends at 20.
            if (wPos + size > 1000000)
            {
                int toEnd = 1000000 - wPos;
                int fromStart = size - toEnd;

                for (int j = 0; j < toEnd; j++)
                {
                    bArray[j] = ringBufferCtrl->bStream[j + ringBufferCtrl->wPos];
                }

                for (int k = 0; k < fromStart; k++)
                {
                    bArray[k + toEnd] = ringBufferCtrl->bStream[k];
                }

                ringBufferCtrl->wPos = fromStart;
            }
            else
            {
                for (int i = 0; i < size; i++)
                {
                    bArray[i] = ringBufferCtrl->bStream[i + ringBufferCtrl->wPos];
                }

                // A read that ends exactly at 1000000 takes this branch and leaves wPos at
                // 1000000; the next read then wraps with toEnd equal to 0.
                ringBufferCtrl->wPos = ringBufferCtrl->wPos + size;
            }

            NativeMethods.ReleaseMutex(hRingMutex);
        }

        /// <summary>
        /// Returns a helper only when Initialize mapped a control block whose dwMagic differs from
        /// 0xDEADBEEF; otherwise it releases whatever was opened and returns null, so callers must
        /// check for null.
        /// </summary>
        public static unsafe RingBufferHelper LookupRingBuffer(string fileName)
        {
            RingBufferHelper rbh = new RingBufferHelper();
            rbh.Initialize(fileName);

            if ((rbh.ringBufferCtrl != null) && rbh.ringBufferCtrl->dwMagic != 0xDEADBEEF)
            {
                return rbh;
            }

            rbh.ReleaseResources();
            return null;
        }

        /// <summary>
        /// Private, so instances come only from LookupRingBuffer; it sets the sentinels that
        /// ReleaseResources tests.
        /// </summary>
        private unsafe RingBufferHelper() 
        {
            ringBufferCtrl = null;
            hRingMutex = (void*)(-1);
            hMappedMemory = (void*)(-1);
        }
        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }

    public partial class SetupHelper
    {
        public SetupHelper() { }
        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }

    public partial class USBUIRTHelper
    {
        private static unsafe void* handle;

        /// <summary>
        /// Sets the shared native abortIndicator to 1 and returns at once, without waiting.
        /// </summary>
        public void CancelLearnKey()
        {
            NativeMethods.abortIndicator = 1;
        }
        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }

        /// <summary>
        /// The handle is static, so every USBUIRTHelper instance shares it; it starts as null.
        /// </summary>
        static unsafe USBUIRTHelper()
        {
            handle = null;
        }
    }

    public enum AnalogInputSource : int
    {
        RECORD_SOURCE_COMPONENT = 0,
        RECORD_SOURCE_SVIDEO = 1,
        RECORD_SOURCE_COMPOSITE = 2,
    }

    public enum AudioType : int
    {
        AUDTYPE_NONE = 0,
        AUDTYPE_MPEG1_LAYER2 = 1,
        AUDTYPE_AC3 = 2,
        AUDTYPE_AAC = 3,
        AUDTYPE_AAC_LATM = 4,
    }

    /// <summary>
    /// These values start at 1, unlike the other source enums here, which start at 0.
    /// </summary>
    public enum ConexantRecordSource : int
    {
        RECORD_SOURCE_COMPOSITE1 = 1,
        RECORD_SOURCE_COMPOSITE2 = 2,
        RECORD_SOURCE_COMPOSITE3 = 3,
        RECORD_SOURCE_SVIDEO = 4,
        RECORD_SOURCE_SVIDEO2 = 5,
        RECORD_FORMAT_TUNER = 6,
        RECORD_FORMAT_TUNER_CONSTANT_CHANNEL = 7,
    }

    public enum DeviceType : int
    {
        TYPE_DVBS = 0,
        TYPE_DVBT = 1,
        TYPE_DVBC = 2,
        TYPE_ATSC = 3,
        TYPE_FILE_DVB = 4,
        TYPE_FILE_ATSC = 5,
    }

    public enum GoRecordFormat : int
    {
        GO_RECORD_FORMAT_MPEG1 = 0,
        GO_RECORD_FORMAT_MPEG2 = 1,
        GO_RECORD_FORMAT_MPEG4MS = 2,
        GO_RECORD_FORMAT_MPEG4DIVX = 3,
        GO_RECORD_FORMAT_MPEG4XVID = 4,
    }

    /// <summary>
    /// The last two values carry the GO_RECORD_FORMAT_ prefix but are members of this source enum.
    /// </summary>
    public enum GoRecordSource : int
    {
        GO_RECORD_SOURCE_COMPOSITE = 0,
        GO_RECORD_SOURCE_SVIDEO = 1,
        GO_RECORD_FORMAT_TUNER = 2,
        GO_RECORD_FORMAT_TUNER_CONSTANT_CHANNEL = 3,
    }

    public enum VideoType : int
    {
        VIDTYPE_NONE = 0,
        VIDTYPE_MPEG2 = 1,
        VIDTYPE_H264 = 2,
    }
}
