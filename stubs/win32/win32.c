/* Stand-in for the Windows system (user32, gdi32, dwmapi, kernel32, shell32) under Mono: the calls LansaLin imports that Mono lacks. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/extensions/XRes.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef int BOOL;
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;

/* libgdiplus (Mono's GDI+): under Mono an HBITMAP is a GpBitmap*, which Image.FromHbitmap clones. */
/* libgdiplus fills more of BitmapData than GDI+ declares (palette, properties, dpi...): room is left for it. */
typedef struct { unsigned width, height; int stride, format; void *scan0; uintptr_t reserved; char more[128]; } BitmapData;
typedef struct { int x, y, w, h; } GpRect;
typedef struct { unsigned version; void *callback; BOOL no_thread, no_codecs; } GdiplusStartupInput;
int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
int GdipCreateBitmapFromScan0(int w, int h, int stride, int format, void *scan0, void **bitmap);
int GdipDisposeImage(void *image);
int GdipGetImageWidth(void *image, unsigned *w);
int GdipGetImageHeight(void *image, unsigned *h);
int GdipGetImagePixelFormat(void *image, int *format);
int GdipBitmapLockBits(void *bitmap, const GpRect *rect, unsigned flags, int format, BitmapData *data);
int GdipBitmapUnlockBits(void *bitmap, BitmapData *data);
int GdipDrawImageRectRectI(void *graphics, void *image, int dx, int dy, int dw, int dh,
    int sx, int sy, int sw, int sh, int unit, void *attributes, void *callback, void *data);
int GdipGetDC(void *graphics, void **hdc);
int GdipReleaseDC(void *graphics, void *hdc);
#define FORMAT_32RGB 0x00022009
#define FORMAT_32ARGB 0x0026200A
#define FORMAT_32PARGB 0x000E200B
#define LOCK_WRITE 2

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;

static int ignore_error(Display *d, XErrorEvent *e) { (void)d; (void)e; return 0; }

/* X requests go through one connection under one lock. Mono keeps its own X error handler, so
   ours (which ignores errors such as a window that is gone) is set only around our requests. */
static Display *x_begin(XErrorHandler *old)
{
    pthread_mutex_lock(&lock);
    if (!display)
        display = XOpenDisplay(NULL);
    *old = XSetErrorHandler(ignore_error);
    return display;
}

static void x_end(XErrorHandler old)
{
    if (display)
        XSync(display, False);
    XSetErrorHandler(old);
    pthread_mutex_unlock(&lock);
}

static BOOL geometry(uintptr_t hwnd, int *x, int *y, int *w, int *h, int *viewable)
{
    BOOL ok = 0;
    XErrorHandler old;
    Display *d = x_begin(&old);
    if (d) {
        Window root = DefaultRootWindow(d), child, win = hwnd ? (Window)hwnd : root;
        XWindowAttributes a;
        if (XGetWindowAttributes(d, win, &a) && XTranslateCoordinates(d, win, root, 0, 0, x, y, &child)) {
            *w = a.width; *h = a.height;
            if (viewable) *viewable = a.map_state == IsViewable;
            ok = 1;
        }
    }
    x_end(old);
    return ok;
}

/* Copies a root-window area into 0xAARRGGBB rows; what lies off the screen stays black. */
static BOOL grab(int sx, int sy, int w, int h, uint32_t *out, int stride)
{
    for (int row = 0; row < h; row++)
        for (int col = 0; col < w; col++) out[row * stride + col] = 0xFF000000u;
    XErrorHandler old;
    Display *d = x_begin(&old);
    BOOL ok = 0;
    if (d) {
        int sw = DisplayWidth(d, DefaultScreen(d)), sh = DisplayHeight(d, DefaultScreen(d));
        int x0 = sx < 0 ? 0 : sx, y0 = sy < 0 ? 0 : sy;
        int x1 = sx + w > sw ? sw : sx + w, y1 = sy + h > sh ? sh : sy + h;
        ok = 1;
        if (x1 > x0 && y1 > y0) {
            XImage *image = XGetImage(d, DefaultRootWindow(d), x0, y0, x1 - x0, y1 - y0, AllPlanes, ZPixmap);
            ok = image != NULL;
            for (int y = 0; image && y < y1 - y0; y++)
                for (int x = 0; x < x1 - x0; x++) {
                    unsigned long p = XGetPixel(image, x, y);
                    out[(y + y0 - sy) * stride + x + x0 - sx] = 0xFF000000u
                        | (p & image->red_mask ? (uint32_t)((p & image->red_mask) * 255 / image->red_mask) << 16 : 0)
                        | (p & image->green_mask ? (uint32_t)((p & image->green_mask) * 255 / image->green_mask) << 8 : 0)
                        | (p & image->blue_mask ? (uint32_t)((p & image->blue_mask) * 255 / image->blue_mask) : 0);
                }
            if (image) XDestroyImage(image);
        }
    }
    x_end(old);
    return ok;
}

