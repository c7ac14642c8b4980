/* Stand-in for the two User32.dll calls that volume makes, FindWindow and PostMessage, for Mono on
 * X11. Built as libUser32.so beside volume.exe. Each call opens the display and closes it again,
 * so it may be called from any thread. */
#include <string.h>
#include <X11/Xlib.h>

/* A window may close between two requests: its BadWindow is passed over, not fatal. */
static int pass(Display *display, XErrorEvent *error)
{
    return 0;
}

/* The window below w whose WM_NAME is name, or 0. */
static Window named(Display *display, Window w, const char *name)
{
    Window root, parent, *children, found = 0;
    unsigned int count, i;
    char *title;
    if (XFetchName(display, w, &title)) {
        int same = strcmp(title, name) == 0;
        XFree(title);
        if (same)
            return w;
    }
    if (!XQueryTree(display, w, &root, &parent, &children, &count))
        return 0;
    for (i = 0; i < count && !found; i++)
        found = named(display, children[i], name);
    if (children)
        XFree(children);
    return found;
}

/* The handle Mono's Windows Forms knows the form by: the client window, the one child of the
 * window named lpWindowName. */
unsigned long FindWindow(const char *lpClassName, const char *lpWindowName)
{
    Display *display = XOpenDisplay(NULL);
    Window root, parent, *children = NULL, w, hWnd = 0;
    unsigned int count = 0;
    XErrorHandler handler;
    if (!display)
        return 0;
    handler = XSetErrorHandler(pass);
    w = named(display, DefaultRootWindow(display), lpWindowName);
    if (w && XQueryTree(display, w, &root, &parent, &children, &count) && count == 1)
        hWnd = children[0];
    if (children)
        XFree(children);
    XCloseDisplay(display);
    XSetErrorHandler(handler);
    return hWnd;
}

/* Mono's X11 driver takes this ClientMessage as a posted message and dispatches it to hWnd. */
int PostMessage(unsigned long hWnd, int Msg, int wParam, int lParam)
{
    Display *display = XOpenDisplay(NULL);
    XEvent e;
    Status sent;
    XErrorHandler handler;
    if (!display)
        return 0;
    handler = XSetErrorHandler(pass);
    memset(&e, 0, sizeof e);
    e.xclient.type = ClientMessage;
    e.xclient.window = hWnd;
    e.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
    e.xclient.format = 32;
    e.xclient.data.l[0] = hWnd;
    e.xclient.data.l[1] = Msg;
    e.xclient.data.l[2] = wParam;
    e.xclient.data.l[3] = lParam;
    sent = XSendEvent(display, hWnd, False, NoEventMask, &e);
    XCloseDisplay(display);
    XSetErrorHandler(handler);
    return sent != 0;
}
