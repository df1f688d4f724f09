/*
 * Utils gathers static helpers for the controls. It holds a process-wide scale factor used by the
 * rounding ScaleX and ScaleY. It also creates and loads bitmaps, retrying once after a forced
 * garbage collection on OutOfMemoryException. Native wraps GDI functions imported from
 * coredll.dll: its MeasureString selects a control's font into a device context and lets DrawText
 * compute the wrapped text rectangle. DrawImage and ResizeImage copy pixels between device
 * contexts with StretchBlt.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Dallevia.MobileControls.Abstracts;

#endregion

namespace Dallevia.MobileControls {
	public class Utils {

		#region Constants

		/// <summary>
		/// Empty means the factor is not yet fixed; the ScaleFactor accessors replace it on the
		/// first read or write.
		/// </summary>
		private static SizeF _ScaleFactor = System.Drawing.SizeF.Empty;
		#endregion //Constants

		#region Public methods

		public static void DrawImage(Bitmap image, Rectangle srcRect, Rectangle destRect, Graphics g) {
			if(image == null || g == null) {
				return;
			}

			// The destination handle is held for the whole copy and released after the source
			// handle. While a handle is held, GDI+ drawing on that Graphics is not allowed.
			IntPtr deviceDC = g.GetHdc();

			using(Graphics gr = Graphics.FromImage(image)) {
				IntPtr imageDC = gr.GetHdc();
				// SRCCOPY copies source pixels unchanged, stretching srcRect to fill destRect.
				Native.GDI32.StretchBlt(deviceDC,
					destRect.X,
					destRect.Y,
					destRect.Width,
					destRect.Height,
					imageDC,
					srcRect.X,
					srcRect.Y,
					srcRect.Width,
					srcRect.Height,
					Native.GDI32.TernaryRasterOperations.SRCCOPY);

				gr.ReleaseHdc(imageDC);
			}

			g.ReleaseHdc(deviceDC);
		}

		public static bool ResizeImage(IntPtr hBitmap, IntPtr hWnd, int newWidth, int newHeight) {
			if(hBitmap == IntPtr.Zero || hWnd == IntPtr.Zero) {
				return false;
			}
			IntPtr hScreenDC;
			if((hScreenDC = Native.GetDC(IntPtr.Zero)) == IntPtr.Zero) {
				return false;
			}

			// A memory DC compatible with the screen holds the bitmap so StretchBlt can read from
			// it; the previously selected object is kept to be selected back.
			IntPtr hBitmapDC = Native.GDI32.CreateCompatibleDC(hScreenDC);
			IntPtr hOld = Native.SelectObject(hBitmapDC, hBitmap);


			Native.BITMAP bm;
			Native.GetObject(hBitmap, Marshal.SizeOf(typeof(Native.BITMAP)), out bm);
			// A bitmap at least one pixel wide is drawn into the screen DC at the origin with
			// halftone stretching, each side multiplied by 1.3, e.g. 100 by 50 becomes 130 by 65.
			if(bm.bmWidth >= 1) {
				Native.GDI32.SetStretchBltMode(hScreenDC, Native.StretchMode.STRETCH_HALFTONE);
				Native.GDI32.StretchBlt(hScreenDC, 0, 0, (int)(bm.bmWidth * 1.3), (int)(bm.bmHeight * 1.3), hBitmapDC, 0, 0, bm.bmWidth, bm.bmHeight, Native.GDI32.TernaryRasterOperations.SRCCOPY);
				Native.SelectObject(hBitmapDC, hOld);
			}
			Native.GDI32.DeleteDC(hBitmapDC);
			Native.ReleaseDC(IntPtr.Zero, hScreenDC);
			// True is returned whenever both handles and the screen DC were available, whatever
			// the bitmap width.
			return true;
		}

		public static Size MeasureString(Control control, string text, Rectangle rect) {
			return Native.MeasureString(control, text, rect);
		}

		#endregion //Public methods


		#region Public Properties

		public static SizeF ScaleFactor {
			get {
				// Reading before any write locks the factor at (1, 1), and the setter writes only
				// while the factor is still empty. The factor must therefore be set before the
				// first ScaleX, ScaleY or read; later sets are ignored.
				if(_ScaleFactor == System.Drawing.SizeF.Empty) {
					_ScaleFactor = new System.Drawing.SizeF(1F, 1F);
				}
				return _ScaleFactor;
			}
			set {
				if(_ScaleFactor == System.Drawing.SizeF.Empty) {
					_ScaleFactor = value;
				}
			}
		}

		#endregion

		#region Public Methods

		public static int ScaleX(int Value) {
			// The product is rounded, so with a factor of 1.5, 10 scales to 15.
			return (int)Math.Round(Value * ScaleFactor.Width);
		}

		public static int ScaleY(int Value) {
			// Rounded the same way as ScaleX.
			return (int)Math.Round(Value * ScaleFactor.Height);
		}
		#endregion

		#region HelperMethods

		//NOTE: Do not call this method from outside, it's performance will be poor, go for the cache (used internally in BaseControl)
		public static IntPtr CreateHBitmap(IntPtr hDC, int Width, int Height) {
			return Native.GDI32.CreateCompatibleBitmap(hDC, Width, Height);
		}

		public static bool DisposeHBitmap(IntPtr hBitmap) {
			// Returns DeleteObject's success flag for the GDI bitmap handle.
			return Native.GDI32.DeleteObject(hBitmap);
		}

		public static void DisposeObject(IDisposable Obj) {
			// Null is ignored, so property setters can pass a field that was never assigned.
			if(Obj != null) {
				Obj.Dispose();
				Obj = null;
			}
		}

		public static Bitmap CreateBitmap(int Width, int Height) {
			// Only a zero dimension is raised to 1, e.g. 0 by 40 gives a 1 by 40 bitmap.
			if(Width == 0) { Width = 1; }
			if(Height == 0) { Height = 1; }

			Bitmap bmp = null;

			// On OutOfMemoryException the collector and pending finalizers are run and creation is
			// tried once more; a second failure propagates to the caller.
			try {
				bmp = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
			} catch(OutOfMemoryException) {
				GC.Collect();
				GC.WaitForPendingFinalizers();
				bmp = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
			}

			return bmp;
		}

		public static Bitmap LoadBitmap(string ImageName) {
			Bitmap bmp = null;

			// Same single retry after a collection as CreateBitmap.
			try {
				bmp = new Bitmap(ImageName);
			} catch(OutOfMemoryException) {
				GC.Collect();
				GC.WaitForPendingFinalizers();
				bmp = new Bitmap(ImageName);
			}

			return bmp;
		}

		public static Bitmap LoadBitmap(Bitmap Bitmap) {
			Bitmap bmp = null;

			try {
				// new Bitmap(Bitmap) creates a separate bitmap from the given image, with the same
				// single retry.
				bmp = new Bitmap(Bitmap);
			} catch(OutOfMemoryException) {
				GC.Collect();
				GC.WaitForPendingFinalizers();
				bmp = new Bitmap(Bitmap);
			}

			return bmp;
		}
		#endregion

		#region Native Objects
		public class Native {


			#region Native Constants

			/// <summary>
			/// These are DrawText flags. DT_CALCRECT computes the rectangle without drawing,
			/// DT_WORDBREAK wraps at word boundaries within the width, and DT_EDITCONTROL measures
			/// as a multiline edit control does.
			/// </summary>
			const int DT_CALCRECT = 0x00000400;
			const int DT_WORDBREAK = 0x00000010;
			const int DT_EDITCONTROL = 0x00002000;

			#endregion //Native Constants

			[DllImport("coredll.dll")]
			internal static extern bool GetCursorPos(ref Point lpPoint);

			[DllImport("coredll.dll")]
			internal static extern int GetObject(IntPtr hgdiobj, int cbBuffer, out Native.BITMAP lpvObject);

			[DllImport("coredll.dll")]
			internal static extern IntPtr GetDC(IntPtr hWnd);

			[DllImport("coredll.dll")]
			internal static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

			[DllImport("coredll.dll")]
			internal static extern int DrawText(IntPtr hdc, string lpStr, int nCount, ref Rect lpRect, int wFormat);

			[DllImport("coredll.dll")]
			internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);


			#region Native Methods

			public static Size MeasureString(Control control, string text, Rectangle rect) {
				Size sz = Size.Empty;

				// The control's font is selected into its window DC for measuring and the previous
				// font restored before the DC is released; the font handle is then deleted.
				IntPtr hFont = control.Font.ToHfont();
				IntPtr hDC = Native.GetDC(control.Handle);
				using(Graphics g = Graphics.FromHdc(hDC)) {
					IntPtr previousFont = Native.SelectObject(hDC, hFont);
					sz = Native.MeasureString(g, text, rect, control is TextBox);
					Native.SelectObject(hDC, previousFont);
					Native.ReleaseDC(control.Handle, hDC);
				}
				Native.GDI32.DeleteObject(hFont);

				return sz;
			}


			private static Size MeasureString(Graphics gr, string text, Rectangle rect, bool textboxControl) {
				// The incoming rectangle's width limits wrapping, and DrawText rewrites its edges
				// in place to fit the measured text.
				Rect rectangle = new Rect(rect);

				IntPtr hDC = gr.GetHdc();

				int flags = DT_WORDBREAK | DT_CALCRECT;

				// Text boxes add DT_EDITCONTROL to the wrap and calculate flags.
				if(textboxControl) {
					flags |= DT_EDITCONTROL;
				}

				DrawText(hDC, text, text.Length, ref rectangle, flags);
				gr.ReleaseHdc(hDC);

				// The height is Bottom minus Top, plus 6 for text boxes, e.g. a measured height of
				// 42 is returned as 48 for a TextBox.
				return new Size(rectangle.Right - rectangle.Left, rectangle.Bottom - rectangle.Top + (textboxControl ? 6 : 0));
			}

			#endregion

			public class GDI32 {
				public enum TernaryRasterOperations : uint {
					SRCCOPY = 0x00CC0020, /* dest = source                   */
					SRCPAINT = 0x00EE0086, /* dest = source OR dest           */
					SRCAND = 0x008800C6, /* dest = source AND dest          */
					SRCINVERT = 0x00660046, /* dest = source XOR dest          */
					SRCERASE = 0x00440328, /* dest = source AND (NOT dest )   */
					NOTSRCCOPY = 0x00330008, /* dest = (NOT source)             */
					NOTSRCERASE = 0x001100A6, /* dest = (NOT src) AND (NOT dest) */
					MERGECOPY = 0x00C000CA, /* dest = (source AND pattern)     */
					MERGEPAINT = 0x00BB0226, /* dest = (NOT source) OR dest     */
					PATCOPY = 0x00F00021, /* dest = pattern                  */
					PATPAINT = 0x00FB0A09, /* dest = DPSnoo                   */
					PATINVERT = 0x005A0049, /* dest = pattern XOR dest         */
					DSTINVERT = 0x00550009, /* dest = (NOT dest)               */
					BLACKNESS = 0x00000042, /* dest = BLACK                    */
					WHITENESS = 0x00FF0062, /* dest = WHITE                    */
				}

				[DllImport("coredll.dll")]
				internal static extern int SetStretchBltMode(IntPtr hdc, Native.StretchMode Mode);

				[DllImport("coredll.dll")]
				internal static extern bool DeleteDC(IntPtr hdc);

				[DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
				internal static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int width, int height);

				[DllImport("coredll.dll", SetLastError = true)]
				internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);

				[DllImport("coredll.dll")]
				internal static extern bool StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, TernaryRasterOperations dwRop);

				[DllImport("coredll.dll")]
				internal static extern bool DeleteObject(IntPtr hObject);
			} //class GDI32

			#region Structs and Enums

			/// <summary>
			/// Field order matches the Win32 RECT that DrawText reads and writes through ref.
			/// </summary>
			internal struct Rect {
				public int Left;
				public int Top;
				public int Right;
				public int Bottom;

				public Rect(Rectangle r) {
					Left = r.Left;
					Top = r.Top;
					Bottom = r.Bottom;
					Right = r.Right;
				}
			}

			/// <summary>
			/// Field order matches the Win32 BITMAP filled by GetObject, whose buffer size comes
			/// from Marshal.SizeOf.
			/// </summary>
			public struct BITMAP {
				public int bmType;
				public int bmWidth;
				public int bmHeight;
				public int bmWidthBytes;
				public ushort bmPlanes;
				public ushort bmBitsPixel;
				public IntPtr bmBits;
			}

			public enum StretchMode : int {
				STRETCH_ANDSCANS = 1,
				STRETCH_ORSCANS = 2,
				STRETCH_DELETESCANS = 3,
				STRETCH_HALFTONE = 4,
			}
			#endregion

		} //End Native class
		#endregion
	}
}