/* ---- user32: windows answer from the X server, other calls as for a visible, unchanged window ---- */

BOOL IsWindow(uintptr_t hwnd) { int x, y, w, h; return geometry(hwnd, &x, &y, &w, &h, NULL); }
BOOL IsWindowVisible(uintptr_t hwnd) { int x, y, w, h, v = 0; return geometry(hwnd, &x, &y, &w, &h, &v) && v; }
BOOL IsIconic(uintptr_t hwnd) { (void)hwnd; return 0; }

BOOL GetWindowRect(uintptr_t hwnd, RECT *r)
{
    int x, y, w, h;
    if (!geometry(hwnd, &x, &y, &w, &h, NULL)) return 0;
    r->left = x; r->top = y; r->right = x + w; r->bottom = y + h;
    return 1;
}

BOOL GetClientRect(uintptr_t hwnd, RECT *r)
{
    int x, y, w, h;
    if (!geometry(hwnd, &x, &y, &w, &h, NULL)) return 0;
    r->left = 0; r->top = 0; r->right = w; r->bottom = h;
    return 1;
}

BOOL ClientToScreen(uintptr_t hwnd, POINT *p)
{
    int x, y, w, h;
    if (!geometry(hwnd, &x, &y, &w, &h, NULL)) return 0;
    p->x += x; p->y += y;
    return 1;
}

uintptr_t GetDesktopWindow(void)
{
    XErrorHandler old;
    Display *d = x_begin(&old);
    uintptr_t root = d ? DefaultRootWindow(d) : 0;
    x_end(old);
    return root;
}

/* A property of a window as the X server holds it (XFree it), or NULL. */
static unsigned char *property(Display *d, uintptr_t hwnd, const char *name, Atom *type, unsigned long *n)
{
    unsigned char *value = NULL;
    unsigned long rest;
    int format;
    XGetWindowProperty(d, hwnd, XInternAtom(d, name, False), 0, 1024, False, AnyPropertyType, type, &format, n, &rest, &value);
    return value;
}

typedef BOOL (*WindowProc)(uintptr_t hwnd, intptr_t param);

/* The top-level windows are the root's children, told topmost first as on Windows, outside the lock. */
BOOL EnumWindows(WindowProc proc, intptr_t param)
{
    Window root, parent, *children = NULL;
    unsigned n = 0;
    XErrorHandler old;
    Display *d = x_begin(&old);
    if (d) XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, &n);
    x_end(old);
    for (unsigned i = n; i > 0 && proc(children[i - 1], param); i--) ;
    if (children) XFree(children);
    return 1;
}

static void put_unit(uint16_t *out, int size, int *len, uint32_t unit)
{
    if (out && *len >= size - 1) return;
    if (out) out[*len] = (uint16_t)unit;
    ++*len;
}

/* A window's title, _NET_WM_NAME (UTF-8) or else WM_NAME (Latin-1), as UTF-16 in out: at most
   size - 1 units and a 0. Returns the units written, or with no out the whole title's. */
static int title(uintptr_t hwnd, uint16_t *out, int size)
{
    Atom type = None;
    unsigned long n = 0;
    int len = 0;
    XErrorHandler old;
    Display *d = x_begin(&old);
    unsigned char *s = d ? property(d, hwnd, "_NET_WM_NAME", &type, &n) : NULL;
    if (d && !s) s = property(d, hwnd, "WM_NAME", &type, &n);
    BOOL utf8 = d && type == XInternAtom(d, "UTF8_STRING", False);
    x_end(old);
    for (unsigned long i = 0; s && i < n; i++) {
        uint32_t c = s[i];
        int more = utf8 && c >= 0xC0 ? (c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : 1) : 0;
        if (more) c &= 0x3F >> more;
        for (; more > 0 && i + 1 < n; more--) c = c << 6 | (s[++i] & 0x3F);
        if (c >= 0x10000) { put_unit(out, size, &len, 0xD800 + ((c - 0x10000) >> 10)); c = 0xDC00 + (c & 0x3FF); }
        put_unit(out, size, &len, c);
    }
    if (out) out[len] = 0;
    if (s) XFree(s);
    return len;
}

