/*
 * Stand-in for Windows CE's coredll.dll, which this machine lacks. It holds only the twelve
 * functions that Utils.Native declares and does their work through libgdiplus (which Mono's
 * System.Drawing uses), cairo and Xlib. Built as libcoredll.so beside the assemblies that load
 * the library, where Mono looks for [DllImport("coredll.dll")].
 *
 * Handles as Mono gives them: an HDC from Graphics.GetHdc() is libgdiplus's GpGraphics (busy
 * until ReleaseHdc, so it is painted with cairo on the cairo_t that is its second field), a window
 * handle is the X window id, Font.ToHfont() is a GpFont and a bitmap handle is a GpBitmap.
 */
#include <stdlib.h>
#include <string.h>
#include <glib.h>
#include <cairo.h>
#include <X11/Xlib.h>

typedef struct { float X, Y, Width, Height; } RectF;
typedef struct { int Left, Top, Right, Bottom; } RECT;
typedef struct { int X, Y; } POINT;
typedef struct {
	int bmType, bmWidth, bmHeight, bmWidthBytes;
	unsigned short bmPlanes, bmBitsPixel;
	void *bmBits;
} BITMAP;

/* The head of libgdiplus's GpGraphics: an int-sized enum, then its cairo context. */
typedef struct { int backend; cairo_t *ct; } GraphicsHead;

/* libgdiplus */
typedef struct { unsigned int GdiplusVersion; void *DebugEventCallback; int SuppressBackgroundThread, SuppressExternalCodecs; } GdiplusStartupInput;
int GdiplusStartup (unsigned long *token, const GdiplusStartupInput *input, void *output);
int GdipCreateFromXDrawable_linux (Drawable drawable, Display *display, void **graphics);
int GdipDeleteGraphics (void *graphics);
int GdipCreateBitmapFromScan0 (int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);
int GdipGetImageGraphicsContext (void *image, void **graphics);
int GdipDisposeImage (void *image);
int GdipGetImageWidth (void *image, unsigned int *width);
int GdipGetImageHeight (void *image, unsigned int *height);
int GdipGetImagePixelFormat (void *image, int *format);
int GdipCreateStringFormat (int flags, int language, void **format);
int GdipMeasureString (void *graphics, const gunichar2 *text, int length, void *font, const RectF *layout,
	void *format, RectF *bounds, int *codepointsFitted, int *linesFilled);

#define PIXEL_FORMAT_32BPP_RGB 0x00022009
#define STRETCH_HALFTONE 4
#define DT_CALCRECT 0x00000400

/* A DC this file made: a window DC from GetDC (its graphics is the handle) or a memory DC from
 * CreateCompatibleDC (the record is the handle, its graphics draws on the selected bitmap). */
typedef struct Dc {
	int memory;
	void *graphics;
	void *bitmap;
	int mode;
	struct Dc *next;
} Dc;

/* A font that SelectObject put into a window DC. Mono's Font.ToHfont() hands out the Font's own
 * GpFont, which the Font frees itself, so DeleteObject only forgets it. */
typedef struct FontHandle {
	void *font;
	struct FontHandle *next;
} FontHandle;

static Dc *dcs;
static FontHandle *fonts;
static int default_mode = 1;
static void *selected_font;
static Display *display;

static Display *get_display (void)
{
	if (!display)
		display = XOpenDisplay (NULL);
	return display;
}

/* A bitmap or window DC may be asked for before System.Drawing has started GDI+. */
static void start_gdiplus (void)
{
	static unsigned long token;
	GdiplusStartupInput input = { 1, NULL, 0, 0 };
	if (!token)
		GdiplusStartup (&token, &input, NULL);
}

static Dc *find_dc (void *hdc)
{
	Dc *dc;
	for (dc = dcs; dc; dc = dc->next)
		if ((dc->memory ? (void *) dc : dc->graphics) == hdc)
			return dc;
	return NULL;
}

static Dc *add_dc (int memory, void *graphics)
{
	Dc *dc = calloc (1, sizeof (Dc));
	dc->memory = memory;
	dc->graphics = graphics;
	dc->mode = default_mode;
	dc->next = dcs;
	dcs = dc;
	return dc;
}

static void remove_dc (Dc *dc)
{
	Dc **link;
	for (link = &dcs; *link; link = &(*link)->next)
		if (*link == dc) {
			*link = dc->next;
			break;
		}
	if (dc->graphics)
		GdipDeleteGraphics (dc->graphics);
	free (dc);
}

/* The cairo surface an HDC paints on. */
static cairo_surface_t *dc_surface (void *hdc)
{
	Dc *dc = find_dc (hdc);
	void *graphics = dc ? dc->graphics : hdc;
	if (!graphics)
		return NULL;
	return cairo_get_target (((GraphicsHead *) graphics)->ct);
}

void *GetDC (unsigned long hWnd)
{
	void *graphics = NULL;
	Display *dpy = get_display ();
	if (!dpy)
		return NULL;
	start_gdiplus ();
	if (GdipCreateFromXDrawable_linux (hWnd ? hWnd : DefaultRootWindow (dpy), dpy, &graphics) != 0)
		return NULL;
	add_dc (0, graphics);
	return graphics;
}

int ReleaseDC (unsigned long hWnd, void *hdc)
{
	Dc *dc = find_dc (hdc);
	if (!dc || dc->memory)
		return 0;
	remove_dc (dc);
	return 1;
}

void *CreateCompatibleDC (void *hdc)
{
	return add_dc (1, NULL);
}

int DeleteDC (void *hdc)
{
	Dc *dc = find_dc (hdc);
	if (!dc)
		return 0;
	remove_dc (dc);
	return 1;
}

