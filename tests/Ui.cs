using System;
using System.Collections.Generic;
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
        [DllImport("libX11.so.6")] static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);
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
            // Keys go to the form whatever the pointer is over, as on a device.
            XSetInputFocus(Display, form.Handle, 1, IntPtr.Zero);
            XFlush(Display);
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

        /// <summary>The arrow keys' X keysyms.</summary>
        public static readonly Dictionary<Keys, int> Arrows = new Dictionary<Keys, int>
            { { Keys.Left, 0xff51 }, { Keys.Up, 0xff52 }, { Keys.Right, 0xff53 }, { Keys.Down, 0xff54 } };

        /// <summary>Types X keysyms (a character's code for Latin-1, 0xff08 Backspace, 0xff09 Tab, 0xff0d Return).</summary>
        public static void Type(params int[] keysyms)
        {
            foreach (var keysym in keysyms)
            {
                var code = XKeysymToKeycode(Display, (IntPtr)keysym);
                XTestFakeKeyEvent(Display, code, true, UIntPtr.Zero);
                XTestFakeKeyEvent(Display, code, false, UIntPtr.Zero);
                XFlush(Display);
                Loop();
            }
        }

        /// <summary>
        /// Runs Application.Run's message loop for a moment. Unlike DoEvents it offers each key to
        /// the focused control's IsInputKey and then to ProcessDialogKey, as a program's loop does.
        /// </summary>
        static void Loop(int milliseconds = 30)
        {
            var context = new ApplicationContext();
            var timer = new System.Windows.Forms.Timer { Interval = milliseconds };
            timer.Tick += (s, e) => { timer.Dispose(); context.ExitThread(); };
            timer.Start();
            Application.Run(context);
        }
    }
}
