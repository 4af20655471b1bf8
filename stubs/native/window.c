/* Stand-in for two Windows programs whose windows the recognizers read, shown on the X display
   that DISPLAY names until the program is killed. Each reads a text file in its working directory
   again every 100 ms.
   Built with -DHOOK: 位挂.exe, the location-hook program. A top-level window of class
   LocationHookClass titled LocationHookTitle, with one child window per line of 位挂.txt, titled
   【门店下单】 followed by that line.
   Built without: DYOCRNEW.exe, the OCR program. A top-level window titled D11311 whose one child
   is titled with the first line of DYOCRNEW.txt. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#ifdef HOOK
#define TEXT_FILE "位挂.txt"
#define PREFIX "【门店下单】"
#define MAX_CHILDREN 64
#else
#define TEXT_FILE "DYOCRNEW.txt"
#define PREFIX ""
#define MAX_CHILDREN 1
#endif

int main(void)
{
    Display *display = XOpenDisplay(NULL);
    Window top, children[MAX_CHILDREN];
    int count = 0, lines;
    char line[1024], title[sizeof line + sizeof PREFIX];
    FILE *file;
    if (!display)
        return 1;
    top = XCreateSimpleWindow(display, DefaultRootWindow(display), 0, 0, 300, 200, 0, 0, 0);
#ifdef HOOK
    XClassHint hint = { "LocationHookClass", "LocationHookClass" };
    XSetClassHint(display, top, &hint);
    XStoreName(display, top, "LocationHookTitle");
#else
    XStoreName(display, top, "D11311");
#endif
    XMapWindow(display, top);
    for (;;) {
        file = fopen(TEXT_FILE, "r");
        for (lines = 0; file && lines < MAX_CHILDREN && fgets(line, sizeof line, file); lines++) {
            line[strcspn(line, "\r\n")] = 0;
            if (lines == count) {
                children[count] = XCreateSimpleWindow(display, top, 0, 20 * count, 300, 20, 0, 0, 0);
                XMapWindow(display, children[count++]);
            }
            snprintf(title, sizeof title, "%s%s", PREFIX, line);
            XStoreName(display, children[lines], title);
        }
        if (file)
            fclose(file);
        while (count > lines)
            XDestroyWindow(display, children[--count]);
        XFlush(display);
        usleep(100000);
    }
}
