/*
 * Stand-in for hidapi.dll and the devices behind it: the headset (0x2D28:0x8820) and up to two
 * hand controllers (0x2D28:0x9920). No device is attached on these machines, so each plugged
 * device answers command reports from its own state, and the hidstub_* calls let tests plug,
 * unplug, send input reports to and read back the devices. Built as libhidapi.so.
 *
 * A command report: [0] 0x81, [1] command, payload from [4]. A reply: [2] the command, status
 * bytes at [4] and [5], data from [8]. Every open handle gets its own copy of each report.
 */
#include <pthread.h>
#include <string.h>
#include <time.h>
#include <wchar.h>

#define REPORT 32
#define QUEUE 64
#define MAX_DEVICES 64
#define MAX_HANDLES 1024
#define SECTOR 16384

struct device {
    int plugged;
    unsigned short vid, pid;
    char serial[25], version[25];
    unsigned char flash[2][SECTOR];
    int suspend, volume, brightness, screen, formatfail, lines;
    unsigned char lastline[24];
};

struct handle {
    struct device *dev;
    unsigned char queue[QUEUE][REPORT];
    int head, count;
};

static struct device devices[MAX_DEVICES];
static struct handle handles[MAX_HANDLES];
static int nhandles, ndevices;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t arrived = PTHREAD_COND_INITIALIZER;

static struct handle *valid(void *p)
{
    struct handle *h = p;
    if (h < handles || h >= handles + nhandles || !h->dev->plugged)
        return NULL;
    return h;
}

/* Queues a report on every open handle of dev; the oldest is dropped from a full queue. */
static void post(struct device *dev, const unsigned char *report)
{
    for (int i = 0; i < nhandles; i++) {
        struct handle *h = &handles[i];
        if (h->dev != dev)
            continue;
        if (h->count == QUEUE) {
            h->head = (h->head + 1) % QUEUE;
            h->count--;
        }
        memcpy(h->queue[(h->head + h->count++) % QUEUE], report, REPORT);
    }
    pthread_cond_broadcast(&arrived);
}

static void command(struct device *dev, const unsigned char *in)
{
    unsigned char out[REPORT] = {1, 0, in[1]};
    const unsigned char *p = in + 4;
    int answer = 1;

    switch (in[1]) {
    case 0x89: /* ack; carries the firmware version */
    case 0x91: /* serial */
        memcpy(out + 8, in[1] == 0x89 ? dev->version : dev->serial, 24);
        break;
    case 5: /* hardware info */
        out[4] = 0x21;
        memcpy(out + 8, dev->version, 24);
        break;
    case 0x92: { /* flash read: sector, length, address low, address high */
        int address = p[2] | p[3] << 8, length = p[1] > 24 ? 24 : p[1];
        if (p[0] > 1 || address + length > SECTOR)
            out[5] = 1;
        else
            memcpy(out + 8, dev->flash[p[0]] + address, length);
        break;
    }
    case 0x4a:
        out[4] = dev->suspend;
        break;
    case 0x8c: /* 1 starts the upgrade, 0 formats */
        out[4] = p[0] ? 1 : dev->formatfail ? 3 : 4;
        break;
    case 0xa1: /* one firmware line */
        dev->lines++;
        memcpy(dev->lastline, p + 4, 24);
        out[2] = 0x04;
        break;
    default:
        answer = 0;
        if (in[1] == 0x8a) dev->suspend = p[0];
        if (in[1] == 0x84) dev->volume = p[0];
        if (in[1] == 0x85) dev->brightness = p[0];
        if (in[1] == 0x95) dev->screen = p[0];
    }
    if (answer)
        post(dev, out);
}

int hid_init(void)
{
    return 0;
}

static struct handle *open_device(struct device *dev)
{
    if (nhandles == MAX_HANDLES)
        return NULL;
    struct handle *h = &handles[nhandles++];
    h->dev = dev;
    return h;
}

void *hid_open(unsigned short vid, unsigned short pid, const wchar_t *serial)
{
    struct handle *h = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_DEVICES && !h; i++)
        if (devices[i].plugged && devices[i].vid == vid && devices[i].pid == pid)
            h = open_device(&devices[i]);
    pthread_mutex_unlock(&lock);
    return h;
}

