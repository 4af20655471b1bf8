/* Stand-in for Windows' user32.dll, built as libuser32.so, which Mono loads for
   [DllImport("user32.dll")]: the window calls of Hulu.WinAPI, answered on the X display that
   DISPLAY names. A window handle is an X window id. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <stdint.h>
#include <string.h>

typedef int (*WNDENUMPROC)(intptr_t hwnd, intptr_t lparam);

static Display *display;

/* An X error on a window that is gone is ignored: the call answers as for no window. */
static int ignore_error(Display *d, XErrorEvent *e)
{
    return 0;
}

__attribute__((constructor)) static void open_display(void)
{
    XSetErrorHandler(ignore_error);
    display = XOpenDisplay(NULL);
}

static int matches(Window window, const char *class_name, const char *title)
{
    XClassHint hint = { NULL, NULL };
    char *name = NULL;
    int ok = 1;
    if (class_name) {
        ok = XGetClassHint(display, window, &hint) && hint.res_class && !strcmp(hint.res_class, class_name);
        if (hint.res_name) XFree(hint.res_name);
        if (hint.res_class) XFree(hint.res_class);
    }
    if (ok && title) {
        ok = XFetchName(display, window, &name) && name && !strcmp(name, title);
        if (name) XFree(name);
    }
    return ok;
}

/* The first top-level window whose WM_CLASS class and WM_NAME match; NULL matches any. */
intptr_t FindWindow(const char *class_name, const char *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    if (!display || !XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count))
        return 0;
    for (i = 0; i < count && !found; i++)
        if (matches(children[i], class_name, title))
            found = children[i];
    if (children) XFree(children);
    return found;
}

/* Every descendant, depth first, until the callback returns 0. */
static int enum_children(Window window, WNDENUMPROC callback, intptr_t lparam)
{
    Window root, parent, *children = NULL;
    unsigned int count, i;
    int go_on = 1;
    if (!XQueryTree(display, window, &root, &parent, &children, &count))
        return 1;
    for (i = 0; i < count && go_on; i++)
        go_on = callback(children[i], lparam) && enum_children(children[i], callback, lparam);
    if (children) XFree(children);
    return go_on;
}

int EnumChildWindows(intptr_t parent, WNDENUMPROC callback, intptr_t lparam)
{
    if (display)
        enum_children(parent, callback, lparam);
    return 1;
}

/* WM_NAME, cut to size - 1 bytes; returns its length. */
int GetWindowText(intptr_t hwnd, char *text, int size)
{
    char *name = NULL;
    if (size <= 0)
        return 0;
    text[0] = 0;
    if (display && XFetchName(display, hwnd, &name) && name) {
        strncpy(text, name, size - 1);
        text[size - 1] = 0;
        XFree(name);
    }
    return strlen(text);
}

static int differs(intptr_t hwnd, intptr_t wanted)
{
    return hwnd != wanted;
}

/* Looked up in the window tree, so that a handle of no window raises no X error. */
int IsWindow(intptr_t hwnd)
{
    return display && hwnd && !enum_children(DefaultRootWindow(display), differs, hwnd);
}
