/*
 * Tests the library list control and its simpler one-view sibling, driven through key events,
 * clicks and render lists. Each test starts from a fresh, activated list on the video library skin
 * holding 12 items and 2 containers, with F5 and F6 mapped to page down and page up. ListCallback
 * records every activation and counts exits to the left and right, so the tests read its fields to
 * see what the list passed out. Selections are checked by index into the sorted item list, where
 * the containers come first.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using GBPVR.Public;
using GBPVRX2;
using GBPVRX2.UiSupport;
using Xunit;

namespace GBPVR.Tests
{
    /// <summary>
    /// Implements the callback interfaces of both list types so one instance serves either.
    /// </summary>
    public class ListCallback : UiList.CommandCallback, UiSimpleList.CommandCallback
    {
        public ArrayList activated = new ArrayList();
        public int exitLeft, exitRight;

        public void ActivateItem(object o) { activated.Add(o); }
        public void ExitLeft() { exitLeft++; }
        public void ExitRight() { exitRight++; }
    }

    public class ListTests : SkinTest
    {
        ListCallback callback = new ListCallback();
        KeyCommandHelper keys;
        SkinHelper2 skin;
        UiList list;

        public ListTests()
        {
            Hashtable mapping = new Hashtable();
            mapping[Keys.F5] = "LIBRARY_PAGE_DOWN";
            mapping[Keys.F6] = "LIBRARY_PAGE_UP";
            keys = new KeyCommandHelper(mapping);
            skin = new SkinHelper2(@"Video Library\skin.xml");
            // The list is laid out in the skin's ListBackground rectangle.
            list = new UiList(skin, "item list", skin.getPlacementRect("ListBackground"), callback, keys);
            list.setItemList(Items(2, 12));
            list.Activate();
        }

        // items first, so that the list has to put the containers before them
        public static ArrayList Items(int containers, int items)
        {
            ArrayList all = new ArrayList();
            for (int i = 1; i <= items; i++)
            {
                UiList.Item item = new UiList.Item();
                item.AddProperty("@name", "Show " + i);
                all.Add(item);
            }
            for (int i = 1; i <= containers; i++)
            {
                UiList.Container container = new UiList.Container();
                container.AddProperty("@name", "Folder " + i);
                all.Add(container);
            }
            return all;
        }

        /// <summary>
        /// Returns whether the list handled the key.
        /// </summary>
        bool Key(Keys key)
        {
            return list.OnKeyDown(new KeyEventArgs(key));
        }

        // clicks the n-th item element of the render list; the selection tells which item it shows
        int ClickRow(ArrayList renderList, int n)
        {
            list.OnUiClick(Centre((GBPVRUiElement)renderList[n]));
            return list.getSelectedItemIndex();
        }

        [Fact]
        public void DetailsViewNavigatesPagesAndScrolls()
        {
            // The two containers, added last by Items, are expected at indices 0 and 1 after
            // sorting.
            Assert.IsType<UiList.Container>(list.getItemList()[0]);
            Assert.IsType<UiList.Container>(list.getItemList()[1]);
            ArrayList renderList = list.GetRenderList();
            // Details view: one leading element, ten rows and three trailing elements.
            Assert.Equal(1 + 10 + 3, renderList.Count);
            // Rows are 6 high and start 7 apart: 17, then 24.
            Assert.Equal(new RectangleF(32, 17, 62, 6), ((GBPVRUiElement)renderList[1]).rect);
            Assert.Equal(new RectangleF(32, 24, 62, 6), ((GBPVRUiElement)renderList[2]).rect);

            Key(Keys.Down); Key(Keys.Down); Key(Keys.Down); Key(Keys.Up);
            Assert.Equal(2, list.getSelectedItemIndex());
            // PageDown moves the selection from 2 to 11.
            Key(Keys.PageDown);
            Assert.Equal(11, list.getSelectedItemIndex());
            // F5 reaches the list's own page-down command through the key mapping and is reported
            // handled; it stops at the last index, 13, of the 14 entries.
            Assert.True(Key(Keys.F5));
            Assert.Equal(13, list.getSelectedItemIndex());
            // Down on the last entry does not wrap.
            Key(Keys.Down);
            Assert.Equal(13, list.getSelectedItemIndex());
            // With 14 entries and ten rows, the last page starts at index 4, so its first row
            // selects 4.
            Assert.Equal(4, ClickRow(list.GetRenderList(), 1));
            Key(Keys.F6);
            Assert.Equal(0, list.getSelectedItemIndex());

            Key(Keys.Left);
            Assert.Equal(1, callback.exitLeft);
            Key(Keys.Enter);
            Assert.Same(list.getItemList()[0], callback.activated[0]);
            // Keys the list does not use return false, leaving them to the caller.
            Assert.False(Key(Keys.A));
        }

        [Fact]
        public void ReversingTheOrderTurnsTheItemsButNotTheContainers()
        {
            object folder = list.getItemList()[0];
            object first = list.getItemList()[2];
            object last = list.getItemList()[13];
            // Ctrl+R reverses the order.
            list.OnKeyDown(new KeyEventArgs(Keys.R | Keys.Control));
            // Containers keep indices 0 and 1; only the twelve items at 2 to 13 swap ends.
            Assert.Same(folder, list.getItemList()[0]);
            Assert.Same(last, list.getItemList()[2]);
            Assert.Same(first, list.getItemList()[13]);
        }

        [Fact]
        public void ClickSelectsAndDoubleClickActivatesThroughTheCallback()
        {
            ArrayList renderList = list.GetRenderList();
            // On the first page row element n shows index n - 1, since element 0 is not a row; a
            // single click only selects.
            Assert.Equal(3, ClickRow(renderList, 4));
            Assert.Empty(callback.activated);
            Assert.True(list.OnUiDoubleClick(Centre((GBPVRUiElement)renderList[4])));
            Assert.Same(list.getItemList()[3], callback.activated[0]);
            // A click outside every element is not handled.
            Assert.False(list.OnUiClick(new PointF(1, 1)));

            // the scroll arrows page through the list
            list.OnUiClick(Centre(list.scrollDownElement));
            // The scroll-down arrow moves the selection from 3 to 12, and the scroll-up arrow back
            // to 3.
            Assert.Equal(12, list.getSelectedItemIndex());
            list.OnUiClick(Centre(list.scrollUpElement));
            Assert.Equal(3, list.getSelectedItemIndex());
        }

        [Fact]
        public void PositionInfoIsDrawnAgainWhenTheSelectionMoves()
        {
            list.GetRenderList();
            GBPVRUiElement position = list.itemPosElement;
            string before = ControlTests.Pixels((Bitmap)position.image);
            // Clearing the flag by hand shows that a render with no change leaves it clear.
            position.forceRefresh = false;
            list.GetRenderList();
            Assert.False(position.forceRefresh);
            Key(Keys.Down);
            Assert.True(list.GetRenderList().Contains(position));
            // Moving the selection redraws the same position element and flags it.
            Assert.True(position.forceRefresh);
            Assert.NotEqual(before, ControlTests.Pixels((Bitmap)position.image));
        }

        [Fact]
        public void EmptyListShowsTheNoItemsMessage()
        {
            list.setItemList(new ArrayList());
            list.setNoItemsMessage("No recordings");
            // Every view mode puts the message at the skin's NoItemsMessage placement, second in
            // the render list.
            foreach (UiList.ViewMode mode in new UiList.ViewMode[] { UiList.ViewMode.MODE_DETAILS, UiList.ViewMode.MODE_LIST, UiList.ViewMode.MODE_ICON, UiList.ViewMode.MODE_FILMSTRIP })
            {
                list.setViewMode(mode);
                ArrayList renderList = list.GetRenderList();
                Assert.Equal(skin.getPlacementRect("NoItemsMessage"), ((GBPVRUiElement)renderList[1]).rect);
            }
            GBPVRUiElement message = (GBPVRUiElement)list.GetRenderList()[1];
            string before = ControlTests.Pixels((Bitmap)message.image);
            list.setNoItemsMessage("Nothing to watch");
            list.GetRenderList();
            // Changing the message redraws the same element instead of replacing it.
            Assert.True(message.forceRefresh);
            Assert.NotEqual(before, ControlTests.Pixels((Bitmap)message.image));
            Key(Keys.Enter);
            // Enter on an empty list activates nothing.
            Assert.Empty(callback.activated);
        }

        [Fact]
        public void ListViewPagesByItsRows()
        {
            list.setViewMode(UiList.ViewMode.MODE_LIST);
            ArrayList renderList = list.GetRenderList();
            // List view shows twelve rows, each 5 high; the second starts at 22.5.
            Assert.Equal(1 + 12 + 3, renderList.Count);
            Assert.Equal(new RectangleF(32, 22.5f, 62, 5), ((GBPVRUiElement)renderList[2]).rect);
            Key(Keys.Down);
            Key(Keys.PageDown);
            // Down then PageDown ends at the last index, 13.
            Assert.Equal(13, list.getSelectedItemIndex());
            // With twelve rows the last page starts at 14 - 12 = 2, so its first row selects 2.
            Assert.Equal(2, ClickRow(list.GetRenderList(), 1));
            // Ctrl+Left jumps to 0 and Ctrl+Right to 12.
            list.OnKeyDown(new KeyEventArgs(Keys.Left | Keys.Control));
            Assert.Equal(0, list.getSelectedItemIndex());
            list.OnKeyDown(new KeyEventArgs(Keys.Right | Keys.Control));
            Assert.Equal(12, list.getSelectedItemIndex());
            Key(Keys.F6);
            Assert.Equal(0, list.getSelectedItemIndex());
            // Left at index 0 leaves the list through ExitLeft.
            Key(Keys.Left);
            Assert.Equal(1, callback.exitLeft);
        }

        [Fact]
        public void IconViewMovesInRowsAndColumns()
        {
            list.setViewMode(UiList.ViewMode.MODE_ICON);
            ArrayList renderList = list.GetRenderList();
            // Icon view shows twelve cells on a page.
            Assert.Equal(1 + 12 + 3, renderList.Count);
            Assert.Equal(new RectangleF(47.5f, 40, 14, 22), ((GBPVRUiElement)renderList[6]).rect);
            Key(Keys.Down);
            Key(Keys.Right);
            // Down then Right landing on 5, and two Lefts stopping at 4 with one ExitLeft, fit
            // rows of four cells where Left on a row's first cell exits.
            Assert.Equal(5, list.getSelectedItemIndex());
            Key(Keys.Left);
            Key(Keys.Left);
            Assert.Equal(4, list.getSelectedItemIndex());
            Assert.Equal(1, callback.exitLeft);
            Key(Keys.PageDown);
            Assert.Equal(12, list.getSelectedItemIndex());
            renderList = list.GetRenderList();
            // The last page holds the ten entries from index 4 to 13.
            Assert.Equal(1 + 10 + 3, renderList.Count);
            Assert.Equal(4, ClickRow(renderList, 1));
            Key(Keys.F5);
            // F5 on the last page keeps 12; PageUp returns to 0.
            Assert.Equal(12, list.getSelectedItemIndex());
            Key(Keys.PageUp);
            Assert.Equal(0, list.getSelectedItemIndex());
        }

        [Fact]
        public void FilmstripViewShowsThePreviewOfTheSelection()
        {
            list.setViewMode(UiList.ViewMode.MODE_FILMSTRIP);
            ArrayList renderList = list.GetRenderList();
            GBPVRUiElement preview = (GBPVRUiElement)renderList[1];
            Assert.Equal(skin.getPlacementRect("FilmstripSelectedPreview"), preview.rect);
            // Filmstrip: one leading element, the preview, then three and three more elements.
            Assert.Equal(1 + 1 + 3 + 3, renderList.Count);
            string before = ControlTests.Pixels((Bitmap)preview.image);
            // Four steps right change the selection, so the preview is redrawn in the same
            // element.
            for (int i = 0; i < 4; i++) Key(Keys.Right);
            renderList = list.GetRenderList();
            Assert.True(preview.forceRefresh);
            Assert.NotEqual(before, ControlTests.Pixels((Bitmap)preview.image));
            Assert.Equal(2, ClickRow(renderList, 2));
            // From 2, two Lefts reach 0 and the third exits; Up in this view also exits left.
            Key(Keys.Left); Key(Keys.Left); Key(Keys.Left);
            Assert.Equal(1, callback.exitLeft);
            Key(Keys.Up);
            Assert.Equal(2, callback.exitLeft);
        }

        [Fact]
        public void MmcViewActivatesByNumberAndPagesByTen()
        {
            // A list on the mmc skin, sharing the callback and key mapping.
            list = new UiList(new SkinHelper2(@"Video Library\mmc.xml"), "item list", skin.getPlacementRect("ListBackground"), callback, keys);
            list.setItemList(Items(2, 12));
            list.setMMCMode(true);
            ArrayList renderList = list.GetRenderList();
            // MMC mode renders twelve elements and leaves out the position element.
            Assert.Equal(12, renderList.Count);
            Assert.False(renderList.Contains(list.itemPosElement));
            list.setViewMode(UiList.ViewMode.MODE_LIST);
            // While MMC mode is on, the requested view mode is replaced by the buttons mode.
            Assert.Equal(UiList.ViewMode.MODE_MMC_BUTTONS, list.getViewMode());

            // Number keys count from 1, so 2 activates index 1.
            Key(Keys.D2);
            Assert.Same(list.getItemList()[1], callback.activated[0]);
            Key(Keys.Down);
            Key(Keys.Right);
            Key(Keys.Enter);
            Assert.Same(list.getItemList()[5], callback.activated[1]);
            Key(Keys.Next);
            // Next moves the selection on by ten.
            Assert.Equal(10 + 5, list.getSelectedItemIndex());
            list.GetRenderList();
            // Number keys count from the start of the current page of ten: 3 gives 10 + 3 - 1 =
            // 12.
            Key(Keys.D3);
            Assert.Same(list.getItemList()[12], callback.activated[2]);
            // 9 would give 10 + 9 - 1 = 18, past the last index 13, so nothing is activated.
            Key(Keys.D9);
            Assert.Equal(3, callback.activated.Count);

            // the first button is under the selected element, clicked at the origin
            list.OnUiClick(new PointF(33, 16));
            // The click lands on the page's first button, index 10.
            Assert.Same(list.getItemList()[10], callback.activated[3]);
            Key(Keys.Prior);
            Key(Keys.Home);
            // Prior then Home is expected to record a ReturnToMainMenu call on the test helper.
            Assert.True(helper.calls.Contains("ReturnToMainMenu"));

            list.setItemList(new ArrayList());
            list.suggestSelectionIndex(0);
            // With no items a suggested index of 0 is kept.
            Assert.Equal(0, list.getSelectedItemIndex());

            list.setMMCMode(false);
            // Leaving MMC mode restores the details view.
            Assert.Equal(UiList.ViewMode.MODE_DETAILS, list.getViewMode());
        }

        [Fact]
        public void SimpleListNavigatesItsOneView()
        {
            // Builds the test skin whose screen the simple list reads.
            SkinHelper2Tests.MakeTestSkin();
            SkinHelper2 testSkin = new SkinHelper2(@"screens\screen.xml");
            UiSimpleList simple = new UiSimpleList(testSkin, "Simple", new RectangleF(5, 10, 40, 20), callback, keys);
            ArrayList items = new ArrayList();
            for (int i = 0; i < 4; i++)
            {
                UiSimpleList.Item item = new UiSimpleList.Item();
                item.AddProperty("@name", "Entry " + i);
                items.Add(item);
            }
            UiSimpleList.Container folder = new UiSimpleList.Container();
            folder.AddProperty("@name", "Folder");
            items.Add(folder);
            simple.setItemList(items);
            simple.Activate();

            ArrayList renderList = simple.GetRenderList();
            // Three elements; the test skin's background is red at (5, 5).
            Assert.Equal(3, renderList.Count);
            Assert.Equal(new RectangleF(5, 16, 40, 5), ((GBPVRUiElement)renderList[1]).rect);
            // The container sorts first, so it starts selected.
            Assert.IsType<UiSimpleList.Container>(simple.getSelectedItem());
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)((GBPVRUiElement)renderList[0]).image).GetPixel(5, 5).ToArgb());

            simple.OnKeyDown(new KeyEventArgs(Keys.Down));
            simple.OnKeyDown(new KeyEventArgs(Keys.Down));
            simple.OnKeyDown(new KeyEventArgs(Keys.Down));
            Assert.Equal(3, simple.getSelectedItemIndex());
            renderList = simple.GetRenderList();
            // After three Downs the view scrolls so the first visible entry is 1, and the top
            // element shows it.
            Assert.Equal(1, simple.getVisibleIndex());
            simple.OnUiClick(Centre((GBPVRUiElement)renderList[0]));
            Assert.Equal(1, simple.getSelectedItemIndex());
            simple.OnKeyDown(new KeyEventArgs(Keys.PageDown));
            Assert.Equal(3, simple.getSelectedItemIndex());
            simple.OnKeyDown(new KeyEventArgs(Keys.F5));
            // PageDown moves to 3 and F5 to the last index, 4; Ctrl+Left then moves back to 2.
            Assert.Equal(4, simple.getSelectedItemIndex());
            simple.OnKeyDown(new KeyEventArgs(Keys.Left | Keys.Control));
            Assert.Equal(2, simple.getSelectedItemIndex());
            simple.OnKeyDown(new KeyEventArgs(Keys.Enter));
            Assert.Same(simple.getItemList()[2], callback.activated[0]);
            simple.OnKeyDown(new KeyEventArgs(Keys.Right));
            simple.OnKeyDown(new KeyEventArgs(Keys.Left));
            // Right and Left each leave the list through the callback.
            Assert.Equal(1, callback.exitRight);
            Assert.Equal(1, callback.exitLeft);
            // The double-click is expected to activate entry 2 again.
            Assert.True(simple.OnUiDoubleClick(Centre((GBPVRUiElement)renderList[2])));
            Assert.Same(simple.getItemList()[2], callback.activated[1]);
            simple.setItemList(new ArrayList());
            // On an empty list paging and Enter do nothing, and a suggested index beyond the list
            // is ignored.
            simple.OnKeyDown(new KeyEventArgs(Keys.PageDown));
            simple.OnKeyDown(new KeyEventArgs(Keys.Enter));
            Assert.Equal(2, callback.activated.Count);
            Assert.Equal(0, simple.getSelectedItemIndex());
            simple.suggestSelectionIndex(2);
            Assert.Equal(0, simple.getSelectedItemIndex());
        }
    }
}
