/*
 * xUnit tests for the static Utils helpers: scaled image copies, GDI bitmap handles, the scale
 * factor, and Bitmap creation, loading and disposal. The scale test changes the static ScaleFactor
 * only inside a separate AppDomain, so the change never reaches the tests that run in the main
 * one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Dallevia.MobileControls.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void DrawImageCopiesSourceRectangleToDestinationRectangleScaled()
        {
            using (var image = new Bitmap(40, 40))
            using (var target = new Bitmap(60, 60))
            {
                using (var g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Red, 10, 10, 10, 10);
                }
                using (var g = Graphics.FromImage(target))
                {
                    g.Clear(Color.Blue);
                    // The 10 x 10 red square at (10, 10) in the source is drawn into 20 x 20 at
                    // (30, 30), which covers pixels 30 to 49.
                    Utils.DrawImage(image, new Rectangle(10, 10, 10, 10), new Rectangle(30, 30, 20, 20), g);
                }
                Assert.Equal(Color.Red.ToArgb(), target.GetPixel(31, 31).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), target.GetPixel(48, 48).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), target.GetPixel(28, 28).ToArgb());
                // Points just inside the target corners are red, and points just outside are still
                // blue.
                Assert.Equal(Color.Blue.ToArgb(), target.GetPixel(52, 52).ToArgb());
            }
        }

        [Fact]
        public void HBitmapsAreMadeResizedAndDisposed()
        {
            // Called with IntPtr.Zero and a size, it returns a handle to a bitmap of that size, 30
            // x 20.
            var hBitmap = Utils.CreateHBitmap(IntPtr.Zero, 30, 20);
            using (var image = Image.FromHbitmap(hBitmap))
                Assert.Equal(new Size(30, 20), image.Size);

            using (var form = Ui.Host(100, 100))
            {
                Assert.True(Utils.ResizeImage(hBitmap, form.Handle, 40, 30));
                // ResizeImage returns true for a live handle and false for IntPtr.Zero.
                Assert.False(Utils.ResizeImage(IntPtr.Zero, form.Handle, 40, 30));
            }
            Assert.True(Utils.DisposeHBitmap(hBitmap));
        }

        [Fact]
        public void ScalingRoundsTheProductOfAFractionalFactor()
        {
            // Same setup as this domain, but its statics, including Utils.ScaleFactor, are its
            // own.
            var domain = AppDomain.CreateDomain("scale", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(ScaleByOneAndAHalf);
                // 10 * 1.5 = 15, and 5 * 1.5 = 7.5 comes back as 8.
                Assert.Equal(new[] { 15, 8 }, (int[])domain.GetData("scaled"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        static void ScaleByOneAndAHalf()
        {
            Utils.ScaleFactor = new SizeF(1.5F, 1.5F);
            // The results go back to the test through domain data, since this method runs inside
            // the other domain.
            AppDomain.CurrentDomain.SetData("scaled", new[] { Utils.ScaleX(10), Utils.ScaleY(5) });
        }

        [Fact]
        public void BitmapsAreCreatedLoadedAndDisposed()
        {
            using (var empty = Utils.CreateBitmap(0, 0))
                Assert.Equal(new Size(1, 1), empty.Size);

            var file = System.IO.Path.GetTempFileName();
            try
            {
                using (var source = Utils.CreateBitmap(3, 2))
                {
                    source.SetPixel(1, 1, Color.Red);
                    source.Save(file, System.Drawing.Imaging.ImageFormat.Png);
                    using (var copy = Utils.LoadBitmap(source))
                        Assert.Equal(Color.Red.ToArgb(), copy.GetPixel(1, 1).ToArgb());
                }
                using (var loaded = Utils.LoadBitmap(file))
                    Assert.Equal(Color.Red.ToArgb(), loaded.GetPixel(1, 1).ToArgb());
            }
            finally
            {
                // The temporary file is deleted even when an assertion fails.
                System.IO.File.Delete(file);
            }
            // DisposeObject must return without throwing when given null.
            Utils.DisposeObject(null);
        }
    }
}
