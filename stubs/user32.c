/*
 * Stand-in for Windows' user32.dll under Mono on Linux, with the three functions the program
 * calls. Built by gcc into stubs/libuser32.so; Mono finds it for DllImport("user32.dll") through
 * LD_LIBRARY_PATH. It shows no window and sends no message.
 */
#include <stdint.h>
#include <wctype.h>

/* The same id for the same name in every process, in 0xC000-0xFFFF as on Windows. The name is
 * compared without case: each UTF-16 unit is upper-cased before it is hashed (FNV-1a). */
unsigned int RegisterWindowMessageW(const uint16_t *name) {
    uint32_t h = 2166136261u;
    if (!name || !*name) return 0;
    for (; *name; name++) {
        h ^= (uint32_t)towupper(*name);
        h *= 16777619u;
    }
    return 0xC000u + h % 0x4000u;
}

/* No window message crosses processes here: nothing is delivered. */
int PostMessage(void *hwnd, unsigned int msg, void *wparam, void *lparam) {
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}

/* Mono's Bitmap.GetHicon hands out no Windows icon handle: there is nothing to free. */
int DestroyIcon(void *icon) {
    (void)icon;
    return 1;
}
