/* Stand-in for the Windows host (see README): loaded with LD_PRELOAD, it hands the file-system
 * calls .NET makes a Windows path turned into this machine's path (see winpath.h); mkdir also
 * makes missing parents, as Directory.CreateDirectory does on Windows. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <dirent.h>
#include <unistd.h>
#include <limits.h>
#include "winpath.h"

#define REAL(name) static __typeof__(name) *real_##name; if (!real_##name) real_##name = dlsym(RTLD_NEXT, #name)

int __xstat64(int ver, const char *path, struct stat64 *buf)
{
    static int (*real)(int, const char *, struct stat64 *);
    if (!real) real = dlsym(RTLD_NEXT, "__xstat64");
    char p[PATH_MAX];
    return real(ver, winpath(path, p, sizeof p), buf);
}

int __lxstat64(int ver, const char *path, struct stat64 *buf)
{
    static int (*real)(int, const char *, struct stat64 *);
    if (!real) real = dlsym(RTLD_NEXT, "__lxstat64");
    char p[PATH_MAX];
    return real(ver, winpath(path, p, sizeof p), buf);
}

int stat64(const char *path, struct stat64 *buf)
{
    REAL(stat64);
    char p[PATH_MAX];
    return real_stat64(winpath(path, p, sizeof p), buf);
}

int lstat64(const char *path, struct stat64 *buf)
{
    REAL(lstat64);
    char p[PATH_MAX];
    return real_lstat64(winpath(path, p, sizeof p), buf);
}

int open64(const char *path, int flags, ...)
{
    REAL(open64);
    mode_t mode = 0;
    if (flags & (O_CREAT | O_TMPFILE)) { va_list ap; va_start(ap, flags); mode = va_arg(ap, mode_t); va_end(ap); }
    char p[PATH_MAX];
    return real_open64(winpath(path, p, sizeof p), flags, mode);
}

int open(const char *path, int flags, ...)
{
    REAL(open);
    mode_t mode = 0;
    if (flags & (O_CREAT | O_TMPFILE)) { va_list ap; va_start(ap, flags); mode = va_arg(ap, mode_t); va_end(ap); }
    char p[PATH_MAX];
    return real_open(winpath(path, p, sizeof p), flags, mode);
}

DIR *opendir(const char *path)
{
    REAL(opendir);
    char p[PATH_MAX];
    return real_opendir(winpath(path, p, sizeof p));
}

int access(const char *path, int mode)
{
    REAL(access);
    char p[PATH_MAX];
    return real_access(winpath(path, p, sizeof p), mode);
}

int mkdir(const char *path, mode_t mode)
{
    REAL(mkdir);
    char p[PATH_MAX];
    const char *q = winpath(path, p, sizeof p);
    if (q != p) { strncpy(p, q, sizeof p - 1); p[sizeof p - 1] = '\0'; }
    for (char *s = p + 1; *s != '\0'; s++)
    {
        if (*s != '/') continue;
        *s = '\0';
        real_mkdir(p, mode);
        *s = '/';
    }
    return real_mkdir(p, mode);
}

int rmdir(const char *path)
{
    REAL(rmdir);
    char p[PATH_MAX];
    return real_rmdir(winpath(path, p, sizeof p));
}

int unlink(const char *path)
{
    REAL(unlink);
    char p[PATH_MAX];
    return real_unlink(winpath(path, p, sizeof p));
}

int rename(const char *from, const char *to)
{
    REAL(rename);
    char p[PATH_MAX], q[PATH_MAX];
    return real_rename(winpath(from, p, sizeof p), winpath(to, q, sizeof q));
}

int link(const char *from, const char *to)
{
    REAL(link);
    char p[PATH_MAX], q[PATH_MAX];
    return real_link(winpath(from, p, sizeof p), winpath(to, q, sizeof q));
}

int chmod(const char *path, mode_t mode)
{
    REAL(chmod);
    char p[PATH_MAX];
    return real_chmod(winpath(path, p, sizeof p), mode);
}

int utimensat(int dirfd, const char *path, const struct timespec times[2], int flags)
{
    REAL(utimensat);
    char p[PATH_MAX];
    return real_utimensat(dirfd, winpath(path, p, sizeof p), times, flags);
}

char *realpath(const char *path, char *resolved)
{
    REAL(realpath);
    char p[PATH_MAX];
    return real_realpath(winpath(path, p, sizeof p), resolved);
}