int hid_open_ex(unsigned short vid, unsigned short pid, void **out, int count)
{
    int n = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_DEVICES && n < count; i++)
        if (devices[i].plugged && devices[i].vid == vid && devices[i].pid == pid)
            out[n++] = open_device(&devices[i]);
    pthread_mutex_unlock(&lock);
    return n;
}

void *hid_get_device_ex(void *handle)
{
    pthread_mutex_lock(&lock);
    void *h = valid(handle);
    pthread_mutex_unlock(&lock);
    return h;
}

int hid_read_timeout(void *handle, unsigned char *data, int length, int milliseconds)
{
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += milliseconds / 1000;
    until.tv_nsec += milliseconds % 1000 * 1000000L;
    if (until.tv_nsec >= 1000000000L) {
        until.tv_sec++;
        until.tv_nsec -= 1000000000L;
    }

    int n = 0;
    pthread_mutex_lock(&lock);
    struct handle *h;
    while ((h = valid(handle)) && h->count == 0) {
        if (milliseconds < 0)
            pthread_cond_wait(&arrived, &lock);
        else if (pthread_cond_timedwait(&arrived, &lock, &until))
            break;
    }
    if (!(h = valid(handle))) {
        n = -1;
    } else if (h->count > 0) {
        n = length < REPORT ? length : REPORT;
        memcpy(data, h->queue[h->head], n);
        h->head = (h->head + 1) % QUEUE;
        h->count--;
    }
    pthread_mutex_unlock(&lock);
    return n;
}

int hid_read(void *handle, unsigned char *data, int length)
{
    return hid_read_timeout(handle, data, length, -1);
}

int hid_write(void *handle, const unsigned char *data, int length)
{
    unsigned char report[REPORT] = {0};
    pthread_mutex_lock(&lock);
    struct handle *h = valid(handle);
    if (h) {
        memcpy(report, data, length < REPORT ? length : REPORT);
        command(h->dev, report);
    }
    pthread_mutex_unlock(&lock);
    return h ? length : -1;
}

/* Plugs a device; the serial also stands at the start of flash sector 1. Returns its id. */
int hidstub_plug(unsigned short pid, const char *serial, const char *version)
{
    pthread_mutex_lock(&lock);
    int id = ndevices < MAX_DEVICES ? ndevices++ : -1;
    if (id >= 0) {
        struct device *dev = &devices[id];
        memset(dev->flash, 0xff, sizeof dev->flash);
        dev->plugged = 1;
        dev->vid = 0x2D28;
        dev->pid = pid;
        dev->screen = 1;
        strncpy(dev->serial, serial, sizeof dev->serial - 1);
        strncpy(dev->version, version, sizeof dev->version - 1);
        memcpy(dev->flash[1], dev->serial, strlen(dev->serial));
    }
    pthread_mutex_unlock(&lock);
    return id;
}

/* Unplugs a device for good: its handles fail and blocked reads return -1. */
void hidstub_unplug(int id)
{
    pthread_mutex_lock(&lock);
    devices[id].plugged = 0;
    pthread_cond_broadcast(&arrived);
    pthread_mutex_unlock(&lock);
}

/* Queues an input report of up to 32 bytes, as the device sends one. */
void hidstub_report(int id, const unsigned char *data, int length)
{
    unsigned char report[REPORT] = {0};
    memcpy(report, data, length < REPORT ? length : REPORT);
    pthread_mutex_lock(&lock);
    post(&devices[id], report);
    pthread_mutex_unlock(&lock);
}

/* Reads back what a device holds; "formatfail" can be set, so that formatting answers 3. */
int hidstub_state(int id, const char *key, int set)
{
    struct device *dev = &devices[id];
    if (!strcmp(key, "formatfail") && set >= 0)
        dev->formatfail = set;
    return !strcmp(key, "suspend") ? dev->suspend
         : !strcmp(key, "volume") ? dev->volume
         : !strcmp(key, "brightness") ? dev->brightness
         : !strcmp(key, "screen") ? dev->screen
         : !strcmp(key, "formatfail") ? dev->formatfail
         : !strcmp(key, "lines") ? dev->lines
         : !strcmp(key, "lasttype") ? dev->lastline[3]
         : -1;
}