int GetWindowTextLength(uintptr_t hwnd) { return title(hwnd, NULL, 0); }
int GetWindowText(uintptr_t hwnd, uint16_t *out, int size) { return out && size > 0 ? title(hwnd, out, size) : 0; }

/* The process is the window's _NET_WM_PID, else the one the X server tells for the window's
   connection (X-Resource; Mono sets no _NET_WM_PID), else 0; no thread is told (0). */
unsigned GetWindowThreadProcessId(uintptr_t hwnd, unsigned *pid)
{
    Atom type;
    unsigned long n = 0;
    long count = 0;
    XResClientIdSpec spec = { hwnd, XRES_CLIENT_ID_PID_MASK };
    XResClientIdValue *ids = NULL;
    XErrorHandler old;
    Display *d = x_begin(&old);
    unsigned char *value = d ? property(d, hwnd, "_NET_WM_PID", &type, &n) : NULL;
    if (d && !value) XResQueryClientIds(d, 1, &spec, &count, &ids);
    x_end(old);
    pid_t owner = count > 0 ? XResGetClientPid(ids) : 0;
    if (pid) *pid = value && n ? (unsigned)*(unsigned long *)value : owner > 0 ? (unsigned)owner : 0;
    if (value) XFree(value);
    XResClientIdsDestroy(count, ids);
    return 0;
}

intptr_t SendMessage(uintptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam) { return 0; }
BOOL PostMessage(uintptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam) { return 1; }
BOOL ShowWindow(uintptr_t hwnd, int cmd) { return 1; }
BOOL ShowWindowAsync(uintptr_t hwnd, int cmd) { return 1; }
BOOL SetForegroundWindow(uintptr_t hwnd) { return 1; }
BOOL ReleaseCapture(void) { return 1; }
BOOL ShowScrollBar(uintptr_t hwnd, int bar, BOOL show) { return 1; }
BOOL UpdateLayeredWindow(uintptr_t hwnd, void *dst, void *pt, void *size, void *src, void *srcpt,
    unsigned key, void *blend, unsigned flags) { return 1; }

