/*
 * Tests the wrappers around native video, recording, remote-control and power code against native
 * test doubles. The doubles are structs reached through the pointers left in lastCreated fields,
 * and counters and logs kept as statics on NativeMethods and FilterPropertiesNative. The class is
 * unsafe so the tests can read those structs through pointers. Several tests compare a static
 * counter before and after a call, so each checks only its own effect.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GBPVR.Public;
using NativeUtilities;
using Xunit;

namespace GBPVR.Tests
{
    public unsafe class NativeUtilitiesTests
    {
        /// <summary>
        /// Reads a private instance field by name through reflection; if no such field exists
        /// GetField returns null and the call throws.
        /// </summary>
        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void DirectPreviewShowsLiveTvOnTheForm()
        {
            Form form = new Form();
            // The three arguments are read back below as the native preview's country code, tuning
            // type and channel.
            DirectPreviewHelper preview = new DirectPreviewHelper(44, 1, 21);
            Assert.Equal(Color.FromArgb(0, 0, 1), preview.getTransparencyColor());

            preview.ShowLiveTvPreview(form);
            DirectPreview* native = DirectPreview.lastCreated;
            Assert.Equal(form.Handle.ToInt32(), native->window);
            Assert.Equal(new int[] { 44, 1, 21 }, new int[] { native->countryCode, native->tuningType, native->channel });
            // Recorded so the repeated show can be checked not to add a block.
            int blocks = NativeMethods.liveBlocks;
            // Showing again on the same form keeps the same native object and the same count.
            preview.ShowLiveTvPreview(form);
            Assert.True(native == DirectPreview.lastCreated);
            Assert.Equal(blocks, NativeMethods.liveBlocks);

            preview.SwitchToChannel(5);
            Assert.Equal(5, native->channel);
            preview.overlayBitmap(new Bitmap(8, 8));
            Assert.True(native->overlay != null);
            Assert.True(native->overlayWindow == (HWND__*)form.Handle.ToInt32());
            preview.removeOverlay();
            Assert.True(native->overlay == null);
            // After the overlay is removed the transparency colour differs from the one before the
            // preview was shown.
            Assert.Equal(Color.FromArgb(0x10, 0x08, 0x18), preview.getTransparencyColor());

            preview.Dispose();
            // Disposing releases one block and restores the starting colour.
            Assert.Equal(blocks - 1, NativeMethods.liveBlocks);
            Assert.Equal(Color.FromArgb(0, 0, 1), preview.getTransparencyColor());
            form.Dispose();
        }

        [Fact]
        public void RenderersReachThePresenterOnlyWhereTheyHaveOne()
        {
            // Parallel arrays indexed like names: expected renderer type, byte offset of the
            // presenter in the native block (negative where none is expected), and whether menu
            // images are wanted.
            string[] names = { "VMR9", "VMR9 Custom", "VMR7", "Overlay", "Overlay Custom", "XCard", "PVR350", "EVR" };
            int[] types = { 0, 0, 1, 2, 6, 3, 4, 5 };
            int[] presenters = { -1, 9152, -1, -1, 9156, -1, -1, 9152 };
            bool[] menuImages = { false, true, false, false, false, true, true, false };
            // Three entries, so every list count that reaches a presenter is 3.
            ArrayList list = new ArrayList(new int[] { 1, 2, 3 });
            for (int i = 0; i < names.Length; i++)
            {
                MediaHelper media = MediaHelper.initializeRender(names[i]);
                Assert.Equal(types[i], Field(media, "rendererType"));
                Assert.Equal(menuImages[i], media.wantsMenuImages());
                // Only the second name uses the custom VMR9 renderer.
                Assert.Equal(i == 1, media.isUsingVmr9CustomRenderer());

                byte* block = (byte*)DirectShowHelperBase.lastCreated;
                media.setDirect3DRenderList(list);
                media.setDirect3DOSDRenderList(list);
                media.setMenuImageDirect3D(null, null, 128);
                media.disposeElementList(list);
                media.RefreshMenuImages();
                media.RefreshVideoAndOSD();
                media.RefreshMenusAndVideoAndOSD();
                // Both offsets are taken from the start of the most recently created native block.
                CAllocatorPresenter* at9152 = (CAllocatorPresenter*)(block + 9152);
                CAllocatorPresenter* at9156 = (CAllocatorPresenter*)(block + 9156);
                CAllocatorPresenter* presenter = presenters[i] == 9152 ? at9152 : at9156;
                // Where a presenter is expected its render list holds the three entries; otherwise
                // the presenter at 9152 is checked and must stay empty.
                Assert.Equal(presenters[i] < 0 ? 0 : 3, presenter->renderListCount);
                Assert.Equal(0, presenters[i] < 0 ? at9152->renderListCount : 0);
                // Only the custom VMR9 renderer also passes on the OSD list, three disposals, the
                // alpha of 128 and the three refresh calls; other renderers with a presenter leave
                // those at 0.
                Assert.Equal(i == 1 ? new int[] { 3, 3, 128, 3 } : new int[4],
                    new int[] { presenter->osdRenderListCount, presenter->disposedCount, presenter->menuAlpha, presenter->refreshes });
            }

            NativeMethods.configRead = true;
            // forceConfigReload clears the native flag that marks the config as read.
            MediaHelper.initializeRender("VMR9").forceConfigReload();
            Assert.False(NativeMethods.configRead);
        }

        [Fact]
        public void DvdCallsReachThePlayerOrTheXCardHelper()
        {
            MediaHelper media = MediaHelper.initializeRender("Overlay");
            // The Overlay renderer's native block is read as a player.
            DirectShowPlayerBase* player = (DirectShowPlayerBase*)DirectShowHelperBase.lastCreated;
            Assert.False(media.isPlayingDVD());
            media.sendDvdMouseMove();
            media.sendDvdMouseClick();
            // Neither mouse call reaches the player while no DVD is playing.
            Assert.Equal(0, player->mouseMoves + player->mouseClicks);

            media.DVDToggleSubtitles();
            Assert.True(player->subtitles);
            Assert.False(media.DVDIsViewingMainTitle());
            player->viewingMainTitle = true;
            Assert.True(media.DVDIsViewingMainTitle());
            // A bookmark can be restored only after one has been saved.
            Assert.False(media.DVDHasBookmark());
            Assert.False(media.DVDRestoreBookmark());
            Assert.True(media.DVDSaveBookmark());
            Assert.True(media.DVDHasBookmark());
            Assert.True(media.DVDRestoreBookmark());

            media = MediaHelper.initializeRender("XCard");
            DirectShowHelperXCard* xcard = (DirectShowHelperXCard*)DirectShowHelperBase.lastCreated;
            // The XCard helper receives no keystroke here, but does take the subtitle toggle.
            media.sendDvdKeystrokePassthrough(13);
            Assert.Equal(0, xcard->lastKeystroke);
            media.DVDToggleSubtitles();
            Assert.True(xcard->subtitles);
            Assert.False(media.DVDSaveBookmark());
            Assert.False(media.DVDIsViewingMainTitle());

            media = MediaHelper.initializeRender("PVR350");
            media.DVDToggleSubtitles();
            // For PVR350 the toggle reaches neither the player nor the XCard layout, both read
            // from the same block.
            Assert.False(((DirectShowPlayerBase*)DirectShowHelperBase.lastCreated)->subtitles);
            Assert.False(((DirectShowHelperXCard*)DirectShowHelperBase.lastCreated)->subtitles);
        }

        [Fact]
        public void RingBufferIsReadInOrderAndWrapsAtTheEnd()
        {
            // A unique mapping name keeps runs from sharing a block.
            string name = Path.Combine(Path.GetTempPath(), "live-" + Guid.NewGuid().ToString("N") + ".ts");
            LIVE_STREAM_CTRL* block = (LIVE_STREAM_CTRL*)NativeMethods.MapViewOfFile(NativeMethods.CreateFileMapping(name, sizeof(LIVE_STREAM_CTRL)));
            // Filling with i % 251 makes every byte's expected value computable from its position.
            for (int i = 0; i < 1000000; i++)
            {
                block->bStream[i] = (byte)(i % 251);
            }
            // Three bytes before the end of the 1,000,000-byte stream.
            block->wPos = 999997;

            RingBufferHelper reader = RingBufferHelper.LookupRingBuffer(name);
            byte[] bytes = new byte[6];
            reader.Read(bytes, 6);
            // Six bytes read from 999997: the last three, then the read wraps to positions 0, 1
            // and 2, leaving wPos at 3.
            Assert.Equal(new byte[] { 999997 % 251, 999998 % 251, 999999 % 251, 0, 1, 2 }, bytes);
            Assert.Equal(3, block->wPos);
            reader.Read(bytes, 2);
            Assert.Equal(new byte[] { 3, 4 }, new byte[] { bytes[0], bytes[1] });
            // The next read continues from 3 and moves wPos to 5.
            Assert.Equal(5, block->wPos);

            Assert.Null(RingBufferHelper.LookupRingBuffer(name + ".missing"));
            // With the magic field overwritten, lookup fails and closes two handles; disposing the
            // reader closes two more.
            block->dwMagic = 0xDEADBEEF;
            int closed = NativeMethods.closedHandles.Count;
            Assert.Null(RingBufferHelper.LookupRingBuffer(name));
            Assert.Equal(closed + 2, NativeMethods.closedHandles.Count);
            reader.Dispose();
            Assert.Equal(closed + 4, NativeMethods.closedHandles.Count);
        }

        [Fact]
        public void RecordersCreateTheRecordingOrGiveTheError()
        {
            string dir = SkinTest.TempDir();
            // The directory "missing" is never made, so recording there fails.
            string unwritable = Path.Combine(dir, "missing", "x.ts");

            int blocks = NativeMethods.liveBlocks;
            BDARecorder bda = new BDARecorder();
            // An empty string means success; any other string is the error.
            Assert.Equal("", bda.StartRecording("DVB-T", 0, Path.Combine(dir, "bda.ts"), IntPtr.Zero, new ChannelTuning(), 9750, 11700, 10600, 1, true));
            Assert.True(File.Exists(Path.Combine(dir, "bda.ts")));
            Assert.Equal(1, Field(bda, "diseqc"));
            Assert.Equal(0, bda.SubmitTuningRequest("506000"));
            Assert.Equal("506000", Field(bda, "currentTransponder"));
            Assert.NotEqual("", bda.StartRecording("DVB-T", 0, unwritable, IntPtr.Zero, new ChannelTuning(), 0, 0, 0, 0, false));
            // The failed second start adds no block: the count stays one above where it began
            // until Dispose.
            Assert.Equal(blocks + 1, NativeMethods.liveBlocks);
            bda.Dispose();
            Assert.Equal(blocks, NativeMethods.liveBlocks);

            GO7007Recorder go = new GO7007Recorder();
            Assert.Equal("", go.StartRecording("WinTV-PVR-USB2", (int)GoRecordSource.GO_RECORD_FORMAT_TUNER, "PAL", 1, 0, Path.Combine(dir, "go.mpg"), 7, 44, 1, true));
            Assert.True(File.Exists(Path.Combine(dir, "go.mpg")));
            // Recording from the tuner source sets requiresTuner.
            Assert.Equal(true, Field(go, "requiresTuner"));
            Assert.NotEqual("", go.StartRecording("WinTV-PVR-USB2", 0, "PAL", 1, 0, unwritable, 7, 44, 1, true));
            Assert.Equal(blocks + 1, NativeMethods.liveBlocks);
            go.Dispose();
            Assert.Equal(blocks, NativeMethods.liveBlocks);
        }

        [Fact]
        public void RemoteControlsReachTheirDevices()
        {
            new IR200LHelper().SetChannel("123", "codes.txt", true, 2, 300, false);
            // The native log holds one line per channel change, built from all the arguments.
            Assert.Equal("COM0 123 enter x2 300ms codes.txt", NativeMethods.ir200Channels[NativeMethods.ir200Channels.Count - 1]);

            MyBlasterHelper blaster = new MyBlasterHelper();
            blaster.SendCode("1A2B");
            Assert.Equal("1A2B", NativeMethods.blasterCodes[NativeMethods.blasterCodes.Count - 1]);
            int closed = NativeMethods.closedHandles.Count;
            blaster.Close();
            // Close releases one handle.
            Assert.Equal(closed + 1, NativeMethods.closedHandles.Count);

            NativeMethods.abortIndicator = 0;
            new USBUIRTHelper().CancelLearnKey();
            Assert.Equal(1, NativeMethods.abortIndicator);
        }

        [Fact]
        public void PowerManagementKeepsTheSystemAndTheDisplayAwake()
        {
            Assert.Same(PowerManagementHelper.getInstance(), PowerManagementHelper.getInstance());
            NativeMethods.executionStates.Clear();
            PowerManagementHelper.getInstance().SystemStillInUse();
            PowerManagementHelper.getInstance().DisplayStillInUse();
            // SystemStillInUse then DisplayStillInUse record, in order, system, display and system
            // again.
            Assert.Equal(new object[] { EXECUTION_STATE.ES_SYSTEM_REQUIRED, EXECUTION_STATE.ES_DISPLAY_REQUIRED, EXECUTION_STATE.ES_SYSTEM_REQUIRED },
                NativeMethods.executionStates.ToArray());
        }

        [Fact]
        public void FilterPropertiesAreSaved()
        {
            int saves = FilterPropertiesNative.saves;
            new FilterPropertiesHelper().Save();
            // Each Save calls the native save once.
            Assert.Equal(saves + 1, FilterPropertiesNative.saves);
        }
    }
}
