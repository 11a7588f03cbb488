using System;

namespace NativeUtilities
{
    public partial class AnalogHDRecorder
    {
        /// <summary>
        /// Deletes the native filter graph once and nulls the pointer, so a second Cleanup or
        /// Dispose finds null and does nothing.
        /// </summary>
        private unsafe void Cleanup()
        {
            if (pGB != null) { NativeMethods.delete(pGB); pGB = null; }
        }
    }

    public partial class BDARecorder
    {
        /// <summary>
        /// Same single-delete rule: the pointer is nulled right after delete, so repeated calls are
        /// harmless.
        /// </summary>
        private unsafe void Cleanup()
        {
            if (pGB != null) { NativeMethods.delete(pGB); pGB = null; }
        }
    }

    public partial class ConexantRecorder
    {
        /// <summary>
        /// Same single-delete rule as the other recorders; a graph never built leaves pGB null and
        /// nothing is deleted.
        /// </summary>
        private unsafe void Cleanup()
        {
            if (pGB != null) { NativeMethods.delete(pGB); pGB = null; }
        }
    }

    public partial class GO7007Recorder
    {
        /// <summary>
        /// Same single-delete rule: delete once, then null.
        /// </summary>
        private unsafe void Cleanup()
        {
            if (pGB != null) { NativeMethods.delete(pGB); pGB = null; }
        }
    }

    public partial class RemoteStream
    {
        /// <summary>
        /// Same single-delete rule: delete once, then null.
        /// </summary>
        private unsafe void Cleanup()
        {
            if (pGB != null) { NativeMethods.delete(pGB); pGB = null; }
        }
    }

    public partial class DirectPreviewHelper
    {
        /// <summary>
        /// pPreview is owned here once ShowLiveTvPreview has built it; nulling it lets a later
        /// ShowLiveTvPreview build a fresh preview.
        /// </summary>
        private unsafe void Cleanup()
        {
            if (pPreview != null) { NativeMethods.delete(pPreview); pPreview = null; }
        }
    }

    public partial class RingBufferHelper
    {
        private void Cleanup()
        {
            ReleaseResources();
        }

        // opens the ring buffer that the live TV writer shares under the recording's file name
        private unsafe void Initialize(string fileName)
        {
            void* mapping = NativeMethods.OpenFileMapping(fileName);
            // If the mapping does not exist yet, every field keeps its old value and no mutex is
            // created.
            if (mapping == null) return;
            hMappedMemory = mapping;
            ringBufferCtrl = (LIVE_STREAM_CTRL*)NativeMethods.MapViewOfFile(mapping);
            // The mutex name is the file name plus "_mutex"; the writing side must use exactly
            // this name for the two to exclude each other.
            hRingMutex = NativeMethods.CreateMutex(fileName + "_mutex");
        }
    }

    // these hold nothing that needs releasing
    public partial class FilterPropertiesHelper { private void Cleanup() { } }
    public partial class FilterSettingsHelper { private void Cleanup() { } }
    public partial class IR200LHelper { private void Cleanup() { } }
    public partial class MyBlasterHelper { private void Cleanup() { } }
    public partial class PowerManagementHelper { private void Cleanup() { } }
    public partial class SetupHelper { private void Cleanup() { } }
    public partial class USBUIRTHelper { private void Cleanup() { } }

    public partial class MediaHelper
    {
        // renderer names: VMR9, VMR9 Custom, VMR7, Overlay, Overlay Custom, XCard, PVR350, EVR
        private unsafe MediaHelper(string renderer)
        {
            // Only "VMR9 Custom" sets customRender; any unlisted name, including plain "VMR9",
            // falls to VMR9 without it.
            switch (renderer)
            {
                case "VMR9 Custom": rendererType = RENDERER_VMR9; customRender = true; break;
                case "VMR7": rendererType = RENDERER_VMR7; break;
                case "Overlay": rendererType = RENDERER_OVERLAY; break;
                case "Overlay Custom": rendererType = RENDERER_OVERLAY_CUSTOM; break;
                case "XCard": rendererType = RENDERER_XCARD; break;
                case "PVR350": rendererType = RENDERER_PVR350; break;
                case "EVR": rendererType = RENDERER_EVR; break;
                default: rendererType = RENDERER_VMR9; break;
            }
            playbackState = PLAYING_NONE;
            osdImageQueue = new System.Collections.Queue();
            directShowHelper = DirectShowHelperBase.create();
        }
    }
}
