/*
 * Stand-in for kernel32's INI functions (GetPrivateProfileString, WritePrivateProfileString) under Mono,
 * which does not have them. Built by src/App.csproj into libkernel32.so next to App.exe, where Mono finds it
 * for [DllImport("kernel32")]; on Windows it is not built.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { OTHER, BLANK, SECTION, KEY };

typedef struct
{
    char *text;  /* the line as written, without its line end */
    int kind;
    char *name;  /* section or key name, trimmed */
    char *value; /* key value, trimmed */
} Line;

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

static char *fixpath(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++) if (*c == '\\') *c = '/';
    return p;
}

/* Reads the file into lines; a missing file has none. */
static int load(const char *path, Line **out)
{
    char *file = fixpath(path), *data = NULL, *p, *nl;
    FILE *f = fopen(file, "rb");
    long size = 0;
    int n = 0;
    Line *lines = NULL;
    free(file);
    if (f)
    {
        fseek(f, 0, SEEK_END);
        size = ftell(f);
        fseek(f, 0, SEEK_SET);
        data = malloc(size + 1);
        size = (long)fread(data, 1, size, f);
        fclose(f);
    }
    lines = malloc(sizeof(Line) * (size + 1));
    for (p = data; p && p < data + size; p = nl + 1)
    {
        Line *l = &lines[n++];
        char *copy, *s, *eq;
        nl = memchr(p, '\n', data + size - p);
        if (!nl) nl = data + size;
        *nl = '\0';
        if (nl > p && nl[-1] == '\r') nl[-1] = '\0';
        l->text = strdup(p);
        copy = strdup(p);
        s = copy;
        if (n == 1 && strncmp(s, "\xEF\xBB\xBF", 3) == 0) s += 3;
        s = trim(s);
        l->kind = s[0] ? OTHER : BLANK;
        if (s[0] == '[' && strchr(s, ']'))
        {
            *strchr(s, ']') = '\0';
            l->kind = SECTION;
            l->name = strdup(trim(s + 1));
        }
        else if (s[0] != ';' && s[0] != '#' && (eq = strchr(s, '=')) != NULL)
        {
            *eq = '\0';
            l->kind = KEY;
            l->name = strdup(trim(s));
            l->value = strdup(trim(eq + 1));
        }
        free(copy);
    }
    free(data);
    *out = lines;
    return n;
}

static void release(Line *lines, int n)
{
    int i;
    for (i = 0; i < n; i++)
    {
        free(lines[i].text);
        if (lines[i].kind >= SECTION) free(lines[i].name);
        if (lines[i].kind == KEY) free(lines[i].value);
    }
    free(lines);
}

/* Appends a name and its NUL to a list, if it and the list's last NUL still fit. */
static int add(char *buffer, int size, int pos, const char *name)
{
    int len = (int)strlen(name) + 1;
    if (pos + len + 1 > size) return pos;
    memcpy(buffer + pos, name, len);
    return pos + len;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *path)
{
    Line *lines;
    int n, i, pos = 0, in = 0;
    const char *value = def ? def : "";
    if (size <= 0) return 0;
    n = load(path, &lines);
    for (i = 0; i < n; i++)
    {
        if (lines[i].kind == SECTION)
        {
            in = section && strcasecmp(lines[i].name, section) == 0;
            if (!section) pos = add(buffer, size, pos, lines[i].name);
        }
        else if (lines[i].kind == KEY && in)
        {
            if (!key) pos = add(buffer, size, pos, lines[i].name);
            else if (strcasecmp(lines[i].name, key) == 0)
            {
                value = lines[i].value;
                break;
            }
        }
    }
    if (section && key)
    {
        pos = (int)strlen(value);
        if (pos > size - 1) pos = size - 1;
        memcpy(buffer, value, pos);
    }
    buffer[pos] = '\0';
    release(lines, n);
    return pos;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    Line *lines;
    int n, i, in = 0, found = -1, last = -1;
    char *file;
    FILE *f;
    if (!section) return !key && !value;
    n = load(path, &lines);
    for (i = 0; i < n; i++)
    {
        if (lines[i].kind == SECTION)
        {
            if (in) break;
            in = strcasecmp(lines[i].name, section) == 0;
        }
        if (!in) continue;
        if (lines[i].kind != BLANK) last = i;
        if (key && lines[i].kind == KEY && found < 0 && strcasecmp(lines[i].name, key) == 0) found = i;
    }
    file = fixpath(path);
    f = fopen(file, "wb");
    free(file);
    if (!f)
    {
        release(lines, n);
        return 0;
    }
    in = 0;
    for (i = 0; i < n; i++)
    {
        if (lines[i].kind == SECTION) in = strcasecmp(lines[i].name, section) == 0;
        if (i == found && value) fprintf(f, "%s=%s\r\n", key, value);
        else if (i != found && !(in && !key)) fprintf(f, "%s\r\n", lines[i].text);
        if (i == last && found < 0 && key && value) fprintf(f, "%s=%s\r\n", key, value);
    }
    if (last < 0 && key && value) fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
    fclose(f);
    release(lines, n);
    return 1;
}
