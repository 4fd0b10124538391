/* Stand-in for the two keyboard functions of the Windows user library (GetAsyncKeyState, GetKeyState)
   that SpacePewPew's Native/User32.cs imports. It answers from the X server's key map: a key is down
   (0x8000) when any X key code bound to one of its key symbols is pressed. Mouse buttons and keys not
   listed give 0. Built as libUser32.so beside the program, where Mono finds it for "User32.dll". */
#include <X11/Xlib.h>
#include <X11/keysym.h>

static const struct { int vk; KeySym syms[2]; } key_table[] = {
    { 0x0D, { XK_Return, XK_KP_Enter } },
    { 0x10, { XK_Shift_L, XK_Shift_R } }, { 0x11, { XK_Control_L, XK_Control_R } }, { 0x12, { XK_Alt_L, XK_Alt_R } },
    { 0x13, { XK_Pause } }, { 0x1B, { XK_Escape } }, { 0x20, { XK_space } },
    { 0x21, { XK_Page_Up, XK_KP_Page_Up } }, { 0x22, { XK_Page_Down, XK_KP_Page_Down } },
    { 0x25, { XK_Left, XK_KP_Left } }, { 0x26, { XK_Up, XK_KP_Up } }, { 0x27, { XK_Right, XK_KP_Right } }, { 0x28, { XK_Down, XK_KP_Down } },
    { 0xA0, { XK_Shift_L } }, { 0xA1, { XK_Shift_R } }, { 0xA2, { XK_Control_L } }, { 0xA3, { XK_Control_R } },
    { 0xA4, { XK_Alt_L } }, { 0xA5, { XK_Alt_R } },
    { 0xBE, { XK_period, XK_KP_Decimal } },
};

/* The numeric pad without Num Lock: keys 0 to 9 give these symbols. */
static const KeySym keypad_nav[10] = {
    XK_KP_Insert, XK_KP_End, XK_KP_Down, XK_KP_Page_Down, XK_KP_Left, XK_KP_Begin, XK_KP_Right, XK_KP_Home, XK_KP_Up, XK_KP_Page_Up
};

static Display *display;

static int is_down(const char keys[32], KeySym sym)
{
    KeyCode code = sym ? XKeysymToKeycode(display, sym) : 0;
    return code && (keys[code >> 3] & (1 << (code & 7)));
}

short GetAsyncKeyState(int vk)
{
    char keys[32];
    KeySym syms[2] = { 0, 0 };

    if (!display && !(display = XOpenDisplay(NULL)))
        return 0;

    if (vk >= 'A' && vk <= 'Z')
        syms[0] = XK_a + (vk - 'A');
    else if (vk >= '0' && vk <= '9')
        syms[0] = XK_0 + (vk - '0');
    else if (vk >= 0x60 && vk <= 0x69) {
        syms[0] = XK_KP_0 + (vk - 0x60);
        syms[1] = keypad_nav[vk - 0x60];
    } else
        for (unsigned i = 0; i < sizeof key_table / sizeof key_table[0]; ++i)
            if (key_table[i].vk == vk) {
                syms[0] = key_table[i].syms[0];
                syms[1] = key_table[i].syms[1];
                break;
            }

    if (!syms[0])
        return 0;

    XQueryKeymap(display, keys);
    return (is_down(keys, syms[0]) || is_down(keys, syms[1])) ? (short)0x8000 : 0;
}

short GetKeyState(int vk)
{
    return GetAsyncKeyState(vk);
}
