/*
 * ftd2xx.c - test stand-in for a USB laser control unit behind an FTDI
 * D2XX interface.
 *
 * This is NOT the real FTDI D2XX driver and talks to no hardware. It is a
 * small shared library exporting the handful of D2XX API functions the host
 * program calls, so that the program can run without the USB device.
 * It simulates exactly one device (serial "CY000001", description
 * "USB Control Unit") that speaks the unit's framed protocol
 * (0x5A type lenLo lenHi payload 0xA5 crcLo crcHi, CRC-16/ARC), stores a
 * 275-byte settings buffer, and reports whether pulse generation is stopped,
 * waiting for external triggers, or pulsing (internal runs with a repeat
 * count end by themselves after repeat/frequency seconds).
 *
 * Environment variables:
 *   FTD2XX_STUB_UNPLUG  path of a file; while it exists the unit is
 *                       unplugged (no device listed, opens fail, I/O on an
 *                       open handle returns FT_IO_ERROR).
 *   FTD2XX_STUB_STATE   path of a file holding the unit state (settings,
 *                       generating flag, run start and length), so that a
 *                       running unit survives from one process to the next.
 *                       Unset: state is kept in memory only.
 *
 * Build: gcc -shared -fPIC -O2 -Wall -o libFTD2XX.so ftd2xx.c
 */
#define _POSIX_C_SOURCE 200809L
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define FT_OK                 0
#define FT_INVALID_HANDLE     1
#define FT_DEVICE_NOT_FOUND   2
#define FT_DEVICE_NOT_OPENED  3
#define FT_IO_ERROR           4
#define FT_INVALID_PARAMETER  6

#define LIST_NUMBER_ONLY      0x80000000u
#define LIST_BY_INDEX         0x40000000u
#define OPEN_BY_SERIAL_NUMBER 1u
#define OPEN_BY_DESCRIPTION   2u

#define DEV_SERIAL "CY000001"
#define DEV_DESC   "USB Control Unit"

#define SETTINGS_LEN 275
#define FRAME_START  0x5A
#define FRAME_END    0xA5
#define ANSWER_OK    99

#define STATE_STOPPED    11
#define STATE_WAIT_TRIG  12
#define STATE_PULSING    13

/* ---- unit state (optionally mirrored in FTD2XX_STUB_STATE) ---- */
static uint8_t settings[SETTINGS_LEN];
static int generating;
static int64_t run_start_ms;
static int64_t run_len_ms = -1;          /* -1: until EXIT_ACTIVE */

/* ---- connection state ---- */
static int handle_token;                 /* its address is the handle */
static int is_open;
static uint8_t *in_buf, *out_buf;
static size_t in_len, in_cap, out_len, out_cap;

static int64_t now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

static int unplugged(void)
{
    const char *p = getenv("FTD2XX_STUB_UNPLUG");
    return p && *p && access(p, F_OK) == 0;
}

static uint16_t crc16_arc(const uint8_t *d, size_t n)
{
    uint16_t crc = 0;
    for (size_t i = 0; i < n; i++) {
        crc ^= d[i];
        for (int b = 0; b < 8; b++)
            crc = (crc & 1) ? (uint16_t)((crc >> 1) ^ 0xA001) : (uint16_t)(crc >> 1);
    }
    return crc;
}

/* State file: "FTS1", 275 settings bytes, generating byte,
 * start ms (8 bytes LE), run length ms (8 bytes LE, signed). */
static void put64(uint8_t *p, int64_t v)
{
    for (int i = 0; i < 8; i++) p[i] = (uint8_t)((uint64_t)v >> (8 * i));
}

static uint64_t get_le(const uint8_t *p, int n)
{
    uint64_t u = 0;
    for (int i = 0; i < n; i++) u |= (uint64_t)p[i] << (8 * i);
    return u;
}

#define STATE_FILE_LEN (4 + SETTINGS_LEN + 1 + 8 + 8)

static void load_state(void)
{
    const char *path = getenv("FTD2XX_STUB_STATE");
    uint8_t b[STATE_FILE_LEN];
    FILE *f;
    if (!path || !*path) return;              /* memory only */
    memset(settings, 0, sizeof settings);     /* default: fresh state */
    generating = 0;
    run_start_ms = 0;
    run_len_ms = -1;
    f = fopen(path, "rb");
    if (!f) return;
    if (fread(b, 1, sizeof b, f) == sizeof b && memcmp(b, "FTS1", 4) == 0) {
        memcpy(settings, b + 4, SETTINGS_LEN);
        generating = b[4 + SETTINGS_LEN] != 0;
        run_start_ms = (int64_t)get_le(b + 5 + SETTINGS_LEN, 8);
        run_len_ms = (int64_t)get_le(b + 13 + SETTINGS_LEN, 8);
    }
    fclose(f);
}

