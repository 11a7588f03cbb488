/*
 * Tests the button screen, the list screen, popups and message boxes by driving small recording
 * subclasses with keys, mouse-wheel steps and clicks. Each test builds and activates a task, then
 * checks four things: render-list counts, which control group has focus, the commands caught by
 * the subclass or by PopupCallback, and the strings logged by the RecordingPluginHelper that
 * SkinTest installs. Animated states are reached through RenderAfter, which renders, waits past
 * the 0.3 second animation and renders again. A popup handed to a host through ShowPopup then
 * receives that host's keys and clicks until it is removed.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using GBPVR.Public;
using GBPVRX2;
using GBPVRX2.Popups;
using GBPVRX2.UiSupport;
using Xunit;

namespace GBPVR.Tests
{
    public class PopupCallback : IUiPopupCallback
    {
        /// <summary>
        /// Commands are kept in arrival order, so tests can check them by index, for example "No"
        /// first and then "Close".
        /// </summary>
        public ArrayList commands = new ArrayList();

        /// <summary>
        /// Called by a popup when it answers, with the text of the chosen button or with "Close".
        /// </summary>
        public void handlePopupCallback(object popup, string command) { commands.Add(command); }
    }

    public class ButtonScreen : BaseButtonUiTask
    {
        public ArrayList commands = new ArrayList();

        protected override string[] getButtonList() { return new string[] { "Recordings", "Main Menu" }; }
        /// <summary>
        /// The command is recorded first and then passed on, so the base class still acts on it;
        /// the test expects "Main Menu" to end in a ReturnToMainMenu call on the helper.
        /// </summary>
        protected override void handleCommand(string command) { commands.Add(command); base.handleCommand(command); }
        public override string getName() { return "Recordings"; }
        /// <summary>
        /// Makes the protected setPopup reachable, so a test can push a popup onto the screen;
        /// ListScreen and TestPopup do the same.
        /// </summary>
        public void ShowPopup(IMenuTask popup) { setPopup(popup); }
    }

    public class ListScreen : BaseButtonListUiTask
    {
        /// <summary>
        /// The field is read only when PopulateListWidget runs, so a test can replace it before
        /// Activate, as the empty-list test does.
        /// </summary>
        public ArrayList items = ListTests.Items(1, 12);
        public ArrayList activated = new ArrayList();

        protected override string[] getButtonList() { return new string[] { "Sort", "Main Menu" }; }
        protected override void PopulateListWidget() { uiList.setItemList(items); }
        /// <summary>
        /// Keeps the activated object itself, so tests can compare it by reference with
        /// Assert.Same.
        /// </summary>
        public override void ActivateItem(object o) { activated.Add(o); }
        public override string getName() { return "Videos"; }
        public void ShowPopup(IMenuTask popup) { setPopup(popup); }
        /// <summary>
        /// Switches between the MMC view and the normal view.
        /// </summary>
        public void SetMmc(bool on) { if (on) SetMMCViewMode(); else SetNormalViewMode(); }
        public UiList List { get { return uiList; } }
        /// <summary>
        /// True only while the Content group is current; any other selection means the buttons hold
        /// the focus.
        /// </summary>
        public bool ListHasFocus { get { return currentGroupSelection == ControlGroupSelection.Content; } }
    }

    public class TestPopup : PopupBase, IExtendedKeyProcessing
    {
        public ArrayList pressed = new ArrayList();

        public TestPopup(IUiPopupCallback callback) : base(callback) { }
        /// <summary>
        /// Borrows the message box skin for its background; the last test checks that background's
        /// rect and fade.
        /// </summary>
        protected override string getSkinFileName() { return @"popups\MessageBoxPopup.xml"; }
        public void ShowPopup(IMenuTask popup) { setPopup(popup); }
        /// <summary>
        /// Returns true for every character, so the host treats each key press as taken, and the
        /// test can see which characters reached the popup.
        /// </summary>
        public bool OnKeyPress(KeyPressEventArgs e) { pressed.Add(e.KeyChar); return true; }
    }

    public class ScreenTests : SkinTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty callback.
        /// </summary>
        PopupCallback popupCallback = new PopupCallback();

        /// <summary>
        /// Passes on the task's answer, so a test can assert whether the key was taken; Escape on a
        /// top-level screen gives false.
        /// </summary>
        static bool Key(IMenuTask task, Keys key)
        {
            return task.OnKeyDown(new KeyEventArgs(key));
        }

        [Fact]
        public void ButtonScreenRunsItsButtons()
        {
            ButtonScreen screen = new ButtonScreen();
            screen.Activate();
            // Right after Activate the screen is still animating in; it only becomes Active once
            // RenderAfter has waited past 0.3 seconds.
            Assert.Equal(BaseButtonUiTask.State.Activating, screen.state);
            ArrayList renderList = screen.GetRenderList();
            Assert.Equal(3, renderList.Count);
            // Activating a screen is expected to make ShowInset its first call to the helper.
            Assert.Equal("ShowInset {X=3,Y=66,Width=24,Height=24}", helper.calls[0]);
            RenderAfter(screen.GetRenderList, 0.3);
            Assert.Equal(BaseButtonUiTask.State.Active, screen.state);

            // Down moves from Recordings to Main Menu, so Enter runs "Main Menu".
            Key(screen, Keys.Down);
            Key(screen, Keys.Enter);
            Assert.Equal("Main Menu", screen.commands[0]);
            Assert.True(helper.calls.Contains("ReturnToMainMenu"));
            Key(screen, Keys.Up);
            Key(screen, Keys.Up);
            // A wheel delta of -120 is one notch; after the two Up presses and this step,
            // Recordings is expected to be selected.
            screen.OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
            Key(screen, Keys.Enter);
            Assert.Equal("Recordings", screen.commands[1]);
            // The screen does not take Escape, so the key is left for whatever hosts the screen.
            Assert.False(Key(screen, Keys.Escape));

            renderList = screen.GetRenderList();
            // Element 2 is expected to be the Main Menu button; a click at its centre runs it, and
            // a point over no element returns false.
            Assert.True(screen.OnUiClick(Centre((GBPVRUiElement)renderList[2])));
            Assert.Equal("Main Menu", screen.commands[2]);
            Assert.False(screen.OnUiClick(new PointF(99, 1)));

            // a popup takes the keys and the clicks until it is closed
            helper.videoPlayer = new object();
            screen.ShowPopup(new PopupMessageBox(popupCallback, "Delete?", "Yes", "No"));
            // The message box adds its three elements to the screen's three.
            Assert.Equal(3 + 3, screen.GetRenderList().Count);
            Assert.True(Key(screen, Keys.Right));
            Key(screen, Keys.Enter);
            Assert.Equal("No", popupCallback.commands[0]);
            // The screen's command list stays at three, because the popup took the Right and Enter
            // presses and answered "No".
            Assert.Equal(3, screen.commands.Count);

            screen.Deactivate();
            // HideInset is expected to be the last helper call, after everything else Deactivate
            // logs.
            Assert.Equal("HideInset", helper.calls[helper.calls.Count - 1]);
        }

        [Fact]
        public void ListScreenMovesTheFocusBetweenButtonsAndList()
        {
            ListScreen screen = new ListScreen();
            screen.Activate();
            // A list with items takes the focus on activation, unlike the empty list in a later
            // test.
            Assert.True(screen.ListHasFocus);
            ArrayList renderList = screen.GetRenderList();
            Assert.Equal(1 + 14 + 2, renderList.Count);
            Assert.Equal("ShowInset {X=3,Y=66,Width=24,Height=24}", helper.calls[0]);

            // Down and Enter on the list are expected to activate items[0].
            Key(screen, Keys.Down);
            Key(screen, Keys.Enter);
            Assert.Same(screen.items[0], screen.activated[0]);
            Assert.False(Key(screen, Keys.Escape));

            // Left moves the focus to the buttons, where Down and Enter reach Main Menu; Right
            // then hands the focus back to the list.
            Key(screen, Keys.Left);
            Assert.False(screen.ListHasFocus);
            Key(screen, Keys.Down);
            Key(screen, Keys.Enter);
            Assert.True(helper.calls.Contains("ReturnToMainMenu"));
            Key(screen, Keys.Right);
            Assert.True(screen.ListHasFocus);

            renderList = screen.GetRenderList();
            // The second-to-last element is a button, so clicking it moves the focus off the list.
            Assert.True(screen.OnUiClick(Centre((GBPVRUiElement)renderList[renderList.Count - 2])));
            Assert.False(screen.ListHasFocus);
            // A click on element 3 gives the list the focus and selects index 1; a double click on
            // that element then activates an item.
            Assert.True(screen.OnUiClick(Centre((GBPVRUiElement)renderList[3])));
            Assert.True(screen.ListHasFocus);
            Assert.Equal(1, screen.List.getSelectedItemIndex());
            Assert.True(screen.OnUiDoubleClick(Centre((GBPVRUiElement)renderList[3])));
            Assert.Same(screen.items[0], screen.activated[1]);
            // A delta of -240 is two notches, moving the selection from index 1 to index 3.
            screen.OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, -240));
            Assert.Equal(3, screen.List.getSelectedItemIndex());

            // an active popup takes the keys
            TestPopup popup = new TestPopup(popupCallback);
            screen.ShowPopup(popup);
            screen.OnKeyPress(new KeyPressEventArgs('x'));
            Assert.Equal('x', popup.pressed[0]);
            // While the popup is shown, Down is not taken by the screen and its list stays at
            // index 3.
            Assert.False(Key(screen, Keys.Down));
            Assert.Equal(3, screen.List.getSelectedItemIndex());
        }

        [Fact]
        public void ListScreenSwitchesToTheMmcView()
        {
            ListScreen screen = new ListScreen();
            screen.Activate();
            // The view is set to icons first, so the test can check that leaving the MMC view
            // restores that mode.
            screen.List.setViewMode(UiList.ViewMode.MODE_ICON);
            screen.SetMmc(true);
            Assert.Equal(UiList.ViewMode.MODE_MMC_BUTTONS, screen.List.getViewMode());
            Assert.Equal(1 + 12, screen.GetRenderList().Count);
            // The digit key 3 is expected to activate items[1] in the MMC view.
            Key(screen, Keys.D3);
            Assert.Same(screen.items[1], screen.activated[0]);

            screen.SetMmc(false);
            Assert.Equal(UiList.ViewMode.MODE_ICON, screen.List.getViewMode());
            Assert.Equal(1 + 16 + 2, screen.GetRenderList().Count);

            // made again, the screen lets go of the list it had, as the switches do
            helper.calls.Clear();
            screen.Reinitialise();
            Assert.StartsWith("DisposeResources", (string)Assert.Single(helper.calls));
        }

        [Fact]
        public void EmptyListScreenKeepsTheFocusOnTheButtons()
        {
            ListScreen screen = new ListScreen();
            screen.items = new ArrayList();
            screen.Activate();
            // An empty list cannot take the focus, so it stays on the buttons, and Right does not
            // move it.
            Assert.False(screen.ListHasFocus);
            Key(screen, Keys.Right);
            Assert.False(screen.ListHasFocus);
            Key(screen, Keys.Up);
            Key(screen, Keys.Enter);
            Assert.True(helper.calls.Contains("ReturnToMainMenu"));
        }

        [Fact]
        public void ButtonListTaskRunsTheCommandSetsOfItsButtons()
        {
            // Each button is a Hashtable with a label and either numbered command1, command2 keys
            // or a "commands" list; both forms should run every command in order.
            ArrayList buttonData = new ArrayList();
            Hashtable recordings = new Hashtable();
            recordings["label"] = "Recordings";
            recordings["command1"] = "recordings";
            Hashtable guide = new Hashtable();
            guide["label"] = "Guide";
            guide["command1"] = "guide";
            guide["command2"] = "epg";
            Hashtable music = new Hashtable();
            music["label"] = "Music";
            music["commands"] = new ArrayList(new string[] { "music", "radio" });
            buttonData.Add(recordings);
            buttonData.Add(guide);
            buttonData.Add(music);

            UiButtonListTask task = new UiButtonListTask("Main", buttonData);
            task.Activate();
            Assert.Equal(1 + 5 + 3, task.GetRenderList().Count);
            // Down and Enter run Guide's two command sets, then the next Down and Enter run
            // Music's two.
            Key(task, Keys.Down);
            Key(task, Keys.Enter);
            Key(task, Keys.Down);
            Key(task, Keys.Enter);
            // GetRange(1, 4) skips the first logged call and takes the four RunCommandSet entries
            // that follow.
            Assert.Equal(new string[] { "RunCommandSet guide", "RunCommandSet epg", "RunCommandSet music", "RunCommandSet radio" },
                helper.calls.GetRange(1, 4).ToArray(typeof(string)));
        }

        [Fact]
        public void MessageBoxWithoutButtonsSwallowsTheKeys()
        {
            PopupMessageBox box = new PopupMessageBox(popupCallback, "Please wait");
            // A box without buttons has only its background; it takes Escape but never answers,
            // even after the animation.
            Assert.Single(box.GetRenderList());
            Assert.True(Key(box, Keys.Escape));
            RenderAfter(box.GetRenderList, 0.3);
            Assert.Empty(popupCallback.commands);
        }

        [Fact]
        public void MessageBoxAnswersWithItsButtonAfterTheAnimation()
        {
            PopupMessageBox box = new PopupMessageBox(popupCallback, "Recording saved", "OK");
            Assert.Equal(2, box.GetRenderList().Count);
            Key(box, Keys.Enter);
            // The answer waits for the closing animation; until then needsRendering stays true and
            // the callback stays empty.
            Assert.Empty(popupCallback.commands);
            Assert.True(box.needsRendering());
            RenderAfter(box.GetRenderList, 0.3);
            Assert.Equal("OK", popupCallback.commands[0]);

            box = new PopupMessageBox(popupCallback, "Recording saved", "OK");
            Key(box, Keys.Escape);
            RenderAfter(box.GetRenderList, 0.3);
            // Escape answers "Close" rather than a button's text.
            Assert.Equal("Close", popupCallback.commands[1]);
        }

        [Fact]
        public void MessageBoxChoosesBetweenTwoButtons()
        {
            helper.videoPlayer = new object();
            PopupMessageBox box = new PopupMessageBox(popupCallback, "Delete?", "Yes", "No");
            ArrayList renderList = box.GetRenderList();
            // Left, Enter gives Yes, and then two Rights stop at No instead of wrapping back to
            // Yes, so the answers run Yes, No, Yes.
            Key(box, Keys.Left);
            Key(box, Keys.Enter);
            Key(box, Keys.Right);
            Key(box, Keys.Right);
            Key(box, Keys.Enter);
            Key(box, Keys.Left);
            Key(box, Keys.Enter);
            Assert.Equal(new string[] { "Yes", "No", "Yes" }, popupCallback.commands.ToArray(typeof(string)));
            // Element 2 is expected to be the No button; a click at (1, 1) hits nothing and
            // returns false.
            Assert.True(box.OnUiClick(Centre((GBPVRUiElement)box.GetRenderList()[2])));
            Assert.Equal("No", popupCallback.commands[3]);
            Assert.False(box.OnUiClick(new PointF(1, 1)));
            Key(box, Keys.Escape);
            Assert.Equal("Close", popupCallback.commands[4]);

            // The background is taken before setMessage, so the pixel comparison shows that
            // setMessage redraws the same element's image to match a freshly built box.
            GBPVRUiElement background = (GBPVRUiElement)renderList[0];
            box.setMessage("Delete all?");
            GBPVRUiElement fresh = (GBPVRUiElement)new PopupMessageBox(popupCallback, "Delete all?", "Yes", "No").GetRenderList()[0];
            Assert.Equal(ControlTests.Pixels((Bitmap)fresh.image), ControlTests.Pixels((Bitmap)background.image));
            Assert.True(box.needsRendering());
            Assert.Equal("Delete all?", box.getDescription());
        }

        [Fact]
        public void PopupBaseClosesOnEscapeAndPassesKeysToANestedPopup()
        {
            TestPopup popup = new TestPopup(popupCallback);
            ArrayList renderList = popup.GetRenderList();
            GBPVRUiElement background = (GBPVRUiElement)renderList[0];
            // Centre of this rect is (50, 50); after the 0.3 second fade the alpha reaches 255 and
            // rendering stops.
            Assert.Equal(new RectangleF(20, 32, 60, 36), background.rect);
            Assert.True(popup.needsRendering());
            RenderAfter(popup.GetRenderList, 0.3);
            Assert.Equal(255, background.alpha);
            Assert.False(popup.needsRendering());

            helper.videoPlayer = new object();
            popup.ShowPopup(new PopupMessageBox(popupCallback, "Sure?", "Yes", "No"));
            // One background for the outer popup plus the nested box's three elements.
            Assert.Equal(4, popup.GetRenderList().Count);
            popup.OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            Assert.True(Key(popup, Keys.Right));
            Key(popup, Keys.Enter);
            Assert.Equal("No", popupCallback.commands[0]);

            // With the nested popup removed, Escape is taken by the outer popup, which answers
            // "Close" only after its closing animation.
            popup.ShowPopup(null);
            helper.videoPlayer = null;
            Assert.True(Key(popup, Keys.Escape));
            Assert.Single(popupCallback.commands);
            RenderAfter(popup.GetRenderList, 0.3);
            Assert.Equal("Close", popupCallback.commands[1]);
        }
    }
}
