/* Stands in for user32.dll's GetAsyncKeyState, which the add-in imports. Mono looks for
 * "user32.dll" as libuser32.dll.so in the program's folder; user32.targets builds this file there.
 * The answer comes from the X display's keyboard (XQueryKeymap): 0x8000 while the key is down,
 * 0 when it is up, unknown or there is no display. */
#include <X11/Xlib.h>
#include <X11/keysym.h>

static int key_down(Display *display, const char *keys, KeySym sym)
{
    KeyCode code = XKeysymToKeycode(display, sym);
    return code != 0 && (keys[code / 8] & (1 << (code % 8))) != 0;
}

short GetAsyncKeyState(int vKey)
{
    static Display *display;
    char keys[32];
    KeySym first, second;

    switch (vKey)
    {
    case 0x1B: first = second = XK_Escape; break;                 /* VK_ESCAPE */
    case 0x11: first = XK_Control_L; second = XK_Control_R; break; /* VK_CONTROL */
    default: return 0;
    }
    if (display == NULL && (display = XOpenDisplay(NULL)) == NULL)
    {
        return 0;
    }
    XQueryKeymap(display, keys);
    return key_down(display, keys, first) || key_down(display, keys, second) ? (short)0x8000 : 0;
}
