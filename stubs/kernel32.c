/* Stand-in for kernel32's INI file functions, which Mono lacks: built into libkernel32.so beside LService.exe,
   where Mono finds it for [DllImport("kernel32")]. A plain INI reader and writer; Mono hands the strings over as
   UTF-16 (CharSet.Unicode), the files hold UTF-8. */
#define _GNU_SOURCE
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    size_t inLeft = n * 2, outLeft = n * 3;
    char *in = (char *)s, *out = calloc(outLeft + 1, 1), *o = out;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &in, &inLeft, &o, &outLeft);
    iconv_close(cd);
    return out;
}

static char *readAll(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    rewind(f);
    char *text = calloc(n + 1, 1);
    fread(text, 1, n, f);
    fclose(f);
    return text;
}

static const char *trimStart(const char *p, const char *end)
{
    while (p < end && (*p == ' ' || *p == '\t'))
        p++;
    return p;
}

static const char *trimEnd(const char *begin, const char *p)
{
    while (p > begin && (p[-1] == ' ' || p[-1] == '\t' || p[-1] == '\r'))
        p--;
    return p;
}

static int sameName(const char *p, const char *end, const char *name)
{
    return (size_t)(end - p) == strlen(name) && strncasecmp(p, name, end - p) == 0;
}

/* Finds key in [section] (names match without case, as on Windows). Returns the value, ending at *valueEnd, and
   the key's line in *line and *lineEnd; NULL when the key is missing. *sectionEnd: the end of the section's last
   line that is not blank, NULL when there is no such section. */
static const char *find(const char *text, const char *section, const char *key, const char **valueEnd,
                        const char **line, const char **lineEnd, const char **sectionEnd)
{
    int inSection = 0;
    *sectionEnd = NULL;
    for (const char *p = text; *p; p = **lineEnd ? *lineEnd + 1 : *lineEnd)
    {
        *line = p;
        *lineEnd = strchrnul(p, '\n');
        const char *begin = trimStart(p, *lineEnd), *end = trimEnd(begin, *lineEnd);
        const char *mark = memchr(begin, *begin == '[' ? ']' : '=', end - begin);
        if (*begin == '[')
            inSection = mark && sameName(begin + 1, mark, section);
        if (inSection && begin < end)
            *sectionEnd = *lineEnd;
        if (inSection && *begin != '[' && mark && sameName(begin, trimEnd(begin, mark), key))
        {
            *valueEnd = end;
            return trimStart(mark + 1, end);
        }
    }
    return NULL;
}

int WritePrivateProfileStringW(const uint16_t *section, const uint16_t *key, const uint16_t *value, const uint16_t *file)
{
    char *s = utf8(section), *k = utf8(key), *v = utf8(value), *path = utf8(file), *text = readAll(path);
    const char *old = text ? text : "", *valueEnd, *line, *lineEnd, *sectionEnd;
    const char *found = find(old, s, k, &valueEnd, &line, &lineEnd, &sectionEnd);
    FILE *f = fopen(path, "wb");
    if (f)
    {
        if (found)
            fprintf(f, "%.*s%s=%s%s", (int)(line - old), old, k, v, lineEnd);
        else if (sectionEnd)
            fprintf(f, "%.*s\n%s=%s%s", (int)(sectionEnd - old), old, k, v, sectionEnd);
        else
            fprintf(f, "%s%s[%s]\n%s=%s\n", old, *old && old[strlen(old) - 1] != '\n' ? "\n" : "", s, k, v);
        fclose(f);
    }
    free(s), free(k), free(v), free(path), free(text);
    return f != NULL;
}

unsigned GetPrivateProfileStringW(const uint16_t *section, const uint16_t *key, const uint16_t *defaultValue,
                                  uint16_t *value, unsigned size, const uint16_t *file)
{
    char *s = utf8(section), *k = utf8(key), *path = utf8(file), *text = readAll(path);
    const char *valueEnd, *line, *lineEnd, *sectionEnd;
    const char *found = text ? find(text, s, k, &valueEnd, &line, &lineEnd, &sectionEnd) : NULL;
    char *result = found ? strndup(found, valueEnd - found) : utf8(defaultValue), *in = result;
    size_t inLeft = strlen(result), outLeft = (size - 1) * 2;
    char *out = (char *)value;
    iconv_t cd = iconv_open("UTF-16LE", "UTF-8");
    iconv(cd, &in, &inLeft, &out, &outLeft);
    iconv_close(cd);
    unsigned length = (out - (char *)value) / 2;
    value[length] = 0;
    free(s), free(k), free(path), free(text), free(result);
    return length;
}
