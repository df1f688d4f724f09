using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
            Assert.Equal(Color.Red.ToArgb(), label.Layout.GetPixel(25, 10).ToArgb());

            panel.BackColor = Color.Blue;
            panel.Bounds = new Rectangle(0, 0, 210, 200);
            Assert.Equal(Color.Blue.ToArgb(), label.Layout.GetPixel(25, 10).ToArgb());
        }

        [Fact]
        public void LabelDrawsTextAfterAButtonWasMade()
        {
            new Button().Dispose();
            var label = new Label { Text = "Hello" };
            label.Bounds = new Rectangle(0, 0, 100, 30);
            var layout = label.Layout;
            Assert.Contains(Pixels(layout), c => Color.FromArgb(c).R < 100);
        }

        [Fact]
        public void CheckboxClickTogglesCheckedBeforeClickHandlers()
        {
            var box = new Checkbox();
            bool? seen = null;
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
                Assert.Equal("43 %", bar.Text);
                Assert.True(bar.Visible);
                bar.Progress = 0F;
                Assert.False(bar.Visible);
            }
        }

        internal static int[] Pixels(Bitmap bitmap)
        {
            var pixels = new int[bitmap.Width * bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    pixels[y * bitmap.Width + x] = bitmap.GetPixel(x, y).ToArgb();
            return pixels;
        }
    }
}