/* Whether obj is a font that SelectObject has seen; with forget, it is dropped from the list. */
static int known_font (void *obj, int forget)
{
	FontHandle **link, *font;
	for (link = &fonts; *link; link = &(*link)->next)
		if ((*link)->font == obj) {
			if (forget) {
				font = *link;
				*link = font->next;
				free (font);
			}
			return 1;
		}
	return 0;
}

void *SelectObject (void *hdc, void *obj)
{
	void *previous;
	Dc *dc = find_dc (hdc);

	if (dc && dc->memory) {
		previous = dc->bitmap;
		if (dc->graphics)
			GdipDeleteGraphics (dc->graphics);
		dc->graphics = NULL;
		dc->bitmap = obj;
		if (obj)
			GdipGetImageGraphicsContext (obj, &dc->graphics);
		return previous;
	}

	previous = selected_font;
	selected_font = obj;
	if (obj && !known_font (obj, 0)) {
		FontHandle *font = calloc (1, sizeof (FontHandle));
		font->font = obj;
		font->next = fonts;
		fonts = font;
	}
	return previous;
}

int DrawText (void *hdc, const char *text, int count, RECT *rect, int format)
{
	static void *measure_bitmap, *measure_graphics, *string_format;
	gunichar2 *utf16;
	glong length;
	RectF layout, bounds;
	int fitted, lines;

	if (!(format & DT_CALCRECT) || !text || !selected_font)
		return 0;

	if (!measure_graphics) {
		GdipCreateBitmapFromScan0 (1, 1, 0, PIXEL_FORMAT_32BPP_RGB, NULL, &measure_bitmap);
		GdipGetImageGraphicsContext (measure_bitmap, &measure_graphics);
		GdipCreateStringFormat (0, 0, &string_format);
	}

	utf16 = g_utf8_to_utf16 (text, -1, NULL, &length, NULL);
	if (!utf16)
		return 0;
	if (count >= 0 && count < length)
		length = count;

	layout.X = 0;
	layout.Y = 0;
	layout.Width = rect->Right - rect->Left;
	layout.Height = 1000000;
	memset (&bounds, 0, sizeof (bounds));
	GdipMeasureString (measure_graphics, utf16, length, selected_font, &layout, string_format,
		&bounds, &fitted, &lines);
	g_free (utf16);

	rect->Right = rect->Left + (int) (bounds.Width + 0.999f);
	rect->Bottom = rect->Top + (int) (bounds.Height + 0.999f);
	return rect->Bottom - rect->Top;
}

int GetCursorPos (POINT *point)
{
	Window root, child;
	int x, y, winX, winY;
	unsigned int mask;
	Display *dpy = get_display ();

	if (!dpy || !XQueryPointer (dpy, DefaultRootWindow (dpy), &root, &child, &x, &y, &winX, &winY, &mask))
		return 0;
	point->X = x;
	point->Y = y;
	return 1;
}

void *CreateCompatibleBitmap (void *hdc, int width, int height)
{
	void *bitmap = NULL;
	start_gdiplus ();
	if (GdipCreateBitmapFromScan0 (width, height, 0, PIXEL_FORMAT_32BPP_RGB, NULL, &bitmap) != 0)
		return NULL;
	return bitmap;
}

int DeleteObject (void *obj)
{
	if (known_font (obj, 1))
		return 1;
	return obj && GdipDisposeImage (obj) == 0;
}

int GetObject (void *obj, int size, BITMAP *bm)
{
	unsigned int width, height;
	int format;

	if (!obj || size < (int) sizeof (BITMAP) || GdipGetImageWidth (obj, &width) != 0)
		return 0;
	GdipGetImageHeight (obj, &height);
	GdipGetImagePixelFormat (obj, &format);

	memset (bm, 0, sizeof (BITMAP));
	bm->bmWidth = width;
	bm->bmHeight = height;
	bm->bmPlanes = 1;
	bm->bmBitsPixel = (format >> 8) & 0xff;
	bm->bmWidthBytes = ((width * bm->bmBitsPixel + 15) / 16) * 2;
	return sizeof (BITMAP);
}

int SetStretchBltMode (void *hdc, int mode)
{
	int previous;
	Dc *dc = find_dc (hdc);
	int *kept = dc ? &dc->mode : &default_mode;

	previous = *kept;
	*kept = mode;
	return previous;
}

int StretchBlt (void *hdcDest, int xDest, int yDest, int wDest, int hDest,
	void *hdcSrc, int xSrc, int ySrc, int wSrc, int hSrc, unsigned int rop)
{
	cairo_surface_t *source = dc_surface (hdcSrc);
	cairo_surface_t *destination = dc_surface (hdcDest);
	Dc *dc = find_dc (hdcDest);
	int mode = dc ? dc->mode : default_mode;
	cairo_t *cr;

	if (!source || !destination || wSrc == 0 || hSrc == 0)
		return 0;

	cairo_surface_flush (source);
	cr = cairo_create (destination);
	cairo_rectangle (cr, xDest, yDest, wDest, hDest);
	cairo_clip (cr);
	cairo_translate (cr, xDest, yDest);
	cairo_scale (cr, (double) wDest / wSrc, (double) hDest / hSrc);
	cairo_set_source_surface (cr, source, -xSrc, -ySrc);
	cairo_pattern_set_extend (cairo_get_source (cr), CAIRO_EXTEND_PAD);
	cairo_pattern_set_filter (cairo_get_source (cr),
		mode == STRETCH_HALFTONE ? CAIRO_FILTER_GOOD : CAIRO_FILTER_NEAREST);
	cairo_set_operator (cr, CAIRO_OPERATOR_SOURCE);
	cairo_paint (cr);
	cairo_destroy (cr);
	cairo_surface_flush (destination);

	if (display)
		XFlush (display);
	return 1;
}
