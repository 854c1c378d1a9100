/*
 * Stand-in for the host side that these machines lack: the C runtime and Win32 functions that the
 * Radar module calls, written for those callers only. strlen and memmove come from the C library.
 * Built into libnative.so by stubs/native.targets.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <sys/mman.h>
#include <unistd.h>
#include <sched.h>
#include <X11/Xlib.h>

/* The module reads addresses as 32-bit values, so every block lies below 2 GB, with its length
 * kept in the 16 bytes before it. */
static uintptr_t next_block = 0x10000000;

void *new(unsigned size)
{
    size_t page = (size_t)sysconf(_SC_PAGESIZE);
    size_t length = (size + 16 + page - 1) / page * page;
    for (;;) {
        if (next_block + length > 0x80000000)
            next_block = 0x10000000;
        char *block = mmap((void *)next_block, length, PROT_READ | PROT_WRITE,
                           MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        next_block += length;
        if (block != MAP_FAILED) {
            *(size_t *)block = length;
            return block + 16;
        }
    }
}

void delete(void *p)
{
    if (p)
        munmap((char *)p - 16, *(size_t *)((char *)p - 16));
}

void Sleep(unsigned milliseconds)
{
    if (milliseconds)
        usleep(milliseconds * 1000u);
    else
        sched_yield();
}

int InterlockedExchange(int *target, int value)
{
    return __atomic_exchange_n(target, value, __ATOMIC_SEQ_CST);
}

/* There is no C runtime to start or stop here: the answer is TRUE. */
int _DllMainCRTStartup(void *instance, unsigned reason, void *reserved)
{
    return 1;
}

/* Under Mono a window handle is an X window id, so the X server answers for the window. */
static Display *display;

static Display *open_display(void)
{
    if (!display)
        display = XOpenDisplay(NULL);
    return display;
}

/* Without a window manager, Mono gives a top-level form's client window the outer size of the
 * form, inside a parent of the client size: what shows is the part inside the parent. */
int GetClientRect(void *window, int *rect)
{
    Display *d = open_display();
    Window root, parent, *children;
    unsigned count, width, height, parent_width, parent_height, border, depth;
    int x, y, parent_x, parent_y;
    if (!XGetGeometry(d, (Window)(uintptr_t)window, &root, &x, &y, &width, &height, &border, &depth)
        || !XQueryTree(d, (Window)(uintptr_t)window, &root, &parent, &children, &count))
        return 0;
    XFree(children);
    if (parent != root && XGetGeometry(d, parent, &root, &parent_x, &parent_y, &parent_width, &parent_height, &border, &depth)) {
        if (width > parent_width - x)
            width = parent_width - x;
        if (height > parent_height - y)
            height = parent_height - y;
    }
    rect[0] = rect[1] = 0;
    rect[2] = (int)width;
    rect[3] = (int)height;
    return 1;
}

int ClientToScreen(void *window, int *point)
{
    Window child;
    Display *d = open_display();
    return XTranslateCoordinates(d, (Window)(uintptr_t)window, DefaultRootWindow(d), point[0], point[1], &point[0], &point[1], &child);
}
