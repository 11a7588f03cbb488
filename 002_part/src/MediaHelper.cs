/*
 * Exposes one media playback controller that sends DVD, menu-image and overlay requests to a
 * native DirectShow helper, picking the call from the renderer type and playback state fields.
 * Most methods check rendererType first and do nothing for renderers they don't handle. The VMR9
 * paths also require customRender. Presenter calls reach the allocator presenter at a fixed byte
 * offset inside the native helper object: 9152 for VMR9 and EVR, 9156 for the custom overlay
 * renderer. OSD images are queued under a lock for a separate thread.
 */
using System;

namespace NativeUtilities
{
    /// <summary>
    /// Carries a native helper pointer in a managed object; the field is public, and the
    /// constructor leaves it unset.
    /// </summary>
    public class DirectShowHolder
    {
        public unsafe DirectShowHelperBase* directShowHelper;

        public DirectShowHolder() { }
    }

    public partial class MediaHelper
    {
        /// <summary>
        /// Replaced on each initializeRender call; the previous instance is not disposed here.
        /// </summary>
        private static MediaHelper singleton = null;

        private unsafe DirectShowHelperBase* directShowHelper;
        private unsafe DirectShowDVD* directShowDVD;

        private System.Collections.Hashtable directShowExtensionHandler;

        /// <summary>
        /// Renderer codes compared against rendererType; RENDERER_XCARD sends DVD calls to the
        /// DirectShowHelperXCard type instead of the player base.
        /// </summary>
        private const int RENDERER_VMR9 = 0;
        private const int RENDERER_VMR7 = 1;
        private const int RENDERER_OVERLAY = 2;
        private const int RENDERER_XCARD = 3;
        private const int RENDERER_PVR350 = 4;
        private const int RENDERER_EVR = 5;
        private const int RENDERER_OVERLAY_CUSTOM = 6;

        /// <summary>
        /// Playback state codes; the DVD methods act only while playbackState equals PLAYING_DVD.
        /// </summary>
        private const int PLAYING_NONE = 0;
        private const int PLAYING_VIDEO = 1;
        private const int PLAYING_MUSIC = 2;
        private const int PLAYING_DVD = 3;

        private int playbackState;

        private System.Threading.Thread osdThread;

        /// <summary>
        /// Filled by overlayBitmap under a lock on the queue object itself, so any reader has to
        /// lock the same object.
        /// </summary>
        private System.Collections.Queue osdImageQueue;

        private System.Drawing.Bitmap sizedBitmap;

        private int rendererType;
        private bool customRender;
        private bool fullscreenExclusiveMode;

        private bool running;

        private bool hideOverlay;
        private bool canRepaint;

        private bool muted;

        private int lastKnownVolumeSetting;

        private unsafe HWND__* ownerWindow;

        private bool usePVR350Playback;

        private bool pvr350FastMode;
        private int pvr350OffsetX;
        private int pvr350OffsetY;
        private int pvr350VisibleWidth;
        private int pvr350VisibleHeight;

        private int currentVolumneIndex;

        private int osdTransparency;

        private bool liveTVMode;

        private unsafe void* secondardFileHandle;

        private int lastKnowDuration;
        private int lastKnowDurationTimestamp;

        private string mediaFileName;

        /// <summary>
        /// Always builds a new instance for the given renderer name and replaces the stored
        /// singleton with it.
        /// </summary>
        public static MediaHelper initializeRender(string renderer)
        {
            singleton = new MediaHelper(renderer);
            return singleton;
        }

        public unsafe void sendDvdKeystrokePassthrough(int keycode)
        {
            // Keystroke pass-through is sent only for the XCard renderer during DVD playback; any
            // other combination is ignored without error.
            if (this.playbackState == PLAYING_DVD)
            {
                if (this.rendererType == RENDERER_XCARD)
                {
                    DirectShowHelperXCard.dshow_sendKeystrokePassThrough((DirectShowHelperXCard*)this.directShowHelper, keycode);
                }
            }
        }

        public unsafe void sendDvdMouseMove()
        {
            if (this.playbackState == PLAYING_DVD)
            {
                // Mouse events go to the common player base for every renderer except XCard, and
                // only while a DVD is playing.
                if (this.rendererType != RENDERER_XCARD)
                {
                    DirectShowPlayerBase.dshow_DVD_MouseMove((DirectShowPlayerBase*)this.directShowHelper);
                }
            }
        }

