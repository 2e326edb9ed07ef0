/* Stand-in for the Windows host's kernel32 (see README): FindFirstFile, FindNextFile, FindClose and
 * GetSystemTimeAsFileTime, as the tools P/Invoke them, over this machine's directories. */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fnmatch.h>
#include <stdint.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>
#include <limits.h>
#include "winpath.h"

typedef struct { uint32_t low, high; } FILETIME;
typedef struct
{
    uint32_t attributes;
    FILETIME creation, access, write;
    uint32_t sizeHigh, sizeLow, reserved0, reserved1;
    uint16_t fileName[260];
    uint16_t alternate[14];
} WIN32_FIND_DATAW;

typedef struct { DIR *dir; char path[PATH_MAX]; char pattern[256]; } FIND;

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_NO_MORE_FILES 18

static void utf16_to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; *in != 0 && n + 4 < size; in++)
    {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000) { c = 0x10000 + ((c - 0xD800) << 10) + (in[1] - 0xDC00); in++; }
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | (c >> 6)); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out[n++] = (char)(0xE0 | (c >> 12)); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xF0 | (c >> 18)); out[n++] = (char)(0x80 | ((c >> 12) & 0x3F)); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = '\0';
}

static void utf8_to_utf16(const char *in, uint16_t *out, size_t count)
{
    size_t n = 0;
    const unsigned char *s = (const unsigned char *)in;
    while (*s != 0 && n + 2 < count)
    {
        uint32_t c = *s++;
        if (c >= 0xF0) { c = ((c & 0x07) << 18) | ((s[0] & 0x3F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F); s += 3; }
        else if (c >= 0xE0) { c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0) { c = ((c & 0x1F) << 6) | (s[0] & 0x3F); s += 1; }
        if (c >= 0x10000) { c -= 0x10000; out[n++] = (uint16_t)(0xD800 + (c >> 10)); out[n++] = (uint16_t)(0xDC00 + (c & 0x3FF)); }
        else out[n++] = (uint16_t)c;
    }
    out[n] = 0;
}

static FILETIME filetime(time_t sec, long nsec)
{
    /* 100-nanosecond intervals since 1601-01-01 UTC */
    uint64_t t = ((uint64_t)sec + 11644473600ULL) * 10000000ULL + (uint64_t)nsec / 100;
    FILETIME f = { (uint32_t)t, (uint32_t)(t >> 32) };
    return f;
}

static int next_entry(FIND *f, WIN32_FIND_DATAW *data)
{
    struct dirent *e;
    while ((e = readdir(f->dir)) != NULL)
    {
        if (fnmatch(f->pattern, e->d_name, FNM_CASEFOLD) != 0 && !(strcmp(f->pattern, "*.*") == 0))
            continue;
        char full[PATH_MAX * 2];
        snprintf(full, sizeof full, "%s/%s", f->path, e->d_name);
        struct stat st;
        if (stat(full, &st) != 0)
            continue;
        memset(data, 0, sizeof *data);
        data->attributes = S_ISDIR(st.st_mode) ? 0x10 : 0x20;
        data->creation = filetime(st.st_mtim.tv_sec, st.st_mtim.tv_nsec);
        data->access = filetime(st.st_atim.tv_sec, st.st_atim.tv_nsec);
        data->write = filetime(st.st_mtim.tv_sec, st.st_mtim.tv_nsec);
        data->sizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
        data->sizeLow = (uint32_t)st.st_size;
        utf8_to_utf16(e->d_name, data->fileName, 260);
        return 1;
    }
    return 0;
}

void *FindFirstFileW(const uint16_t *fileName, WIN32_FIND_DATAW *data)
{
    char name[PATH_MAX], conv[PATH_MAX];
    utf16_to_utf8(fileName, name, sizeof name);
    const char *path = winpath(name, conv, sizeof conv);
    FIND *f = calloc(1, sizeof *f);
    const char *slash = strrchr(path, '/');
    if (slash == NULL) { strcpy(f->path, "."); snprintf(f->pattern, sizeof f->pattern, "%s", path); }
    else
    {
        snprintf(f->path, sizeof f->path, "%.*s", (int)(slash - path), path);
        if (f->path[0] == '\0') strcpy(f->path, "/");
        snprintf(f->pattern, sizeof f->pattern, "%s", slash + 1);
    }
    f->dir = opendir(f->path);
    if (f->dir == NULL || !next_entry(f, data))
    {
        int error = f->dir == NULL ? ERROR_PATH_NOT_FOUND : ERROR_FILE_NOT_FOUND;
        if (f->dir != NULL) closedir(f->dir);
        free(f);
        errno = error;
        return INVALID_HANDLE_VALUE;
    }
    return f;
}

int FindNextFileW(void *handle, WIN32_FIND_DATAW *data)
{
    if (handle == NULL || handle == INVALID_HANDLE_VALUE) return 0;
    if (next_entry((FIND *)handle, data)) return 1;
    errno = ERROR_NO_MORE_FILES;
    return 0;
}

int FindClose(void *handle)
{
    if (handle == NULL || handle == INVALID_HANDLE_VALUE) return 0;
    FIND *f = handle;
    closedir(f->dir);
    free(f);
    return 1;
}

void *FindFirstFile(const uint16_t *fileName, WIN32_FIND_DATAW *data) { return FindFirstFileW(fileName, data); }
int FindNextFile(void *handle, WIN32_FIND_DATAW *data) { return FindNextFileW(handle, data); }

int GetSystemTimeAsFileTime(FILETIME *time)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    *time = filetime(ts.tv_sec, ts.tv_nsec);
    return 1;
}
