using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Dallevia.MobileControls.Tests
{
    /// <summary>
    /// Hosts controls in a shown Form and plays real pointer and key input through the X server
    /// (XTest), so every event takes Mono's own message path.
    /// </summary>
    static class Ui
    {
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, UIntPtr delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, UIntPtr delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, UIntPtr delay);

        static readonly IntPtr Display = XOpenDisplay(IntPtr.Zero);

        public static Form Host(int width, int height, params Control[] controls)
        {
            var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(width, height) };
            form.Controls.AddRange(controls);
            form.Show();
            Pump(100);
            return form;
        }

        public static void Pump(int milliseconds = 30)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            do { Application.DoEvents(); Thread.Sleep(5); } while (DateTime.Now < end);
        }

        public static void MoveTo(Control control, int x, int y)
        {
            var p = control.PointToScreen(new Point(x, y));
            XTestFakeMotionEvent(Display, -1, p.X, p.Y, UIntPtr.Zero);
            XFlush(Display);
            Pump();
        }

        public static void Button(bool press)
        {
            XTestFakeButtonEvent(Display, 1, press, UIntPtr.Zero);
            XFlush(Display);
            Pump();
        }

        public static void Click(Control control, int x, int y)
        {
            // Waits out the double-click time, so each click counts as a single one.
            Pump(SystemInformation.DoubleClickTime + 50);
            MoveTo(control, x, y);
            Button(true);
            Button(false);
        }

        /// <summary>Types X keysyms (a character's code for Latin-1, 0xff08 Backspace, 0xff09 Tab, 0xff0d Return).</summary>
        public static void Type(params int[] keysyms)
        {
            foreach (var keysym in keysyms)
            {
                var code = XKeysymToKeycode(Display, (IntPtr)keysym);
                XTestFakeKeyEvent(Display, code, true, UIntPtr.Zero);
                XTestFakeKeyEvent(Display, code, false, UIntPtr.Zero);
                XFlush(Display);
                Pump();
            }
        }
    }
}