static void put_utf16(const uint16_t *s)
{
    for (; s && *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) fputc((int)c, stderr);
        else if (c < 0x800) fprintf(stderr, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else if (c < 0x10000) fprintf(stderr, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
        else fprintf(stderr, "%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
}

/* No one is there to click: the box is written to stderr and answered with IDOK. */
int MessageBoxW(uintptr_t owner, const uint16_t *text, const uint16_t *caption, unsigned type)
{
    put_utf16(caption); fputs(": ", stderr); put_utf16(text); fputc('\n', stderr);
    return 1;
}

/* ---- gdi32: device contexts and bitmaps; a screen or window DC reads the X display ---- */

enum { DC_WINDOW = 1, DC_MEMORY, BITMAP };
typedef struct Obj { struct Obj *next; void *handle; int kind; uintptr_t window; void *selected; void *bits; } Obj;
static Obj *objects;
static char stock_bitmap; /* what a new memory DC holds selected, as Windows' 1x1 default bitmap */

static Obj *add_object(int kind, void *handle)
{
    Obj *o = calloc(1, sizeof(Obj));
    o->kind = kind;
    o->handle = handle ? handle : o;
    pthread_mutex_lock(&lock);
    o->next = objects; objects = o;
    pthread_mutex_unlock(&lock);
    return o;
}

static Obj *find_object(void *handle, int kind, int unlink)
{
    pthread_mutex_lock(&lock);
    Obj **p = &objects;
    while (*p && !((*p)->handle == handle && (*p)->kind == kind)) p = &(*p)->next;
    Obj *o = *p;
    if (o && unlink) *p = o->next;
    pthread_mutex_unlock(&lock);
    return o;
}

void *GetDC(uintptr_t hwnd)
{
    uintptr_t window = hwnd ? hwnd : GetDesktopWindow();
    if (!window) return NULL;
    Obj *o = add_object(DC_WINDOW, NULL);
    o->window = hwnd;
    return o->handle;
}

int ReleaseDC(uintptr_t hwnd, void *dc)
{
    Obj *o = find_object(dc, DC_WINDOW, 1);
    free(o);
    return o != NULL;
}

void *CreateCompatibleDC(void *dc)
{
    Obj *o = add_object(DC_MEMORY, NULL);
    o->selected = &stock_bitmap;
    return o->handle;
}

BOOL DeleteDC(void *dc)
{
    Obj *o = find_object(dc, DC_MEMORY, 1);
    free(o);
    return o != NULL;
}

/* A program may ask for a GDI bitmap before System.Drawing has started GDI+ (a second start does nothing). */
static int new_bitmap(int w, int h, int stride, int format, void *scan0, void **bitmap)
{
    static uintptr_t token;
    static const GdiplusStartupInput version1 = { 1 };
    if (!token) GdiplusStartup(&token, &version1, NULL);
    return GdipCreateBitmapFromScan0(w, h, stride, format, scan0, bitmap);
}

void *CreateCompatibleBitmap(void *dc, int w, int h)
{
    void *bitmap = NULL;
    if (w <= 0 || h <= 0 || new_bitmap(w, h, 0, FORMAT_32RGB, NULL, &bitmap) != 0) return NULL;
    add_object(BITMAP, bitmap);
    return bitmap;
}

typedef struct { uint32_t size; int32_t width, height; uint16_t planes, bit_count; } BitmapInfoHeader;

void *CreateDIBSection(void *dc, const BitmapInfoHeader *info, unsigned usage, void **bits, void *section, unsigned offset)
{
    int w = info->width, h = info->height < 0 ? -info->height : info->height;
    void *bitmap = NULL, *memory;
    *bits = NULL;
    if (info->bit_count != 32 || w <= 0 || h <= 0 || !(memory = calloc((size_t)w * h, 4))) return NULL;
    if (new_bitmap(w, h, w * 4, FORMAT_32PARGB, memory, &bitmap) != 0) { free(memory); return NULL; }
    add_object(BITMAP, bitmap)->bits = memory;
    *bits = memory;
    return bitmap;
}

void *SelectObject(void *dc, void *object)
{
    Obj *o = find_object(dc, DC_MEMORY, 0);
    if (!o || !(object == &stock_bitmap || find_object(object, BITMAP, 0))) return NULL;
    void *previous = o->selected;
    o->selected = object;
    return previous;
}

BOOL DeleteObject(void *object)
{
    Obj *o = find_object(object, BITMAP, 1);
    if (!o) return object == &stock_bitmap;
    GdipDisposeImage(o->handle);
    free(o->bits);
    free(o);
    return 1;
}

int GetDeviceCaps(void *dc, int index)
{
    XErrorHandler old;
    Display *d = x_begin(&old);
    int value = 0;
    if (d && (index == 8 || index == 118)) value = DisplayWidth(d, DefaultScreen(d));   /* HORZRES, DESKTOPHORZRES */
    if (d && (index == 10 || index == 117)) value = DisplayHeight(d, DefaultScreen(d)); /* VERTRES, DESKTOPVERTRES */
    x_end(old);
    return value;
}

/* The screen position of a point given in a window DC's coordinates. */
static BOOL source_origin(void *dc, int *x, int *y)
{
    Obj *o = find_object(dc, DC_WINDOW, 0);
    int wx = 0, wy = 0, w, h;
    if (!o || (o->window && !geometry(o->window, &wx, &wy, &w, &h, NULL))) return 0;
    *x += wx; *y += wy;
    return 1;
}

static void *grab_bitmap(int sx, int sy, int w, int h)
{
    void *bitmap = NULL;
    BitmapData data;
    GpRect rect = { 0, 0, w, h };
    if (w <= 0 || h <= 0 || new_bitmap(w, h, 0, FORMAT_32ARGB, NULL, &bitmap) != 0) return NULL;
    if (GdipBitmapLockBits(bitmap, &rect, LOCK_WRITE, FORMAT_32ARGB, &data) != 0) { GdipDisposeImage(bitmap); return NULL; }
    BOOL ok = grab(sx, sy, w, h, data.scan0, data.stride / 4);
    GdipBitmapUnlockBits(bitmap, &data);
    if (!ok) { GdipDisposeImage(bitmap); return NULL; }
    return bitmap;
}

/* Only a copy from a screen or window DC into a memory DC's bitmap is asked for (SRCCOPY). */
BOOL BitBlt(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, unsigned rop)
{
    Obj *o = find_object(dst, DC_MEMORY, 0);
    unsigned bw = 0, bh = 0;
    int format = 0;
    if (!o || o->selected == &stock_bitmap || !source_origin(src, &sx, &sy)) return 0;
    GdipGetImageWidth(o->selected, &bw);
    GdipGetImageHeight(o->selected, &bh);
    GdipGetImagePixelFormat(o->selected, &format); /* 32-bit RGB, ARGB or PARGB: the same layout when opaque */
    if (x < 0) { sx -= x; w += x; x = 0; }
    if (y < 0) { sy -= y; h += y; y = 0; }
    if (x + w > (int)bw) w = (int)bw - x;
    if (y + h > (int)bh) h = (int)bh - y;
    if (w <= 0 || h <= 0) return 1;
    BitmapData data;
    GpRect rect = { x, y, w, h };
    if (GdipBitmapLockBits(o->selected, &rect, LOCK_WRITE, format, &data) != 0) return 0;
    BOOL ok = grab(sx, sy, w, h, data.scan0, data.stride / 4);
    GdipBitmapUnlockBits(o->selected, &data);
    return ok;
}

int SetStretchBltMode(void *dc, int mode) { return 1; }

/* The destination is a GDI+ Graphics' HDC (Graphics.GetHdc), which under Mono is the GpGraphics* itself. */
BOOL StretchBlt(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, int sw, int sh, unsigned rop)
{
    if (!source_origin(src, &sx, &sy)) return 0;
    void *bitmap = grab_bitmap(sx, sy, sw, sh), *hdc = NULL;
    if (!bitmap) return 0;
    GdipReleaseDC(dst, dst);
    BOOL ok = GdipDrawImageRectRectI(dst, bitmap, x, y, w, h, 0, 0, sw, sh, 2 /* UnitPixel */, NULL, NULL, NULL) == 0;
    GdipGetDC(dst, &hdc);
    GdipDisposeImage(bitmap);
    return ok;
}

/* ---- dwmapi, shell32: nothing to change on this host ---- */

int DwmExtendFrameIntoClientArea(uintptr_t hwnd, const void *margins) { return 0; }
int DwmSetWindowAttribute(uintptr_t hwnd, int attribute, const void *value, int size) { return 0; }
void SHChangeNotify(unsigned event, unsigned flags, const void *item1, const void *item2) { }

/* ---- kernel32 ---- */

/* Keeping the display awake resets the X screen saver, as it resets the idle timer on Windows. */
unsigned SetThreadExecutionState(unsigned flags)
{
    static unsigned state = 0x80000000u; /* ES_CONTINUOUS */
    unsigned previous = state;
    XErrorHandler old;
    Display *d = x_begin(&old);
    if (d && (flags & 3)) XResetScreenSaver(d);
    x_end(old);
    if (flags & 0x80000000u) state = flags;
    return previous;
}

/* INI files: the file is read whole, lines end in \n, a \r before it stays out of names and values. */

static char *host_path(const char *path)
{
    char *p = strdup(path);
    for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
    return p;
}

static char *read_file(const char *path)
{
    char *file = host_path(path), *text = NULL;
    FILE *f = fopen(file, "rb");
    free(file);
    if (!f) return calloc(1, 1);
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = calloc(1, n + 1);
    if (fread(text, 1, n, f) != (size_t)n) text[0] = 0;
    fclose(f);
    return text;
}

/* Trims [*start, *end) of blanks; returns its length. */
static int trim(const char **start, const char **end)
{
    while (*start < *end && strchr(" \t\r\n", **start)) (*start)++;
    while (*end > *start && strchr(" \t\r\n", (*end)[-1])) (*end)--;
    return (int)(*end - *start);
}

static BOOL same(const char *s, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - s) == n && strncasecmp(s, name, n) == 0;
}

/* Walks the lines, telling visit of each whether it stands in the section and whether it is a header. */
typedef void (*Visit)(void *state, const char *line, const char *end, const char *key, const char *key_end, BOOL in_section, BOOL header);

static void walk(const char *text, const char *section, Visit visit, void *state)
{
    BOOL in_section = 0;
    for (const char *line = text; *line; ) {
        const char *end = strchr(line, '\n');
        end = end ? end + 1 : line + strlen(line);
        const char *s = line, *e = end;
        BOOL header = 0;
        if (trim(&s, &e) && *s == '[') {
            const char *close = memchr(s, ']', e - s);
            const char *ns = s + 1, *ne = close ? close : e;
            trim(&ns, &ne);
            in_section = same(ns, ne, section);
            header = 1;
        }
        const char *eq = header ? NULL : memchr(s, '=', e - s), *ke = eq ? eq : e;
        trim(&s, &ke);
        visit(state, line, end, s, ke, in_section, header);
        line = end;
    }
}

typedef struct { const char *key; const char *value, *value_end; char *out; size_t used, size; } Lookup;

static void find_key(void *state, const char *line, const char *end, const char *key, const char *key_end, BOOL in_section, BOOL header)
{
    Lookup *l = state;
    if (!in_section || header || l->value || !same(key, key_end, l->key)) return;
    const char *eq = memchr(line, '=', end - line);
    l->value = eq ? eq + 1 : end;
    l->value_end = end;
    trim(&l->value, &l->value_end);
    if (l->value_end - l->value >= 2 && (*l->value == '"' || *l->value == '\'') && l->value_end[-1] == *l->value)
        l->value++, l->value_end--;
}

unsigned GetPrivateProfileString(const char *section, const char *key, const char *def, char *out, unsigned size, const char *path)
{
    if (!out || !size) return 0;
    char *text = read_file(path);
    Lookup l = { key };
    if (section && key) walk(text, section, find_key, &l);
    const char *value = l.value ? l.value : (def ? def : "");
    size_t n = l.value ? (size_t)(l.value_end - l.value) : strlen(value);
    if (n > size - 1) {
        n = size - 1;
        while (n && (value[n] & 0xC0) == 0x80) n--; /* not inside a UTF-8 sequence */
    }
    memcpy(out, value, n);
    out[n] = 0;
    free(text);
    return (unsigned)n;
}

static void list_section(void *state, const char *line, const char *end, const char *key, const char *key_end, BOOL in_section, BOOL header)
{
    Lookup *l = state;
    const char *s = line, *e = end;
    if (!in_section || header || !trim(&s, &e) || *s == ';') return;
    size_t n = (size_t)(e - s);
    if (l->used + n + 2 > l->size) { l->value = s; return; } /* too small: what fits so far stands */
    if (l->value) return;
    memcpy(l->out + l->used, s, n);
    l->used += n;
    l->out[l->used++] = 0;
}

unsigned GetPrivateProfileSection(const char *section, char *out, unsigned size, const char *path)
{
    if (!out || size < 2) return 0;
    char *text = read_file(path);
    Lookup l = { NULL, NULL, NULL, out, 0, size };
    walk(text, section ? section : "", list_section, &l);
    out[l.used] = 0;
    free(text);
    return l.value ? size - 2 : (unsigned)l.used;
}

typedef struct { const char *key, *value; FILE *out; BOOL done, seen; const char *last_end; } Write;

static void write_line(void *state, const char *line, const char *end, const char *key, const char *key_end, BOOL in_section, BOOL header)
{
    Write *w = state;
    if (header && w->seen && !w->done && w->key && w->value) { /* end of the section: add the key there */
        fprintf(w->out, "%s=%s\n", w->key, w->value);
        w->done = 1;
    }
    if (in_section) w->seen = 1;
    if (in_section && (!w->key || (!header && !w->done && same(key, key_end, w->key)))) {
        if (w->key && w->value) fprintf(w->out, "%s=%s\n", w->key, w->value);
        if (w->key) w->done = 1;
        return; /* replaced or removed */
    }
    fwrite(line, 1, end - line, w->out);
    if (end > line && end[-1] != '\n') fputc('\n', w->out);
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    if (!section) return 0;
    char *text = read_file(path), *result = NULL, *file = host_path(path);
    size_t n = 0;
    Write w = { key, value, open_memstream(&result, &n) };
    walk(text, section, write_line, &w);
    if (key && value && !w.done) {
        if (!w.seen) fprintf(w.out, "[%s]\n", section);
        fprintf(w.out, "%s=%s\n", key, value);
    }
    fclose(w.out);
    FILE *f = fopen(file, "wb");
    BOOL ok = f && fwrite(result, 1, n, f) == n;
    if (f && fclose(f) != 0) ok = 0;
    free(result); free(text); free(file);
    return ok;
}