static void save_state(void)
{
    const char *path = getenv("FTD2XX_STUB_STATE");
    uint8_t b[STATE_FILE_LEN];
    char tmp[4096];
    FILE *f;
    int ok;
    if (!path || !*path) return;
    memcpy(b, "FTS1", 4);
    memcpy(b + 4, settings, SETTINGS_LEN);
    b[4 + SETTINGS_LEN] = (uint8_t)(generating != 0);
    put64(b + 5 + SETTINGS_LEN, run_start_ms);
    put64(b + 13 + SETTINGS_LEN, run_len_ms);
    snprintf(tmp, sizeof tmp, "%s.tmp", path);
    f = fopen(tmp, "wb");
    if (!f) return;
    ok = fwrite(b, 1, sizeof b, f) == sizeof b;
    if (fclose(f) != 0) ok = 0;
    if (!ok || rename(tmp, path) != 0) remove(tmp);
}

/* Ends a timed run whose time is up; returns the state code. */
static int unit_state(void)
{
    uint8_t mode = settings[0];
    if (generating && run_len_ms >= 0 && now_ms() - run_start_ms >= run_len_ms) {
        generating = 0;
        save_state();
    }
    if (!generating) return STATE_STOPPED;
    return (mode >= 3 && mode <= 5) ? STATE_WAIT_TRIG : STATE_PULSING;
}

static void start_generation(void)
{
    uint8_t mode = settings[0];
    int high_speed = settings[274] & 1;
    uint32_t freq = (uint32_t)get_le(settings + 6, 4);
    uint32_t repeat = (uint32_t)get_le(settings + 10, 4);
    if (freq == 0) freq = 1;
    if ((mode >= 3 && mode <= 5) || (mode == 0 && !high_speed) || repeat == 0)
        run_len_ms = -1;                        /* until EXIT_ACTIVE */
    else
        run_len_ms = (int64_t)repeat * 1000 / freq;
    generating = 1;
    run_start_ms = now_ms();
    save_state();
}

static int grow(uint8_t **buf, size_t *cap, size_t need)
{
    size_t c = *cap ? *cap : 256;
    uint8_t *p;
    if (need <= *cap) return 1;
    while (c < need) c *= 2;
    p = realloc(*buf, c);
    if (!p) return 0;
    *buf = p;
    *cap = c;
    return 1;
}

static void queue_answer(uint8_t type, const uint8_t *payload, size_t len)
{
    size_t total = len + 7;
    uint8_t *f;
    uint16_t crc;
    if (!grow(&out_buf, &out_cap, out_len + total)) return;
    f = out_buf + out_len;
    f[0] = FRAME_START;
    f[1] = type;
    f[2] = (uint8_t)(len & 0xFF), f[3] = (uint8_t)(len >> 8);
    if (len) memcpy(f + 4, payload, len);
    f[4 + len] = FRAME_END;
    crc = crc16_arc(f, len + 5);
    f[5 + len] = (uint8_t)(crc & 0xFF), f[6 + len] = (uint8_t)(crc >> 8);
    out_len += total;
}

static void handle_request(uint8_t type, const uint8_t *payload, size_t len)
{
    uint8_t answer;
    load_state();
    switch (type) {
    case 0x01:                                  /* GET_STATE */
        answer = (uint8_t)unit_state();
        break;
    case 0x02:                                  /* ENTER_ACTIVE */
        start_generation();
        answer = ANSWER_OK;
        break;
    case 0x03:                                  /* EXIT_ACTIVE */
        generating = 0;
        save_state();
        answer = ANSWER_OK;
        break;
    case 0x04:                                  /* WRITE_SETTINGS */
        answer = 0;
        if (len == SETTINGS_LEN) {
            memcpy(settings, payload, SETTINGS_LEN);
            save_state();
            answer = ANSWER_OK;
        }
        break;
    case 0x05:                                  /* READ_SETTINGS */
        queue_answer(type, settings, SETTINGS_LEN);
        return;
    default:
        answer = 0;
        break;
    }
    queue_answer(type, &answer, 1);
}

static void drop_input(size_t n)
{
    memmove(in_buf, in_buf + n, in_len - n);
    in_len -= n;
}

static void process_input(void)
{
    for (;;) {
        size_t skip = 0, len, total;
        while (skip < in_len && in_buf[skip] != FRAME_START) skip++;
        if (skip) drop_input(skip);             /* resync */
        if (in_len < 4) return;
        len = (size_t)in_buf[2] | (size_t)in_buf[3] << 8;
        total = len + 7;
        if (in_len < total) return;             /* wait for the rest */
        if (in_buf[4 + len] == FRAME_END &&
            crc16_arc(in_buf, len + 5) ==
                (uint16_t)(in_buf[5 + len] | in_buf[6 + len] << 8))
            handle_request(in_buf[1], in_buf + 4, len);
        drop_input(total);
    }
}

