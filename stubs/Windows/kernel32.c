/* Stand-in for Windows' kernel32 profile functions that MWGetINI and MWWINAPI call
   (GetPrivateProfileString, WritePrivateProfileString, GetPrivateProfileInt), built by gcc into
   libkernel32.so. They work as on Windows as far as these callers use them: sections and keys match
   without regard to case, a value is the text after '=' with surrounding spaces trimmed, and '\'
   in a path is a separator. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Where a key stands in the text, or where a new one goes. */
struct found
{
    int section, key;
    size_t line, line_end, value, value_end, insert;
};

static char *unix_path(const char *path)
{
    char *name = strdup(path), *c;

    for (c = name; *c; c++)
    {
        if (*c == '\\')
        {
            *c = '/';
        }
    }
    return name;
}

/* The whole file, NUL-terminated, or NULL when it can't be read. */
static char *load(const char *name)
{
    FILE *file = fopen(name, "rb");
    char *text;
    long size;

    if (!file)
    {
        return NULL;
    }
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    rewind(file);
    text = calloc(size + 1, 1);
    size = fread(text, 1, size, file);
    fclose(file);
    return text;
}

static void trim(const char **from, const char **to)
{
    while (*from < *to && isspace((unsigned char)**from))
    {
        (*from)++;
    }
    while (*to > *from && isspace((unsigned char)(*to)[-1]))
    {
        (*to)--;
    }
}

static int same(const char *from, const char *to, const char *name)
{
    return strlen(name) == (size_t)(to - from) && strncasecmp(from, name, to - from) == 0;
}

static void find(const char *text, const char *section, const char *key, struct found *f)
{
    const char *line, *end, *from, *to, *equal;
    int in = 0;

    memset(f, 0, sizeof *f);
    f->insert = strlen(text);
    for (line = text; *line; line = *end ? end + 1 : end)
    {
        end = strchr(line, '\n');
        end = end ? end : line + strlen(line);
        from = line;
        to = end;
        trim(&from, &to);
        if (from == to)
        {
            continue;
        }
        if (*from == '[')
        {
            if (in)
            {
                break;
            }
            equal = memchr(from, ']', to - from);
            to = equal ? equal : to;
            from++;
            trim(&from, &to);
            in = same(from, to, section);
            f->section |= in;
        }
        else if (in && (equal = memchr(from, '=', to - from)) != NULL)
        {
            const char *name_end = equal, *value = equal + 1;

            trim(&from, &name_end);
            if (same(from, name_end, key))
            {
                f->key = 1;
                f->line = from - text;
                f->line_end = to - text;
                trim(&value, &to);
                f->value = value - text;
                f->value_end = to - text;
                return;
            }
        }
        if (in)
        {
            f->insert = (*end ? end + 1 : end) - text;
        }
    }
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size,
                            const char *path)
{
    char *name = unix_path(path), *text = load(name);
    const char *value = def ? def : "";
    size_t length = strlen(value);
    struct found f;

    if (text)
    {
        find(text, section, key, &f);
        if (f.key)
        {
            value = text + f.value;
            length = f.value_end - f.value;
        }
    }
    if (size <= 0)
    {
        length = 0;
    }
    else
    {
        length = length < (size_t)size - 1 ? length : (size_t)size - 1;
        memcpy(ret, value, length);
        ret[length] = 0;
    }
    free(text);
    free(name);
    return (int)length;
}

/* Creates a missing file but not a missing folder (0 then). */
int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    char *name = unix_path(path), *text = load(name);
    FILE *file;
    struct found f;
    size_t from, to;

    text = text ? text : calloc(1, 1);
    find(text, section, key, &f);
    from = f.key ? f.line : f.insert;
    to = f.key ? f.line_end : f.insert;
    file = fopen(name, "wb");
    if (file)
    {
        fwrite(text, 1, from, file);
        if (!f.key && from > 0 && text[from - 1] != '\n')
        {
            fputs("\r\n", file);
        }
        if (!f.section)
        {
            fprintf(file, "[%s]\r\n", section);
        }
        fprintf(file, f.key ? "%s=%s" : "%s=%s\r\n", key, val);
        fputs(text + to, file);
        fclose(file);
    }
    free(text);
    free(name);
    return file != NULL;
}

/* The number that the value starts with, else the default. */
int GetPrivateProfileInt(const char *section, const char *key, int def, const char *path)
{
    char value[64], *end;
    long number;

    GetPrivateProfileString(section, key, "", value, sizeof value, path);
    number = strtol(value, &end, 10);
    return end == value ? def : (int)number;
}
