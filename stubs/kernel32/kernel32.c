/*
 * Stand-in for Windows' kernel32.dll, for Mono outside Windows. It serves the one call the library
 * makes, GetPrivateProfileString (AdminConnectionInfoService), as Windows documents it: section and
 * key matched ignoring case, the value trimmed, at most size - 1 characters copied and their count
 * returned, the default given when the file, the section or the key is missing. A '\' in the file's
 * path is read as '/'. Melradex.dll.config points kernel32.dll at this library.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *Trim(char *text)
{
    char *end;

    while (isspace((unsigned char)*text))
    {
        text++;
    }
    end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
    {
        *--end = '\0';
    }
    return text;
}

static int CopyValue(const char *value, char *buffer, int size)
{
    int length;

    if (buffer == NULL || size <= 0)
    {
        return 0;
    }
    length = (int)strlen(value);
    if (length > size - 1)
    {
        length = size - 1;
    }
    memcpy(buffer, value, length);
    buffer[length] = '\0';
    return length;
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue,
                            char *buffer, int size, const char *fileName)
{
    char path[4096];
    char line[4096];
    char *cursor;
    int inSection = 0;
    FILE *file;

    if (defaultValue == NULL)
    {
        defaultValue = "";
    }
    if (section == NULL || key == NULL || fileName == NULL)
    {
        return CopyValue(defaultValue, buffer, size);
    }

    snprintf(path, sizeof path, "%s", fileName);
    for (cursor = path; *cursor != '\0'; cursor++)
    {
        if (*cursor == '\\')
        {
            *cursor = '/';
        }
    }

    file = fopen(path, "r");
    if (file == NULL)
    {
        return CopyValue(defaultValue, buffer, size);
    }

    while (fgets(line, sizeof line, file) != NULL)
    {
        char *text = Trim(line);

        if (*text == '[')
        {
            char *close = strchr(text, ']');
            if (close != NULL)
            {
                *close = '\0';
                inSection = strcasecmp(Trim(text + 1), section) == 0;
            }
        }
        else if (inSection && *text != ';' && (cursor = strchr(text, '=')) != NULL)
        {
            *cursor = '\0';
            if (strcasecmp(Trim(text), key) == 0)
            {
                int copied = CopyValue(Trim(cursor + 1), buffer, size);
                fclose(file);
                return copied;
            }
        }
    }

    fclose(file);
    return CopyValue(defaultValue, buffer, size);
}
