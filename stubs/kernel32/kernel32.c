/* Stand-in for the three Windows kernel32 functions that Ini.IniFile imports: FindFirstFile and the INI
   profile functions. Drive C: is the folder named by KERNEL32_DRIVE_C, and '\' becomes '/'. */
#include <glob.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    unsigned int attributes, times[6], sizeHigh, sizeLow, reserved[2];
    char cFileName[260];
    char cAlternateFileName[14];
} WIN32_FIND_DATA;

static void unix_path(const char *path, char *out, size_t size)
{
    const char *drive = getenv("KERNEL32_DRIVE_C");
    if (strncasecmp(path, "C:", 2) == 0)
    {
        path += 2;
    }
    else
    {
        drive = "";
    }
    snprintf(out, size, "%s%s", drive ? drive : "", path);
    for (char *c = out; *c; c++)
    {
        if (*c == '\\')
        {
            *c = '/';
        }
    }
}

void *FindFirstFile(const char *pattern, WIN32_FIND_DATA *data)
{
    char path[4096];
    glob_t found;
    unix_path(pattern, path, sizeof path);
    if (glob(path, 0, NULL, &found) != 0)
    {
        return (void *)-1;
    }
    const char *slash = strrchr(found.gl_pathv[0], '/');
    snprintf(data->cFileName, sizeof data->cFileName, "%s", slash ? slash + 1 : found.gl_pathv[0]);
    globfree(&found);
    return (void *)1;
}

/* Reads the whole file at a Windows path; NULL when it cannot be read. */
static char *read_file(const char *fileName)
{
    char path[4096];
    unix_path(fileName, path, sizeof path);
    FILE *file = fopen(path, "rb");
    if (!file)
    {
        return NULL;
    }
    fseek(file, 0, SEEK_END);
    long length = ftell(file);
    rewind(file);
    char *text = calloc(length + 1, 1);
    fread(text, 1, length, file);
    fclose(file);
    return text;
}

static char *trim(char *text)
{
    while (*text == ' ' || *text == '\t')
    {
        text++;
    }
    char *end = text + strlen(text);
    while (end > text && strchr(" \t\r\n", end[-1]))
    {
        *--end = 0;
    }
    return text;
}

/* Match "[section]" or "key=value" against a name, without regard to case; is_key sets *value. */
static int is_section(char *line, const char *section)
{
    char *end = strchr(line, ']');
    return *line == '[' && end && (int)strlen(section) == end - line - 1 && strncasecmp(line + 1, section, end - line - 1) == 0;
}

static int is_key(char *line, const char *key, char **value)
{
    char *equals = strchr(line, '=');
    if (!equals || *line == '[')
    {
        return 0;
    }
    *equals = 0;
    int match = strcasecmp(trim(line), key) == 0;
    *equals = '=';
    *value = trim(equals + 1);
    return match;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *retVal, int size, const char *fileName)
{
    char *text = read_file(fileName), *value = NULL, *line, *next;
    int inSection = 0;
    for (line = text; line && !value; line = next)
    {
        next = strchr(line, '\n');
        if (next)
        {
            *next++ = 0;
        }
        char *trimmed = trim(line), *found;
        if (*trimmed == '[')
        {
            inSection = is_section(trimmed, section);
        }
        else if (inSection && is_key(trimmed, key, &found))
        {
            value = found;
        }
    }
    snprintf(retVal, size, "%s", value ? value : def);
    free(text);
    return strlen(retVal);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *fileName)
{
    char path[4096], *text = read_file(fileName), *line, *next, *found;
    unix_path(fileName, path, sizeof path);
    FILE *file = fopen(path, "w");
    if (!file)
    {
        free(text);
        return 0;
    }
    int inSection = 0, written = 0;
    for (line = text; line && *line; line = next)
    {
        next = strchr(line, '\n');
        next = next ? next + 1 : line + strlen(line);
        char copy[4096];
        snprintf(copy, sizeof copy, "%.*s", (int)(next - line), line);
        char *trimmed = trim(copy);
        if (*trimmed == '[')
        {
            if (inSection && !written)
            {
                fprintf(file, "%s=%s\n", key, val);
                written = 1;
            }
            inSection = is_section(trimmed, section);
        }
        else if (inSection && !written && is_key(trimmed, key, &found))
        {
            fprintf(file, "%s=%s\n", key, val);
            written = 1;
            continue;
        }
        fwrite(line, 1, next - line, file);
        if (next[-1] != '\n')
        {
            fputc('\n', file);
        }
    }
    if (!written)
    {
        if (!inSection)
        {
            fprintf(file, "[%s]\n", section);
        }
        fprintf(file, "%s=%s\n", key, val);
    }
    fclose(file);
    free(text);
    return 1;
}
