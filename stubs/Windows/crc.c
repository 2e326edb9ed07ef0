/* Stand-in for the Windows host's native libcrc.dll (see README): computeCRC (CRC-32 of a file's
 * first FileSize bytes, 0 on failure), verifyVolumeFile and computeHash64.
 * A volume file (*.exm) here starts with its own length as an 8-byte little-endian number:
 * verifyVolumeFile gives -1 for a file it can't read, 0 for one that is empty or shorter than that
 * length, 1 for a valid one. */
#include <stdint.h>
#include <stdio.h>
#include <limits.h>
#include "winpath.h"

static void narrow(const uint16_t *in, char *out, size_t size)
{
    /* paths are ASCII on the PACS shares; other characters pass as UTF-8 of the BMP */
    size_t n = 0;
    for (; *in != 0 && n + 3 < size; in++)
    {
        uint16_t c = *in;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | (c >> 6)); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | (c >> 12)); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = '\0';
}

static FILE *open_file(const uint16_t *fileName)
{
    char name[PATH_MAX], conv[PATH_MAX];
    narrow(fileName, name, sizeof name);
    return fopen(winpath(name, conv, sizeof conv), "rb");
}

uint32_t computeCRC(const uint16_t *fileName, uint32_t fileSize)
{
    static uint32_t table[256];
    if (table[1] == 0)
        for (uint32_t i = 0; i < 256; i++)
        {
            uint32_t c = i;
            for (int k = 0; k < 8; k++) c = (c & 1) ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            table[i] = c;
        }
    FILE *f = open_file(fileName);
    if (f == NULL) return 0;
    uint32_t crc = 0xFFFFFFFFu, left = fileSize;
    unsigned char buf[65536];
    while (left > 0)
    {
        size_t n = fread(buf, 1, left < sizeof buf ? left : sizeof buf, f);
        if (n == 0) { fclose(f); return 0; }
        for (size_t i = 0; i < n; i++) crc = table[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
        left -= (uint32_t)n;
    }
    fclose(f);
    return crc ^ 0xFFFFFFFFu;
}

int verifyVolumeFile(const uint16_t *fileName)
{
    FILE *f = open_file(fileName);
    if (f == NULL) return -1;
    unsigned char head[8];
    size_t n = fread(head, 1, sizeof head, f);
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fclose(f);
    if (n < sizeof head) return 0;
    uint64_t declared = 0;
    for (int i = 7; i >= 0; i--) declared = (declared << 8) | head[i];
    return (uint64_t)size < declared ? 0 : 1;
}

uint64_t computeHash64(const uint16_t *data)
{
    /* FNV-1a over the UTF-16 code units */
    uint64_t h = 14695981039346656037ULL;
    for (; *data != 0; data++)
    {
        h = (h ^ (*data & 0xFF)) * 1099511628211ULL;
        h = (h ^ (*data >> 8)) * 1099511628211ULL;
    }
    return h;
}
