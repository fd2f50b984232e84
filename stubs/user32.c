/*
 * Stand-in for user32.dll on these machines, which have no Windows desktop: the pointer, key
 * and mouse calls are written to a record, one line a call, that user32stub_record hands to
 * tests and then empties. Built as libuser32.so.
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>

struct mouseinput {
    int dx, dy;
    unsigned int mouseData, dwFlags, time;
    void *dwExtraInfo;
};

struct input {
    int type;
    struct mouseinput mi;
};

static char record[65536];
static size_t used;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void note(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    pthread_mutex_lock(&lock);
    if (used < sizeof record)
        used += vsnprintf(record + used, sizeof record - used, format, args);
    if (used > sizeof record)
        used = sizeof record;
    pthread_mutex_unlock(&lock);
    va_end(args);
}

int SetCursorPos(int x, int y)
{
    note("SetCursorPos %d %d\n", x, y);
    return 1;
}

/* The one window of this stand-in desktop. */
void *GetForegroundWindow(void)
{
    return (void *)1;
}

int PostMessage(void *window, int message, int wParam, int lParam)
{
    note("PostMessage %ld %#x %d %d\n", (long)window, message, wParam, lParam);
    return 1;
}

void mouse_event(int flags, int dx, int dy, int data, int extra)
{
    note("mouse_event %#x %d %d\n", flags, dx, dy);
}

unsigned int SendInput(unsigned int count, struct input *inputs, int size)
{
    if (size != sizeof(struct input))
        return 0;
    for (unsigned int i = 0; i < count; i++)
        note("SendInput %d %#x %d %d\n", inputs[i].type, inputs[i].mi.dwFlags, inputs[i].mi.dx, inputs[i].mi.dy);
    return count;
}

/* Copies the record into buffer and empties it; returns its length. */
int user32stub_record(char *buffer, int size)
{
    pthread_mutex_lock(&lock);
    int n = used < (size_t)size ? (int)used : size - 1;
    memcpy(buffer, record, n);
    buffer[n] = 0;
    used = 0;
    pthread_mutex_unlock(&lock);
    return n;
}