        public unsafe void sendDvdMouseClick()
        {
            if (this.playbackState == PLAYING_DVD)
            {
                if (this.rendererType != RENDERER_XCARD)
                {
                    DirectShowPlayerBase.dshow_DVD_MouseClick((DirectShowPlayerBase*)this.directShowHelper);
                }
            }
        }

        /// <summary>
        /// Shorthand that queues the image with the overlay shown.
        /// </summary>
        public void overlayBitmap(System.Drawing.Image image)
        {
            overlayBitmap(image, true);
        }

        // queues the image for the OSD thread; show false hides the overlay
        public void overlayBitmap(System.Drawing.Image image, bool show)
        {
            hideOverlay = !show;
            // The lock covers only the enqueue; hideOverlay is written outside it.
            lock (osdImageQueue)
            {
                osdImageQueue.Enqueue(image);
            }
        }

        /// <summary>
        /// True for the PVR350 and XCard renderers, and for VMR9 only when customRender is on. VMR9
        /// without it breaks out to the final false, as do all other renderer codes.
        /// </summary>
        public bool wantsMenuImages()
        {
            switch (this.rendererType)
            {
                    case RENDERER_PVR350:
                    case RENDERER_XCARD:
                        return true;
                    case RENDERER_VMR9:
                        if (this.customRender)
                        {
                            return true;
                        }

                        break;
            }

            return false;
        }

        /// <summary>
        /// Hands the list to the presenter at byte offset 9152 inside the native helper; this
        /// happens only for VMR9 with customRender, and every other case does nothing.
        /// </summary>
        public unsafe void disposeElementList(System.Collections.ArrayList disposeList)
        {
            if (this.rendererType == RENDERER_VMR9)
            {
                if (this.customRender)
                {
                    CAllocatorPresenter.disposeList((CAllocatorPresenter*)((long)this.directShowHelper + 9152), disposeList);
                }
            }
        }

        /// <summary>
        /// Unlike the other presenter calls, this one also runs for EVR, at offset 9152 with no
        /// customRender check, and for the custom overlay renderer, whose presenter sits at 9156.
        /// </summary>
        public unsafe void setDirect3DRenderList(System.Collections.ArrayList renderList)
        {
            switch (this.rendererType)
            {
                    case RENDERER_VMR9:
                        if (this.customRender)
                        {
                            CAllocatorPresenter.setDirect3DRenderList((CAllocatorPresenter*)((long)this.directShowHelper + 9152), renderList);
                        }

                        break;
                    case RENDERER_EVR:
                        CAllocatorPresenter.setDirect3DRenderList((CAllocatorPresenter*)((long)this.directShowHelper + 9152), renderList);
                        break;
                    case RENDERER_OVERLAY_CUSTOM:
                        CAllocatorPresenter.setDirect3DRenderList((CAllocatorPresenter*)((long)this.directShowHelper + 9156), renderList);
                        break;
            }
        }

        public unsafe void setDirect3DOSDRenderList(System.Collections.ArrayList renderList)
        {
            if (this.rendererType == RENDERER_VMR9)
            {
                if (this.customRender)
                {
                    CAllocatorPresenter.setDirect3DOSDRenderList((CAllocatorPresenter*)((long)this.directShowHelper + 9152), renderList);
                }
            }
        }

        public unsafe void setMenuImageDirect3D(System.Drawing.Image background, System.Drawing.Image foreground, int alpha)
        {
            if (this.rendererType == RENDERER_VMR9)
            {
                if (this.customRender)
                {
                    CAllocatorPresenter.setMenuImage((CAllocatorPresenter*)((long)this.directShowHelper + 9152), background, foreground, alpha);
                }
            }
        }

        /// <summary>
        /// The three refresh methods share one guard: they act only for VMR9 with customRender and
        /// have no effect otherwise.
        /// </summary>
        public unsafe void RefreshMenuImages()
        {
            if (this.rendererType == RENDERER_VMR9)
            {
                if (this.customRender)
                {
                    CAllocatorPresenter.refreshMenuImages((CAllocatorPresenter*)((long)this.directShowHelper + 9152));
                }
            }
        }

        public unsafe void RefreshVideoAndOSD()
        {
            if (this.rendererType == RENDERER_VMR9)
            {
                if (this.customRender)
                {
                    CAllocatorPresenter.refreshVideoAndOSD((CAllocatorPresenter*)((long)this.directShowHelper + 9152));
                }
            }
        }

