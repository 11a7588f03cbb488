/*
 * Tests two skin-driven controls built from the same skin file. One is a button whose render list
 * swaps between a normal and a selected element while an activation animation runs. The other is a
 * static whose image is redrawn in place when its arguments change. Both compare images through
 * Pixels.
 */
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GBPVR.Public;
using GBPVRX2;
using GBPVRX2.UiSupport;
using Xunit;

namespace GBPVR.Tests
{
    public class ControlTests : SkinTest
    {
        SkinHelper2 skin;

        public ControlTests()
        {
            skin = new SkinHelper2(@"Video Library\skin.xml");
        }

        [Fact]
        public void ButtonActivatesAndDeactivatesWithItsAnimation()
        {
            RectangleF position = new RectangleF(3, 16, 24, 6);
            UiButton button = new UiButton(skin, "Recordings", position);

            GBPVRUiElement normal = (GBPVRUiElement)button.GetRenderList()[0];
            // Inactive, the button is drawn narrower and centred: width 24 shrinks to 22.5, so x
            // moves from 3 to 3 + (24 - 22.5) / 2 = 3.75.
            Assert.Equal(new RectangleF(3.75f, 16, 22.5f, 6), normal.rect);

            button.Activate();
            Assert.Equal(UiButton.State.Activating, button.buttonState);
            Assert.True(button.MoreRenderingRequired());
            GBPVRUiElement selected = (GBPVRUiElement)button.GetRenderList()[0];
            Assert.NotSame(normal, selected);
            // The sleep gives the animation time to finish; after it the selected element covers
            // the whole given rectangle.
            Thread.Sleep(100);
            Assert.Equal(position, ((GBPVRUiElement)button.GetRenderList()[0]).rect);
            Assert.True(button.isActive());
            Assert.False(button.MoreRenderingRequired());

            button.Deactivate();
            Assert.True(button.MoreRenderingRequired());
            // Deactivating returns the very element first rendered, not a new one.
            Assert.Same(normal, button.GetRenderList()[0]);
            Thread.Sleep(250);
            button.GetRenderList();
            Assert.Equal(UiButton.State.Inactive, button.buttonState);

            string before = Pixels((Bitmap)button.normalImage);
            button.ChangeName("Guide");
            Assert.Equal("Guide", button.name);
            Assert.NotEqual(before, Pixels((Bitmap)button.normalImage));
            // Renaming redraws the images, so both elements are flagged to be sent again.
            Assert.True(normal.forceRefresh && selected.forceRefresh);
        }

        [Fact]
        public void StaticIsDrawnAgainWhenItsArgumentsChange()
        {
            Hashtable args = new Hashtable();
            args["@screenName"] = "Videos";
            UiStatic screenName = new UiStatic(skin, "ScreenName", args);
            GBPVRUiElement element = (GBPVRUiElement)screenName.GetRenderList()[0];
            Assert.Equal(skin.getPlacementRect("ScreenName"), element.rect);
            string before = Pixels((Bitmap)element.image);

            // An equal copy of the arguments does not mark the static for rendering.
            screenName.SetArgs((Hashtable)args.Clone());
            Assert.False(screenName.needsRendering());

            args["@screenName"] = "Music";
            screenName.SetArgs(args);
            Assert.True(screenName.needsRendering());
            Assert.NotEqual(before, Pixels((Bitmap)element.image));
            // The redrawn image must match a static built fresh with the new arguments.
            Assert.Equal(Pixels((Bitmap)((GBPVRUiElement)new UiStatic(skin, "ScreenName", args).GetRenderList()[0]).image), Pixels((Bitmap)element.image));
        }

        /// <summary>
        /// Reads every second pixel in each direction, column by column, so a quarter of the pixels
        /// go into the string; equal strings only mean equal samples.
        /// </summary>
        public static string Pixels(Bitmap image)
        {
            System.Text.StringBuilder pixels = new System.Text.StringBuilder();
            for (int x = 0; x < image.Width; x += 2)
                for (int y = 0; y < image.Height; y += 2)
                    pixels.Append(image.GetPixel(x, y).ToArgb());
            return pixels.ToString();
        }
    }
}
