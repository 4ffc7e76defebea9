/* user32.c - stand-in for the Win32 user32.dll calls of the panel window
 * (ChildForm), which Mono's own fallback (libMonoSupportW: SendMessage only)
 * lacks. GetWindowDC/ReleaseDC: a GDI+ graphics on the whole X window of a
 * control (the parent of its client window, frame included), on a display
 * connection of its own, so that Graphics.FromHdc draws the selection frame.
 * RedrawWindow: an Expose event on the window (RDW_INVALIDATE) and on its
 * frame (RDW_FRAME), which Mono turns into WM_PAINT and WM_NCPAINT.
 * Messages and mouse capture have no Win32 queue to reach under Mono: those
 * calls do nothing, as Mono's own SendMessage does. X11 and libgdiplus are
 * loaded when first needed (no headers or link-time libraries needed). */
#include "common.h"
#include <dlfcn.h>
#include <stddef.h>

typedef unsigned long XID;
typedef struct { int type; unsigned long serial; int send_event; void *display; XID window; int x, y, width, height, count; long pad[24]; } Expose;
static void *dpy;
static void *(*x_open)(const char *);
static int (*x_tree)(void *, XID, XID *, XID *, XID **, unsigned *);
static int (*x_free)(void *);
static int (*x_flush)(void *);
static int (*x_geometry)(void *, XID, XID *, int *, int *, unsigned *, unsigned *, unsigned *, unsigned *);
static int (*x_send)(void *, XID, int, long, Expose *);
static int (*gdip_create)(XID, void *, void **);
static int (*gdip_delete)(void *);

static int load(void)
{
    void *x11, *gdip;
    if (dpy) return 1;
    x11 = dlopen("libX11.so.6", RTLD_NOW | RTLD_GLOBAL);
    gdip = dlopen("libgdiplus.so.0", RTLD_NOW);
    if (!x11 || !gdip) return 0;
    x_open = (void *(*)(const char *))dlsym(x11, "XOpenDisplay");
    x_tree = (int (*)(void *, XID, XID *, XID *, XID **, unsigned *))dlsym(x11, "XQueryTree");
    x_free = (int (*)(void *))dlsym(x11, "XFree");
    x_flush = (int (*)(void *))dlsym(x11, "XFlush");
    x_geometry = (int (*)(void *, XID, XID *, int *, int *, unsigned *, unsigned *, unsigned *, unsigned *))dlsym(x11, "XGetGeometry");
    x_send = (int (*)(void *, XID, int, long, Expose *))dlsym(x11, "XSendEvent");
    gdip_create = (int (*)(XID, void *, void **))dlsym(gdip, "GdipCreateFromXDrawable_linux");
    gdip_delete = (int (*)(void *))dlsym(gdip, "GdipDeleteGraphics");
    if (!x_open || !x_tree || !x_free || !x_flush || !x_geometry || !x_send || !gdip_create || !gdip_delete) return 0;
    dpy = x_open(NULL);
    return dpy != NULL;
}

static XID frame(void *hwnd)
{
    XID root, parent, *children = NULL;
    unsigned n;
    if (!hwnd || !load() || !x_tree(dpy, (XID)hwnd, &root, &parent, &children, &n)) return 0;
    if (children) x_free(children);
    return parent;
}

static void expose(XID w)
{
    Expose e = { 12 /* Expose */ };
    XID root;
    unsigned border, depth;
    if (!w || !x_geometry(dpy, w, &root, &e.x, &e.y, (unsigned *)&e.width, (unsigned *)&e.height, &border, &depth)) return;
    e.x = e.y = 0;
    e.window = w;
    x_send(dpy, w, 0, 1L << 15 /* ExposureMask */, &e);
}

EXPORT void *GetWindowDC(void *hwnd)
{
    void *g = NULL;
    XID w = frame(hwnd);
    return w && gdip_create(w, dpy, &g) == 0 ? g : NULL;
}

EXPORT int ReleaseDC(void *hwnd, void *hdc)
{
    (void)hwnd;
    if (!hdc || !dpy) return 0;
    gdip_delete(hdc);
    x_flush(dpy);
    return 1;
}

EXPORT intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}

EXPORT int PostMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}

EXPORT int ReleaseCapture(void) { return 1; }
EXPORT void *SetCapture(void *hwnd) { (void)hwnd; return NULL; }
EXPORT int RedrawWindow(void *hwnd, void *rc, void *rgn, unsigned flags)
{
    (void)rc; (void)rgn;
    if (!hwnd || !load()) return 0;
    if (flags & 0x1) expose((XID)hwnd);       /* RDW_INVALIDATE */
    if (flags & 0x400) expose(frame(hwnd));   /* RDW_FRAME */
    x_flush(dpy);
    return 1;
}