        public unsafe void RefreshMenusAndVideoAndOSD()
        {
            if (this.rendererType == RENDERER_VMR9)
            {
                if (this.customRender)
                {
                    CAllocatorPresenter.refreshMenusAndVideoAndOSD((CAllocatorPresenter*)((long)this.directShowHelper + 9152));
                }
            }
        }

        public bool isPlayingDVD()
        {
            return this.playbackState == PLAYING_DVD;
        }

        /// <summary>
        /// Asks the player base only for the overlay, VMR9, EVR and VMR7 renderers; any other
        /// renderer, XCard included, gets false without a native call.
        /// </summary>
        public unsafe bool DVDIsViewingMainTitle()
        {
            switch (this.rendererType)
            {
                case RENDERER_OVERLAY:
                case RENDERER_VMR9:
                case RENDERER_EVR:
                case RENDERER_VMR7:
                    return DirectShowPlayerBase.dshow_DVD_IsViewingMainTitle((DirectShowPlayerBase*)this.directShowHelper);
            }

            return false;
        }

        /// <summary>
        /// Subtitle toggling is the one DVD call here with an XCard path, which casts the helper to
        /// the XCard type instead of the player base.
        /// </summary>
        public unsafe void DVDToggleSubtitles()
        {
            switch (this.rendererType)
            {
                case RENDERER_OVERLAY:
                case RENDERER_VMR9:
                case RENDERER_EVR:
                case RENDERER_VMR7:
                    DirectShowPlayerBase.dshow_DVD_ToggleSubtitles((DirectShowPlayerBase*)this.directShowHelper);
                    break;
                case RENDERER_XCARD:
                    DirectShowHelperXCard.dshow_DVD_ToggleSubtitles((DirectShowHelperXCard*)this.directShowHelper);
                    break;
            }
        }

        /// <summary>
        /// Covers the same four renderers as DVDIsViewingMainTitle; every other renderer returns
        /// false without saving anything.
        /// </summary>
        public unsafe bool DVDSaveBookmark()
        {
            switch (this.rendererType)
            {
                case RENDERER_OVERLAY:
                case RENDERER_VMR9:
                case RENDERER_EVR:
                case RENDERER_VMR7:
                    return DirectShowPlayerBase.dshow_DVD_SaveBookmark((DirectShowPlayerBase*)this.directShowHelper);
            }

            return false;
        }

        public unsafe bool DVDRestoreBookmark()
        {
            switch (this.rendererType)
            {
                case RENDERER_OVERLAY:
                case RENDERER_VMR9:
                case RENDERER_EVR:
                case RENDERER_VMR7:
                    return DirectShowPlayerBase.dshow_DVD_RestoreBookmark((DirectShowPlayerBase*)this.directShowHelper);
            }

            return false;
        }

        public unsafe bool DVDHasBookmark()
        {
            switch (this.rendererType)
            {
                case RENDERER_OVERLAY:
                case RENDERER_VMR9:
                case RENDERER_EVR:
                case RENDERER_VMR7:
                    return DirectShowPlayerBase.dshow_DVD_HasBookmark((DirectShowPlayerBase*)this.directShowHelper);
            }

            return false;
        }

        public bool canRepaintPausedVideo()
        {
            return this.canRepaint;
        }

        public bool isMuted()
        {
            return this.muted;
        }

        public void renderDesktopToOverlay()
        {
        }

        public void OSDUpdateThreadFunc()
        {
        }

        /// <summary>
        /// Returns false for any renderer other than VMR9, whatever customRender holds.
        /// </summary>
        public bool isUsingVmr9CustomRenderer()
        {
            if (this.rendererType == RENDERER_VMR9)
            {
                return this.customRender;
            }

            return false;
        }

        /// <summary>
        /// Clears the shared native configRead flag; this call does not reload anything itself.
        /// </summary>
        public void forceConfigReload()
        {
            NativeMethods.configRead = false;
        }
    }

    public partial class FilterPropertiesHelper
    {
        /// <summary>
        /// Native properties object that Save passes to the native saver unchanged; Save does not
        /// check it for null.
        /// </summary>
        private unsafe FilterPropertiesNative* filterPropertiesNative;

        public unsafe void Save()
        {
            FilterPropertiesNative.Save(filterPropertiesNative);
        }
        public void Dispose() { System.GC.SuppressFinalize(this); Cleanup(); }
    }
}
