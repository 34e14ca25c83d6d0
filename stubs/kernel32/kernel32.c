/* Stand-in for the two Windows kernel32 calls that IniHandler.IniFile imports, GetPrivateProfileString and
   WritePrivateProfileString, for Mono on Linux (built as libkernel32.so). They read and write the real .ini file:
   sections and keys match without regard to case, and white space around keys and values is ignored. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *load(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    rewind(f);
    char *buf = malloc(n + 1);
    buf[fread(buf, 1, n, f)] = 0;
    fclose(f);
    return buf;
}

/* The text from s to e without white space at either end, as start and length. */
static const char *trim(const char *s, const char *e, size_t *len)
{
    while (s < e && isspace((unsigned char)*s))
        s++;
    while (e > s && isspace((unsigned char)e[-1]))
        e--;
    *len = e - s;
    return s;
}

static int same(const char *s, size_t len, const char *name)
{
    return len == strlen(name) && strncasecmp(s, name, len) == 0;
}

/* Finds, in buf, the section's header and the key's line in it. Gives the offsets of the key's line (start and
   end, -1 when absent) and of the place after the section's last line (-1 when the section is absent). */
static void find(const char *buf, const char *section, const char *key, long *line, long *line_end, long *section_end)
{
    int inside = 0;
    *line = *line_end = *section_end = -1;
    for (const char *p = buf; *p;)
    {
        const char *e = p + strcspn(p, "\r\n");
        const char *next = e + (e[0] == '\r' && e[1] == '\n' ? 2 : e[0] != 0);
        size_t len;
        const char *t = trim(p, e, &len);
        if (len > 1 && t[0] == '[' && t[len - 1] == ']')
        {
            inside = same(t + 1, len - 2, section);
            if (inside)
                *section_end = next - buf;
        }
        else if (inside && len > 0)
        {
            const char *eq = memchr(t, '=', len);
            size_t klen;
            const char *k = eq ? trim(t, eq, &klen) : NULL;
            if (k && same(k, klen, key))
            {
                *line = p - buf;
                *line_end = e - buf;
                return;
            }
            *section_end = next - buf;
        }
        p = next;
    }
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    char *buf = load(path);
    const char *value = def ? def : "";
    size_t len = strlen(value);
    long line = -1, line_end, section_end;
    if (buf)
        find(buf, section, key, &line, &line_end, &section_end);
    if (line >= 0)
    {
        const char *eq = strchr(buf + line, '=');
        value = trim(eq + 1, buf + line_end, &len);
        if (len > 1 && value[0] == '"' && value[len - 1] == '"')
        {
            value++;
            len -= 2;
        }
    }
    if (len > (size_t)size - 1)
        len = size - 1;
    memcpy(ret, value, len);
    ret[len] = 0;
    free(buf);
    return (int)len;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *buf = load(path);
    if (!buf)
        buf = calloc(1, 1);
    const char *nl = strstr(buf, "\r\n") ? "\r\n" : "\n";
    long line, line_end, section_end, n = strlen(buf);
    find(buf, section, key, &line, &line_end, &section_end);
    FILE *f = fopen(path, "wb");
    if (!f)
    {
        free(buf);
        return 0;
    }
    if (line >= 0)
    {
        fwrite(buf, 1, line, f);
        fprintf(f, "%s=%s", key, value);
        fputs(buf + line_end, f);
    }
    else if (section_end >= 0)
    {
        fwrite(buf, 1, section_end, f);
        if (section_end > 0 && !strchr("\r\n", buf[section_end - 1]))
            fputs(nl, f);
        fprintf(f, "%s=%s%s", key, value, nl);
        fputs(buf + section_end, f);
    }
    else
    {
        fputs(buf, f);
        if (n > 0 && !strchr("\r\n", buf[n - 1]))
            fputs(nl, f);
        fprintf(f, "[%s]%s%s=%s%s", section, nl, key, value, nl);
    }
    fclose(f);
    free(buf);
    return 1;
}