static uint32_t check_handle(void *h)
{
    if (!h || h != (void *)&handle_token || !is_open) return FT_INVALID_HANDLE;
    if (unplugged()) return FT_IO_ERROR;
    return FT_OK;
}

static uint32_t do_open(void **pHandle)
{
    if (!pHandle) return FT_INVALID_PARAMETER;
    if (unplugged()) return FT_DEVICE_NOT_FOUND;
    if (is_open) return FT_DEVICE_NOT_OPENED;
    is_open = 1;
    in_len = out_len = 0;
    *pHandle = &handle_token;
    return FT_OK;
}

/* ---- exported D2XX functions ---- */

uint32_t FT_ListDevices(void *pArg1, void *pArg2, uint32_t Flags)
{
    uint32_t count = unplugged() ? 0 : 1;
    if (Flags == LIST_NUMBER_ONLY) {
        if (!pArg1) return FT_INVALID_PARAMETER;
        *(uint32_t *)pArg1 = count;
        return FT_OK;
    }
    if (Flags == (LIST_BY_INDEX | OPEN_BY_SERIAL_NUMBER) ||
        Flags == (LIST_BY_INDEX | OPEN_BY_DESCRIPTION)) {
        uint32_t index = (uint32_t)(uintptr_t)pArg1;
        const char *s = (Flags & OPEN_BY_SERIAL_NUMBER) ? DEV_SERIAL : DEV_DESC;
        if (!pArg2) return FT_INVALID_PARAMETER;
        if (index >= count) return FT_DEVICE_NOT_FOUND;
        snprintf((char *)pArg2, 64, "%s", s);
        return FT_OK;
    }
    return FT_INVALID_PARAMETER;
}

uint32_t FT_Open(int deviceNumber, void **pHandle)
{
    if (deviceNumber != 0) return FT_DEVICE_NOT_FOUND;
    return do_open(pHandle);
}

uint32_t FT_OpenEx(void *pArg1, uint32_t Flags, void **pHandle)
{
    const char *want;
    if (!pArg1) return FT_INVALID_PARAMETER;
    if (Flags == OPEN_BY_SERIAL_NUMBER) want = DEV_SERIAL;
    else if (Flags == OPEN_BY_DESCRIPTION) want = DEV_DESC;
    else return FT_INVALID_PARAMETER;
    if (strcmp((const char *)pArg1, want) != 0) return FT_DEVICE_NOT_FOUND;
    return do_open(pHandle);
}

uint32_t FT_SetBaudRate(void *h, uint32_t baud)
{
    (void)baud;
    return check_handle(h);
}

uint32_t FT_SetDataCharacteristics(void *h, uint8_t wordLength, uint8_t stopBits, uint8_t parity)
{
    (void)wordLength; (void)stopBits; (void)parity;
    return check_handle(h);
}

uint32_t FT_SetTimeouts(void *h, uint32_t readTimeout, uint32_t writeTimeout)
{
    (void)readTimeout; (void)writeTimeout;
    return check_handle(h);
}

uint32_t FT_GetStatus(void *h, uint32_t *rxBytes, uint32_t *txBytes, uint32_t *eventDWord)
{
    uint32_t st = check_handle(h);
    if (st != FT_OK) return st;
    if (rxBytes) *rxBytes = (uint32_t)out_len;
    if (txBytes) *txBytes = 0;
    if (eventDWord) *eventDWord = 0;
    return FT_OK;
}

uint32_t FT_Write(void *h, void *buf, uint32_t n, uint32_t *written)
{
    uint32_t st = check_handle(h);
    if (st != FT_OK) return st;
    if (n && !buf) return FT_INVALID_PARAMETER;
    if (!grow(&in_buf, &in_cap, in_len + n)) return FT_IO_ERROR;
    if (n) memcpy(in_buf + in_len, buf, n);
    in_len += n;
    if (written) *written = n;
    process_input();
    return FT_OK;
}

uint32_t FT_Read(void *h, void *buf, uint32_t n, uint32_t *read)
{
    uint32_t st = check_handle(h);
    size_t c;
    if (st != FT_OK) return st;
    c = n < out_len ? n : out_len;
    if (c && !buf) return FT_INVALID_PARAMETER;
    if (c) {
        memcpy(buf, out_buf, c);
        memmove(out_buf, out_buf + c, out_len - c);
        out_len -= c;
    }
    if (read) *read = (uint32_t)c;
    return FT_OK;
}

uint32_t FT_Close(void *h)
{
    if (check_handle(h) == FT_INVALID_HANDLE) return FT_INVALID_HANDLE;
    is_open = 0;
    in_len = out_len = 0;
    return FT_OK;
}
