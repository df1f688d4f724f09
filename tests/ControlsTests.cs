/*
 * xUnit tests for the single controls: Label, ScrollingLabel, Checkbox, ProgressBar, Button,
 * TextBox, PictureBox and the background of Panel. They check each control through its offscreen
 * Layout bitmap, and for a few cases through what the screen shows, using the two pixel helpers at
 * the end of the class. ContainersTests imports these helpers statically. Tests that need focus,
 * pointer or keyboard input put the controls on a window from Ui.Host and drive it through Ui.
 * Tests that only read Layout set bounds without a window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Dallevia.MobileControls.Tests
{
    public class ControlsTests
    {
        [Fact]
        public void TransparentLabelShowsItsPanelsBackground()
        {
            var panel = new Panel { BackColor = Color.Red };
            var label = new Label();
            panel.Controls.Add(label);
            panel.Bounds = new Rectangle(0, 0, 200, 200);
            label.Bounds = new Rectangle(10, 10, 50, 20);

            Assert.True(label.IsTransparent);
            // The label's Layout at (25, 10) shows the panel's red, since a transparent label has
            // no background of its own.
            Assert.Equal(Color.Red.ToArgb(), label.Layout.GetPixel(25, 10).ToArgb());

            panel.BackColor = Color.Blue;
            // After the panel's colour and width both change, the label's Layout shows the new
            // blue.
            panel.Bounds = new Rectangle(0, 0, 210, 200);
            Assert.Equal(Color.Blue.ToArgb(), label.Layout.GetPixel(25, 10).ToArgb());
        }

        [Fact]
        public void LabelDrawsTextAfterAButtonWasMade()
        {
            // A Button is made and disposed first, and a Label made afterwards must still draw
            // text.
            new Button().Dispose();
            var label = new Label { Text = "Hello" };
            label.Bounds = new Rectangle(0, 0, 100, 30);
            var layout = label.Layout;
            // Text is detected as any pixel whose red part is below 100.
            Assert.Contains(Pixels(layout), c => Color.FromArgb(c).R < 100);
        }

        [Fact]
        public void CheckboxClickTogglesCheckedBeforeClickHandlers()
        {
            var box = new Checkbox();
            bool? seen = null;
            // The handler reads Checked while the click runs; seen == true proves the toggle
            // happened before the Click handlers.
            box.Click += (s, e) => seen = box.Checked;
            using (Ui.Host(200, 100, box))
            {
                box.Bounds = new Rectangle(10, 10, 100, 20);
                Ui.Click(box, 5, 5);
                Assert.True(box.Checked);
                Assert.Equal(true, seen);
            }
        }

        [Fact]
        public void ProgressBarShowsRoundedPercentAndHidesAtZero()
        {
            var bar = new ProgressBar();
            using (Ui.Host(200, 100, bar))
            {
                bar.Bounds = new Rectangle(0, 0, 100, 20);
                bar.Progress = 42.6F;
                // 42.6 is shown rounded, as "43 %".
                Assert.Equal("43 %", bar.Text);
                Assert.True(bar.Visible);
                bar.Progress = 0F;
                // A progress of 0 hides the bar.
                Assert.False(bar.Visible);
            }
        }

        [Fact]
        public void LabelTextSizeGrowsWithTheTextAndWraps()
        {
            var label = new Label { Text = "Short" };
            label.Bounds = new Rectangle(0, 0, 150, 20);
            var small = label.TextSize;
            label.Text = "Short and longer";
            var longer = label.TextSize;
            Assert.True(longer.Width > small.Width && small.Height > 0);
            label.Text = "A text much too wide to stand on one line of this label";
            // The long text does not fit the 150-pixel width, so it wraps and TextSize grows
            // taller.
            Assert.True(label.TextSize.Height > longer.Height);
        }

        [Fact]
        public void CursorPositionIsInClientCoordinates()
        {
            var label = new Label();
            using (Ui.Host(200, 200, label))
            {
                label.Bounds = new Rectangle(20, 30, 100, 100);
                Cursor.Position = label.PointToScreen(new Point(7, 9));
                Ui.Pump();
                // CursorPosition is relative to the label: screen point label.PointToScreen((7,
                // 9)) reads back as (7, 9).
                Assert.Equal(new Point(7, 9), label.CursorPosition);
            }
        }

        [Fact]
        public void LeftRightScrollingLabelScrollsOnlyTextWiderThanIt()
        {
            var label = new ScrollingLabel();
            using (Ui.Host(200, 100, label))
            {
                label.Bounds = new Rectangle(0, 0, 100, 20);
                label.Text = "Fits";
                var first = Pixels(label.Layout);
                Ui.Pump(500);
                // Text that fits stays still: Layout is unchanged after 500 ms.
                Assert.Equal(first, Pixels(label.Layout));

                label.Text = "A text far wider than the label that holds it";
                first = Pixels(label.Layout);
                Ui.Pump(500);
                // Text wider than the label scrolls, so Layout changes within 500 ms.
                Assert.NotEqual(first, Pixels(label.Layout));
            }
        }

        [Fact]
        public void UpDownScrollingLabelScrollsByKeysWithinItsText()
        {
            var label = new ScrollingLabel { ScrollDirection = ScrollDirection.UpDown };
            using (Ui.Host(200, 100, label))
            {
                label.Bounds = new Rectangle(0, 0, 100, 40);
                // Seven lines do not fit in 40 pixels, so there is text below the first view to
                // scroll to.
                label.Text = "One\nTwo\nThree\nFour\nFive\nSix\nSeven";
                label.Focus();
                var top = Pixels(label.Layout);
                Func<Keys, int[]> press = key => { Ui.Type(Ui.Arrows[key]); return Pixels(label.Layout); };

                Assert.NotEqual(top, press(Keys.Down));
                for (int i = 0; i < 5; i++) press(Keys.Down);
                var bottom = Pixels(label.Layout);
                // After seven Downs a further Down leaves the picture unchanged, so scrolling
                // stops at the end of the text.
                Assert.Equal(bottom, press(Keys.Down));
                Assert.NotEqual(bottom, press(Keys.Up));
                for (int i = 0; i < 5; i++) press(Keys.Up);
                // Seven Ups from the bottom bring back the first picture, and scrolling never goes
                // above the start.
                Assert.Equal(top, press(Keys.Up));
            }
        }

        [Fact]
        public void GroupedButtonsActAsARadioGroup()
        {
            var panel = new Panel();
            var one = new Button { InGroup = true, Text = "One" };
            var two = new Button { InGroup = true, Text = "Two" };
            // The label is in the panel but not in the group; only the two InGroup buttons act as
            // a radio group.
            panel.Controls.Add(new Label { Text = "Pick" });
            panel.Controls.Add(one);
            panel.Controls.Add(two);
            using (Ui.Host(200, 100, panel))
            {
                panel.Bounds = new Rectangle(0, 0, 200, 100);
                one.Bounds = new Rectangle(0, 30, 90, 30);
                two.Bounds = new Rectangle(100, 30, 90, 30);
                Ui.Click(one, 10, 10);
                Assert.True(one.Pressed);
                Assert.False(two.Pressed);
                Ui.Click(two, 10, 10);
                Assert.False(one.Pressed);
                Assert.True(two.Pressed);
            }
        }

        [Fact]
        public void BackgroundImageFillsTheAreaInsideItsPadding()
        {
            var image = new Bitmap(10, 10);
            using (var g = Graphics.FromImage(image))
                g.Clear(Color.Red);
            // Padding is left 10, top 12, right 14, bottom 16, so in 100 x 80 the image fills x 10
            // to 86 (100 - 14) and y 12 to 64 (80 - 16).
            var panel = new Panel { Background = image, BackgroundPadding = new Padding(10, 12, 14, 16) };
            panel.Bounds = new Rectangle(0, 0, 100, 80);
            var layout = panel.Layout;
            // Red has no green, so a green part below 128 marks the image and not the
            // surroundings.
            Func<int, int, bool> red = (x, y) => layout.GetPixel(x, y).G < 128;
            // Points just inside each side, at x 14 and 82 and at y 16 and 60, are red; those just
            // outside, at x 6 and 90 and at y 8 and 68, are not.
            Assert.True(red(14, 40) && red(82, 40) && red(50, 16) && red(50, 60));
            Assert.False(red(6, 40) || red(90, 40) || red(50, 8) || red(50, 68));
        }

        [Fact]
        public void TextBoxTakesTypedKeys()
        {
            var first = new TextBox();
            var second = new TextBox { MaskSymbol = '*' };
            using (Ui.Host(200, 100, first, second))
            {
                first.Bounds = new Rectangle(0, 0, 150, 30);
                second.Bounds = new Rectangle(0, 40, 150, 30);
                Ui.Click(first, 10, 10);
                Assert.True(first.Focused);
                // From this sequence the single-line box keeps only "abd"; 0xff08 and 0xff0d sit
                // between c and d.
                Ui.Type('a', 'b', 'c', 0xff08, 0xff0d, 'd');
                Assert.Equal("abd", first.Text);
                first.MultiLine = true;
                // With MultiLine set, 0xff0d followed by 'e' puts a newline before 'e'.
                Ui.Type(0xff0d, 'e');
                Assert.Equal("abd\ne", first.Text);

                var withCaret = Pixels(first.Layout);
                // 0xff09 moves focus to the second box, and the first box's Layout changes once it
                // loses focus.
                Ui.Type(0xff09);
                Assert.True(second.Focused);
                Assert.NotEqual(withCaret, Pixels(first.Layout));
                Ui.Type('x', 'y');
                var masked = Pixels(second.Layout);
                second.Text = "zz";
                // Any two-character text looks the same under the mask, so "zz" draws exactly like
                // "xy".
                Assert.Equal(masked, Pixels(second.Layout));
                second.MaskSymbol = '\0';
                // A MaskSymbol of '\0' turns masking off, and the text itself is drawn.
                Assert.NotEqual(masked, Pixels(second.Layout));
            }
        }

        [Fact]
        public void HtmlIsStrippedToText()
        {
            // Tags and their attributes are removed, &nbsp; and runs of whitespace become single
            // spaces, and the blank line collapses to one newline.
            Assert.Equal("Hello big world\nnext", Label.HtmlToText("<p class=\"a\">Hello\t&nbsp;<b\n>big</b> world\n\nnext</p>"));
            Assert.Equal("", Label.HtmlToText(null));
            Assert.Equal("", Label.HtmlToText(""));
            var label = new Label { HtmlText = "<i>it's</i>" };
            // Setting HtmlText stores the stripped text in Text; the apostrophe is kept.
            Assert.Equal("it's", label.Text);
        }

        [Fact]
        public void ButtonShowsItsPressedLookAndSlidingOffCancels()
        {
            // The 10 x 20 image is lime on top and blue below.
            var image = new Bitmap(10, 20);
            using (var g = Graphics.FromImage(image))
            {
                g.Clear(Color.Lime);
                g.FillRectangle(Brushes.Blue, 0, 10, 10, 10);
            }
            var button = new Button { Background = image };
            using (Ui.Host(200, 100, button))
            {
                button.Bounds = new Rectangle(10, 10, 80, 30);
                Func<Color> look = () => button.Layout.GetPixel(5, 15);
                // Unpressed, the button shows the lime half of the image.
                Assert.Equal(Color.Lime.ToArgb(), look().ToArgb());
                Ui.MoveTo(button, 40, 15);
                Ui.Button(true);
                Assert.True(button.Pressed);
                // Pressed, it shows the blue half.
                Assert.Equal(Color.Blue.ToArgb(), look().ToArgb());
                Ui.MoveTo(button, 150, 15);
                // Moving the pointer off the button while the mouse button is still down releases
                // Pressed.
                Assert.False(button.Pressed);
                Ui.Button(false);
                // After the release the lime half is shown again.
                Assert.Equal(Color.Lime.ToArgb(), look().ToArgb());
            }
        }

        [Fact]
        public void PictureBoxCheckboxAndProgressBarDrawTheirParts()
        {
            var picture = new PictureBox();
            var box = new Checkbox { Image = new Bitmap(16, 16) };
            var bar = new ProgressBar();
            using (var g = Graphics.FromImage(box.Image))
                g.Clear(Color.Lime);
            using (Ui.Host(200, 100, picture, box, bar))
            {
                picture.Bounds = new Rectangle(0, 0, 20, 20);
                box.Bounds = new Rectangle(0, 30, 100, 20);
                bar.Bounds = new Rectangle(0, 60, 100, 20);
                var image = new Bitmap(10, 10);
                using (var g = Graphics.FromImage(image))
                    g.Clear(Color.Red);
                picture.Image = image;
                Assert.Equal(Color.Red.ToArgb(), picture.Layout.GetPixel(5, 5).ToArgb());

                // The checkbox's lime image is drawn at its left edge.
                Assert.Equal(Color.Lime.ToArgb(), box.Layout.GetPixel(1, 10).ToArgb());
                var unchecked_ = Pixels(box.Layout);
                box.Checked = true;
                Assert.NotEqual(unchecked_, Pixels(box.Layout));

                bar.Progress = 50F;
                Assert.Equal(Color.DarkGray.ToArgb(), bar.Layout.GetPixel(10, 3).ToArgb());
                // At 50 %, x 10 lies in the dark gray filled part and x 90 in the white empty part
                // of the 100-wide bar.
                Assert.Equal(Color.White.ToArgb(), bar.Layout.GetPixel(90, 3).ToArgb());
            }
        }

        [Fact]
        public void OpaqueControlPaintsItsLayoutOnScreen()
        {
            var panel = new Panel { BackColor = Color.Red };
            using (Ui.Host(100, 100, panel))
            {
                panel.Bounds = new Rectangle(10, 10, 50, 50);
                panel.Refresh();
                Ui.Pump(100);
                // Refresh followed by a 100 ms pump must put the panel's red on the screen itself,
                // not only in its Layout.
                Assert.Equal(Color.Red.ToArgb(), ScreenPixel(panel, 25, 25));
            }
        }

        /// <summary>The colour the screen shows at a control's point, read from the screen, not from Layout.</summary>
        internal static int ScreenPixel(Control control, int x, int y)
        {
            // A one-pixel bitmap receives the single screen pixel under the control's point.
            using (var screen = new Bitmap(1, 1))
            {
                using (var g = Graphics.FromImage(screen))
                    g.CopyFromScreen(control.PointToScreen(new Point(x, y)), Point.Empty, new Size(1, 1));
                return screen.GetPixel(0, 0).ToArgb();
            }
        }

        internal static int[] Pixels(Bitmap bitmap)
        {
            // Row-major order: pixel (x, y) is at y * Width + x, so in a 100-wide bitmap (5, 2) is
            // at 205.
            var pixels = new int[bitmap.Width * bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    pixels[y * bitmap.Width + x] = bitmap.GetPixel(x, y).ToArgb();
            return pixels;
        }
    }
}
