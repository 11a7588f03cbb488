/*
 * Builds a throwaway skin folder on disk from two XML strings and checks how SkinHelper2 reads it.
 * The checks cover composite images drawn to pixels, placements, named colours and brushes, fonts,
 * translations, and the defaults given for names the skin lacks. Relative units are percentages:
 * with the 720x576 screen that SkinTest sets, a 50x50 image is 360x288 pixels. Shapes inside a
 * composite image are placed as percentages of that image, and each pixel check picks a point
 * inside one shape by that rule.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using GBPVRX2;
using Xunit;

namespace GBPVR.Tests
{
    public class SkinHelper2Tests : SkinTest
    {
        /// <summary>
        /// Written as the skin's baseskin.xml; the screen file is expected to also find entries
        /// here, such as the Frame image, the Card placement and the Corner common image.
        /// </summary>
        public const string BaseSkin = @"<settings>
  <TextStyles>
    <TextStyle name='DefaultTextStyle' typeFace='Arial' size='20' style='Regular' />
    <TextStyle name='Title' size='40' style='Bold' color='#0000FF' />
  </TextStyles>
  <NamedColors>
    <NamedColor name='Accent' color='#80FF0000' />
    <NamedColor name='Fade' color='Vertical:#000000-#FFFFFF' />
    <NamedColor name='Bell' color='Vertical:SigmaBell:#000000-#FFFFFF' />
  </NamedColors>
  <NamedValues><NamedValue name='Radius' value='2' /></NamedValues>
  <CommonImages>
    <CommonImage name='Corner'><DrawRect loc='90,90' size='10,10' fillColor='Magenta' /></CommonImage>
  </CommonImages>
  <CompositeImages>
    <CompositeImage name='Frame' size='10,10'><Element name='Inner' loc='1,2' size='3,4' /></CompositeImage>
  </CompositeImages>
  <Placements><Placement name='Card' loc='10,20' /></Placements>
</settings>";

        public const string Screen = @"<settings>
  <CompositeImages>
    <CompositeImage name='Card' size='50,50'>
      <DrawRect loc='0,0' size='50,20' fillColor='#FF0000' />
      <DrawRoundedRect loc='50,0' size='50,20' radius='@Radius' borderWidth='1' borderColor='Blue' fillColor='Lime' />
      <DrawImage loc='0,50' size='25,25' filename='dot.png' />
      <DrawImage loc='25,50' size='25,25' filename='@picture' />
      <DrawCommonImage name='Corner' />
      <DrawText loc='0,22' size='50,26' align='Left' text='@title' textStyle='Title' />
      <DrawTextWithOutline loc='50,22' size='50,26' align='Center' valign='Center' text='XX' textStyle='Title' borderColor='Yellow' outlineWidth='2' />
      <DrawRect loc='50,50' size='40,40' fillColor='Black' visible='@hidden' />
    </CompositeImage>
    <CompositeImage name='MissingFile' size='10,10'>
      <DrawImage loc='0,0' size='50,50' filename='gone.png' />
      <DrawRect loc='50,50' size='50,50' fillColor='Red' />
    </CompositeImage>
    <CompositeImage name='SimpleListNormal' size='40,5'><DrawCommonImage name='Corner' /></CompositeImage>
    <CompositeImage name='SimpleListSelected' size='40,5'><DrawRect loc='0,0' size='100,100' fillColor='Red' /></CompositeImage>
    <CompositeImage name='SimpleListSelectedInactive' size='40,5'><DrawRect loc='0,0' size='100,100' fillColor='Gray' /></CompositeImage>
  </CompositeImages>
  <Placements>
    <Placement name='Pos' loc='12.5, 7' />
    <Placement name='Simple' loc='5,10' size='40,5' offset='6' rows='3' />
  </Placements>
</settings>";

        // a skin folder 'Test' of the test's own, beside a 'Blue' one that only holds fallback.xml
        public static string MakeTestSkin()
        {
            // A fresh folder per call keeps one test's skin files apart from another's.
            string root = TempDir();
            Directory.CreateDirectory(Path.Combine(root, "Test", "screens"));
            Directory.CreateDirectory(Path.Combine(root, "Blue"));
            File.WriteAllText(Path.Combine(root, "Test", "baseskin.xml"), BaseSkin);
            File.WriteAllText(Path.Combine(root, "Test", "screens", "screen.xml"), Screen);
            File.WriteAllText(Path.Combine(root, "Blue", "fallback.xml"), "<settings><Placements><Placement name='Only' loc='1,2' size='3,4' /></Placements></settings>");
            Bitmap dot = new Bitmap(4, 4);
            Graphics.FromImage(dot).Clear(Color.Blue);
            dot.Save(Path.Combine(root, "Test", "screens", "dot.png"));
            // Makes "Test" the current skin under root; screen files it lacks are then looked up
            // in the Blue folder.
            SkinHelper2.setSkinDirectories(root, "Test");
            return root;
        }

        [Fact]
        public void RendersCompositeImagesFromTheSkin()
        {
            string root = MakeTestSkin();
            File.WriteAllText(Path.Combine(root, "language.xml"), "<language><translate originalText='Hello' translatedText='Bonjour' /></language>");
            // The language file is set before the SkinHelper2 is built and put back afterwards,
            // because the setting goes through a static call and would otherwise reach later
            // tests.
            SkinHelper2.setDefaultLanguageFile(Path.Combine(root, "language.xml"));
            SkinHelper2 skin = new SkinHelper2(@"screens\screen.xml");
            SkinHelper2.setDefaultLanguageFile("language.xml");

            Bitmap yellow = new Bitmap(4, 4);
            Graphics.FromImage(yellow).Clear(Color.Yellow);
            Hashtable args = new Hashtable();
            args["@picture"] = yellow;
            args["@title"] = "Hello";
            args["@hidden"] = false;
            Bitmap card = (Bitmap)skin.getNamedImage("Card", args);

            // The 50x50 card covers 50% of 720 by 50% of 576, which is 360 by 288 pixels.
            Assert.Equal(new Size(360, 288), card.Size);
            // The red rect spans x 0 to 180 and y 0 to 57.6, so (20, 20) falls inside it; the lime
            // fill spans x 180 to 360 of the same rows, which holds (270, 30).
            Assert.Equal(Color.Red.ToArgb(), card.GetPixel(20, 20).ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), card.GetPixel(270, 30).ToArgb());
            // Both images cover y 144 to 216; dot.png covers x 0 to 90 and @picture covers x 90 to
            // 180.
            Assert.Equal(Color.Blue.ToArgb(), card.GetPixel(45, 180).ToArgb());
            Assert.Equal(Color.Yellow.ToArgb(), card.GetPixel(135, 180).ToArgb());
            // Corner spans x 324 to 360 and y 259.2 to 288.
            Assert.Equal(Color.Magenta.ToArgb(), card.GetPixel(350, 280).ToArgb());
            // The black rect would cover (250, 200), but @hidden is false, so that spot stays
            // transparent.
            Assert.Equal(0, card.GetPixel(250, 200).A);
            // The text boxes cover y 63.36 to 138.24, split at x 180; blue Title text should fill
            // the left box and the yellow outline should show in the right one.
            Assert.True(CountPixels(card, new Rectangle(0, 64, 180, 74), c => c.B > 200 && c.R < 80) > 20);
            Assert.True(CountPixels(card, new Rectangle(180, 64, 180, 74), c => c.R > 200 && c.G > 200 && c.B < 80) > 20);
            Assert.Equal("Bonjour", skin.getTranslation("Hello"));
        }

        [Fact]
        public void AnswersPlacementsSizesColoursAndFonts()
        {
            MakeTestSkin();
            SkinHelper2 skin = new SkinHelper2(@"screens\screen.xml");

            // The Card placement gives only loc 10,20, and the 50,50 size matches the Card
            // composite image.
            Assert.Equal(new RectangleF(10, 20, 50, 50), skin.getPlacementRect("Card"));
            Assert.Equal(new PointF(12.5f, 7), skin.getPlacementPos("Pos"));
            Assert.True(skin.checkPlacementRectDefined("Pos"));
            Assert.False(skin.checkPlacementRectDefined("Nowhere"));
            Assert.True(skin.checkCompositeImageDefined("Card"));
            Assert.False(skin.isNamedImageEmpty("Card"));
            Assert.True(skin.isNamedImageEmpty("Nothing"));
            Assert.Equal(new SizeF(50, 50), skin.getNamedImageRelativeSize("Card"));
            Assert.Equal(new Size(360, 288), skin.getNamedImagePixelSize("Card"));
            Assert.Equal(Color.FromArgb(128, 255, 0, 0), skin.getNamedColor("Accent"));
            // A name that is not in the skin but is written as a hex colour is read as that
            // colour.
            Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56), skin.getNamedColor("#123456"));
            Assert.IsType<LinearGradientBrush>(skin.getNamedBrush("Fade"));
            // a sigma bell is lightest in the middle, and starts and ends with the first colour
            Bitmap bell = new Bitmap(10, 100);
            Graphics.FromImage(bell).FillRectangle(skin.getNamedBrush("Bell", new Rectangle(0, 0, 10, 100)), 0, 0, 10, 100);
            Assert.True(bell.GetPixel(5, 98).R < 60);
            Assert.Equal(Color.Black.ToArgb(), ((LinearGradientBrush)skin.getNamedBrush("Bell")).LinearColors[0].ToArgb());
            Font title = skin.getNamedFont("Title");
            // The font size is expected to be the skin's 40 times 576/400, which is 57.6.
            Assert.Equal(40 * 576 / 400.0, title.Size, 3);
            Assert.True(title.Bold);
            Assert.Equal(Color.Blue.ToArgb(), ((SolidBrush)skin.getNamedFontBrush("Title")).Color.ToArgb());

            // a screen file that the current skin lacks comes from the default skin
            Assert.Equal(new RectangleF(1, 2, 3, 4), new SkinHelper2("fallback.xml").getPlacementRect("Only"));
        }

        [Fact]
        public void FallsBackWhereTheSkinLacksAnEntry()
        {
            string root = MakeTestSkin();
            SkinHelper2 skin = new SkinHelper2(@"screens\screen.xml");

            // Frame appears only in the base skin, yet the screen's helper still returns its
            // element rects.
            Assert.Equal(new RectangleF(1, 2, 3, 4), skin.getNamedImageElementRects("Frame")["Inner"]);
            // An unknown placement gives the whole 100x100 screen for its rect and (0, 0) for its
            // position.
            Assert.Equal(new RectangleF(0, 0, 100, 100), skin.getPlacementRect("Nowhere"));
            Assert.Equal(new PointF(0, 0), skin.getPlacementPos("Nowhere"));
            Assert.Equal(new SizeF(100, 100), skin.getNamedImageRelativeSize("Nothing"));
            Assert.Equal(new Size(720, 576), skin.getNamedImagePixelSize("Nothing"));
            Assert.Equal(new Size(20, 20), skin.getNamedImage("Nothing", new Hashtable()).Size);
            // an image file that the skin names and lacks is left out, and the rest is drawn
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)skin.getNamedImage("MissingFile", new Hashtable())).GetPixel(54, 43).ToArgb());
            // a file that isn't an image loads as none, and isn't held open
            string notes = Path.Combine(root, "Test", "screens", "notes.png");
            File.WriteAllText(notes, "not an image");
            Assert.Null(skin.loadImageFromFile("notes.png"));
            // Opening with FileShare.None throws if any handle is still open, so this line
            // succeeds only if the failed load released the file.
            File.Open(notes, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
        }

        /// <summary>
        /// Counts matching pixels over the half-open area, Left to Right and Top to Bottom.
        /// </summary>
        public static int CountPixels(Bitmap image, Rectangle area, Func<Color, bool> match)
        {
            int count = 0;
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (match(image.GetPixel(x, y))) count++;
            return count;
        }
    }
}
