/*
 * Stand-in for kernel32.dll on Linux, for four INI calls only: Version_Upgrade_Manager reads its
 * version files through GetPrivateProfileString, GetPrivateProfileSectionNamesA, GetPrivateProfileInt
 * and GetPrivateProfileSection. This file does their work on a plain INI text file, with the return
 * conventions that the caller reads: lists are NUL-separated and end in a double NUL, cut to the
 * buffer size given; counts leave out the final NUL; names match without regard to case, and spaces
 * around keys and values are trimmed. On Windows the real kernel32 serves. The test project builds it
 * as libkernel32.dll.so beside the program's assembly, where .NET looks for "kernel32.dll".
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Called for each "[section]" line with key NULL, and for each "key=value" line. Non-zero stops. */
typedef int (*ini_visit)(void *ctx, const char *section, const char *key, const char *value);

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

static void read_ini(const char *file, ini_visit visit, void *ctx)
{
    FILE *f = file ? fopen(file, "r") : NULL;
    char *line = NULL, *section = strdup(""), *s, *eq;
    size_t cap = 0;
    int stop = 0, first = 1;

    if (!f) { free(section); return; }
    while (!stop && getline(&line, &cap, f) != -1)
    {
        s = line;
        if (first && strncmp(s, "\xEF\xBB\xBF", 3) == 0) s += 3;   /* UTF-8 BOM */
        first = 0;
        s = trim(s);
        if (*s == '[' && (eq = strchr(s, ']')) != NULL)
        {
            *eq = '\0';
            free(section);
            section = strdup(trim(s + 1));
            stop = visit(ctx, section, NULL, NULL);
        }
        else if (*s != ';' && (eq = strchr(s, '=')) != NULL)
        {
            *eq = '\0';
            stop = visit(ctx, section, trim(s), trim(eq + 1));
        }
    }
    free(line);
    free(section);
    fclose(f);
}

/* A NUL-separated list written into the caller's buffer. */
struct list { char *buf; int size, len, cut; };

static void list_add(struct list *l, const char *item)
{
    int n = (int)strlen(item);
    if (l->cut) return;
    if (l->len + n + 2 > l->size)
    {
        int room = l->size - 2 - l->len;
        if (room > 0) memcpy(l->buf + l->len, item, room);
        l->cut = 1;
        return;
    }
    memcpy(l->buf + l->len, item, n + 1);
    l->len += n + 1;
}

static int list_end(struct list *l)
{
    if (l->size < 2)
    {
        if (l->size == 1) l->buf[0] = '\0';
        return 0;
    }
    if (l->cut)
    {
        l->buf[l->size - 2] = l->buf[l->size - 1] = '\0';
        return l->size - 2;
    }
    l->buf[l->len] = '\0';
    return l->len;
}

struct find { const char *section, *key; char *value; };

static int visit_find(void *ctx, const char *section, const char *key, const char *value)
{
    struct find *f = ctx;
    if (key && strcasecmp(section, f->section) == 0 && strcasecmp(key, f->key) == 0)
    {
        f->value = strdup(value);
        return 1;
    }
    return 0;
}

static char *find_value(const char *section, const char *key, const char *file)
{
    struct find f = { section, key, NULL };
    if (section && key) read_ini(file, visit_find, &f);
    return f.value;
}

int GetPrivateProfileString(const char *app, const char *key, const char *def, char *buf, int size, const char *file)
{
    char *value = find_value(app, key, file);
    const char *from = value ? value : (def ? def : "");
    int n = (int)strlen(from);
    if (size <= 0) { free(value); return 0; }
    if (n > size - 1) n = size - 1;
    memcpy(buf, from, n);
    buf[n] = '\0';
    free(value);
    return n;
}

int GetPrivateProfileInt(const char *app, const char *key, int def, const char *file)
{
    char *value = find_value(app, key, file);
    int result = value ? (int)strtol(value, NULL, 10) : def;
    free(value);
    return result;
}

static int visit_section_names(void *ctx, const char *section, const char *key, const char *value)
{
    (void)value;
    if (!key) list_add(ctx, section);
    return 0;
}

int GetPrivateProfileSectionNamesA(char *buf, int size, const char *file)
{
    struct list l = { buf, size, 0, 0 };
    read_ini(file, visit_section_names, &l);
    return list_end(&l);
}

struct section_lines { struct list l; const char *section; };

static int visit_section_lines(void *ctx, const char *section, const char *key, const char *value)
{
    struct section_lines *s = ctx;
    if (key && strcasecmp(section, s->section) == 0)
    {
        char *line = malloc(strlen(key) + strlen(value) + 2);
        sprintf(line, "%s=%s", key, value);
        list_add(&s->l, line);
        free(line);
    }
    return 0;
}

int GetPrivateProfileSection(const char *app, char *buf, int size, const char *file)
{
    struct section_lines s = { { buf, size, 0, 0 }, app ? app : "" };
    read_ini(file, visit_section_lines, &s);
    return list_end(&s.l);
}
