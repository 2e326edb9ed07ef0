/* Stand-in for the Windows host (see README): Windows paths to this machine's paths.
 * '\' becomes '/', and \\host\share\rest becomes $WINFS_UNC_ROOT/host/share/rest. */
#ifndef WINPATH_H
#define WINPATH_H
#include <stdlib.h>
#include <string.h>
#include <stdio.h>

static const char *winpath(const char *in, char *out, size_t size)
{
    if (in == NULL || strchr(in, '\\') == NULL)
        return in;
    size_t n = 0;
    /* .NET makes \\host\share\x absolute as <working folder>/\\host\share\x */
    const char *unc = strstr(in, "/\\\\");
    if (unc != NULL) in = unc + 1;
    if (in[0] == '\\' && in[1] == '\\')
    {
        const char *root = getenv("WINFS_UNC_ROOT");
        n = (size_t)snprintf(out, size, "%s/", root != NULL && root[0] != '\0' ? root : "/unc");
        in += 2;
    }
    for (; *in != '\0' && n + 1 < size; in++)
        out[n++] = *in == '\\' ? '/' : *in;
    out[n] = '\0';
    return out;
}
#endif
