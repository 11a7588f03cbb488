// Stand-ins for the native C++ classes of NativeUtilities: the live TV preview, the DirectShow
// players and their Direct3D presenter, and the filter properties. They play and show nothing:
// each keeps the state it is given in its own block and answers from it.
using System.Collections;
using System.Drawing;

namespace NativeUtilities
{
    public unsafe struct DirectPreview
    {
        public int window;
        public int countryCode;
        public int tuningType;
        public int channel;
        public HWND__* overlayWindow;
        public HBITMAP__* overlay;

        // the last preview made, where its state can be looked at
        public static DirectPreview* lastCreated;

        public static DirectPreview* ctor(DirectPreview* pThis, int window, int flags, int countryCode, int tuningType, int channel)
        {
            lastCreated = pThis;
            pThis->window = window;
            pThis->countryCode = countryCode;
            pThis->tuningType = tuningType;
            pThis->channel = channel;
            return pThis;
        }

        public static void overlayImage(DirectPreview* pThis, HWND__* window, HBITMAP__* bitmap)
        {
            pThis->overlayWindow = window;
            pThis->overlay = bitmap;
        }

        public static void removeOverlay(DirectPreview* pThis)
        {
            pThis->overlay = null;
        }

        public static void switchToChannel(DirectPreview* pThis, int channel)
        {
            pThis->channel = channel;
        }

        // the colour key of the video overlay, 0x00RRGGBB
        public static uint getTransparencyColor(DirectPreview* pThis)
        {
            return 0x00100818;
        }
    }

    // a player's block: the player (or the XCard helper) at its start, the presenter further on
    public unsafe struct DirectShowHelperBase
    {
        // the last block made, where the player's state can be looked at
        public static DirectShowHelperBase* lastCreated;

        public static DirectShowHelperBase* create()
        {
            lastCreated = (DirectShowHelperBase*)NativeMethods.@new(9156 + sizeof(CAllocatorPresenter));
            return lastCreated;
        }
    }

    public unsafe struct DirectShowPlayerBase
    {
        public int mouseMoves;
        public int mouseClicks;
        public bool subtitles;
        public bool hasBookmark;
        public bool viewingMainTitle;

        public static void dshow_DVD_MouseMove(DirectShowPlayerBase* pThis) { pThis->mouseMoves++; }
        public static void dshow_DVD_MouseClick(DirectShowPlayerBase* pThis) { pThis->mouseClicks++; }
        public static bool dshow_DVD_IsViewingMainTitle(DirectShowPlayerBase* pThis) { return pThis->viewingMainTitle; }
        public static void dshow_DVD_ToggleSubtitles(DirectShowPlayerBase* pThis) { pThis->subtitles = !pThis->subtitles; }
        public static bool dshow_DVD_SaveBookmark(DirectShowPlayerBase* pThis) { pThis->hasBookmark = true; return true; }
        public static bool dshow_DVD_RestoreBookmark(DirectShowPlayerBase* pThis) { return pThis->hasBookmark; }
        public static bool dshow_DVD_HasBookmark(DirectShowPlayerBase* pThis) { return pThis->hasBookmark; }
    }

    public unsafe struct DirectShowHelperXCard
    {
        public int lastKeystroke;
        public bool subtitles;

        public static void dshow_sendKeystrokePassThrough(DirectShowHelperXCard* pThis, int keycode) { pThis->lastKeystroke = keycode; }
        public static void dshow_DVD_ToggleSubtitles(DirectShowHelperXCard* pThis) { pThis->subtitles = !pThis->subtitles; }
    }

    // the Direct3D presenter keeps the sizes of the lists and the menu alpha it was given
    public unsafe struct CAllocatorPresenter
    {
        public int renderListCount;
        public int osdRenderListCount;
        public int disposedCount;
        public int menuAlpha;
        public int refreshes;

        public static void disposeList(CAllocatorPresenter* pThis, ArrayList list) { pThis->disposedCount += list.Count; }
        public static void setDirect3DRenderList(CAllocatorPresenter* pThis, ArrayList list) { pThis->renderListCount = list.Count; }
        public static void setDirect3DOSDRenderList(CAllocatorPresenter* pThis, ArrayList list) { pThis->osdRenderListCount = list.Count; }
        public static void setMenuImage(CAllocatorPresenter* pThis, Image background, Image foreground, int alpha) { pThis->menuAlpha = alpha; }
        public static void refreshMenuImages(CAllocatorPresenter* pThis) { pThis->refreshes++; }
        public static void refreshVideoAndOSD(CAllocatorPresenter* pThis) { pThis->refreshes++; }
        public static void refreshMenusAndVideoAndOSD(CAllocatorPresenter* pThis) { pThis->refreshes++; }
    }

    public unsafe struct FilterPropertiesNative
    {
        public static int saves;

        public static void Save(FilterPropertiesNative* pThis)
        {
            saves++;
        }
    }
}
