/*
 * Stand-in for Windows' comdlg32.dll and user32.dll, for Mono outside Windows. It serves only the
 * calls that EncodingSaveDialog declares, with the types it declares them with (handles are int,
 * pointers pointer-sized, strings UTF-8, OPENFILENAME and NMHDR laid out as Windows has them). The
 * windows live in one table: GetSaveFileName makes the dialog, the child window handed to the hook,
 * the file-type label (1089) and the file-type combo box (1136), runs the hook, shows the dialog as
 * text on standard error and reads the user's answer from standard input: one line with the file
 * name (an empty line or the end of input cancels), then one line for each combo box the hook added,
 * naming an item (ignoring case; an empty line or an unknown text keeps the selection).
 * Melradex.dll.config points Comdlg32.dll and user32.dll at this library.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define MaxWindows 64
#define MaxItems 16
#define DialogFont 1

#define WM_DESTROY 0x0002
#define WM_SETFONT 0x0030
#define WM_GETFONT 0x0031
#define WM_NOTIFY 0x004E
#define WM_INITDIALOG 0x0110
#define CB_ADDSTRING 0x0143
#define CB_SETCURSEL 0x014E
#define CB_GETCURSEL 0x0147
#define CB_ERR (-1)
#define CDN_FILEOK (-606)
#define OFN_ENABLEHOOK 0x00000020

typedef int (*HookProc)(int hdlg, int msg, int wParam, intptr_t lParam);

typedef struct
{
    int Left;
    int Top;
    int Right;
    int Bottom;
} Rect;

typedef struct
{
    int X;
    int Y;
} Point;

typedef struct
{
    intptr_t HwndFrom;
    uintptr_t IdFrom;
    int Code;
} NotifyHeader;

typedef struct
{
    int lStructSize;
    void *hwndOwner;
    void *hInstance;
    char *lpstrFilter;
    char *lpstrCustomFilter;
    int nMaxCustFilter;
    int nFilterIndex;
    char *lpstrFile;
    int nMaxFile;
    char *lpstrFileTitle;
    int nMaxFileTitle;
    char *lpstrInitialDir;
    char *lpstrTitle;
    int Flags;
    short nFileOffset;
    short nFileExtension;
    char *lpstrDefExt;
    intptr_t lCustData;
    HookProc lpfnHook;
    char *lpTemplateName;
    void *pvReserved;
    int dwReserved;
    int FlagsEx;
} OpenFileName;

typedef struct
{
    int used;
    int byHook;
    int parent;
    int id;
    char className[32];
    char text[256];
    Rect rect;
    int font;
    int itemCount;
    char items[MaxItems][64];
    int selection;
} Window;

static Window windows[MaxWindows];

static Window *Find(int handle)
{
    if (handle < 1 || handle > MaxWindows || !windows[handle - 1].used)
    {
        return NULL;
    }
    return &windows[handle - 1];
}

/* Adds a window at x, y in its parent's client coordinates; gives its handle, or 0. */
static int AddWindow(int parent, int id, const char *className, const char *text, int x, int y,
                     int width, int height)
{
    Window *owner = Find(parent);
    int handle;

    for (handle = 1; handle <= MaxWindows; handle++)
    {
        Window *window = &windows[handle - 1];
        if (!window->used)
        {
            memset(window, 0, sizeof *window);
            window->used = 1;
            window->parent = parent;
            window->id = id;
            window->selection = CB_ERR;
            snprintf(window->className, sizeof window->className, "%s", className ? className : "");
            snprintf(window->text, sizeof window->text, "%s", text ? text : "");
            window->rect.Left = x + (owner ? owner->rect.Left : 0);
            window->rect.Top = y + (owner ? owner->rect.Top : 0);
            window->rect.Right = window->rect.Left + width;
            window->rect.Bottom = window->rect.Top + height;
            return handle;
        }
    }
    return 0;
}

/* Moves the children of a window with it, since every rectangle is in screen coordinates. */
static void MoveChildren(int parent, int dx, int dy)
{
    int handle;

    for (handle = 1; handle <= MaxWindows; handle++)
    {
        Window *window = Find(handle);
        if (window != NULL && window->parent == parent)
        {
            window->rect.Left += dx;
            window->rect.Right += dx;
            window->rect.Top += dy;
            window->rect.Bottom += dy;
            MoveChildren(handle, dx, dy);
        }
    }
}

int DestroyWindow(int hwnd)
{
    int handle;

    if (Find(hwnd) == NULL)
    {
        return 0;
    }
    for (handle = 1; handle <= MaxWindows; handle++)
    {
        if (Find(handle) != NULL && windows[handle - 1].parent == hwnd)
        {
            DestroyWindow(handle);
        }
    }
    windows[hwnd - 1].used = 0;
    return 1;
}

int GetParent(int hWnd)
{
    Window *window = Find(hWnd);
    return window ? window->parent : 0;
}

int GetDlgItem(int hDlg, int nIDDlgItem)
{
    int handle;

    for (handle = 1; handle <= MaxWindows; handle++)
    {
        Window *window = Find(handle);
        if (window != NULL && window->parent == hDlg && window->id == nIDDlgItem)
        {
            return handle;
        }
    }
    return 0;
}

int GetWindowRect(int hWnd, Rect *lpRect)
{
    Window *window = Find(hWnd);

    if (window == NULL || lpRect == NULL)
    {
        return 0;
    }
    *lpRect = window->rect;
    return 1;
}

int ScreenToClient(int hWnd, Point *lpPoint)
{
    Window *window = Find(hWnd);

    if (window == NULL || lpPoint == NULL)
    {
        return 0;
    }
    lpPoint->X -= window->rect.Left;
    lpPoint->Y -= window->rect.Top;
    return 1;
}

/* There is no z-order in the table, so uFlags changes nothing. */
int SetWindowPos(int hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, unsigned int uFlags)
{
    Window *window = Find(hWnd);

    (void)hWndInsertAfter;
    (void)uFlags;
    if (window == NULL)
    {
        return 0;
    }
    MoveChildren(hWnd, X - window->rect.Left, Y - window->rect.Top);
    window->rect.Left = X;
    window->rect.Top = Y;
    window->rect.Right = X + cx;
    window->rect.Bottom = Y + cy;
    return 1;
}

/* A child's menu handle is its control id. */
int CreateWindowEx(int dwExStyle, const char *lpClassName, const char *lpWindowName,
                   unsigned int dwStyle, int x, int y, int nWidth, int nHeight, int hWndParent,
                   int hMenu, int hInstance, int lpParam)
{
    int handle;

    (void)dwExStyle;
    (void)dwStyle;
    (void)hInstance;
    (void)lpParam;
    handle = AddWindow(hWndParent, hMenu, lpClassName, lpWindowName, x, y, nWidth, nHeight);
    if (handle != 0)
    {
        windows[handle - 1].byHook = 1;
    }
    return handle;
}

int SetWindowText(int hWnd, const char *lpString)
{
    Window *window = Find(hWnd);

    if (window == NULL)
    {
        return 0;
    }
    snprintf(window->text, sizeof window->text, "%s", lpString ? lpString : "");
    return 1;
}

/* lParam is a text only for CB_ADDSTRING; every other message reads it as an int. */
int SendMessage(int hWnd, int Msg, int wParam, intptr_t lParam)
{
    Window *window = Find(hWnd);

    if (window == NULL)
    {
        return 0;
    }
    switch (Msg)
    {
        case WM_GETFONT:
            return window->font;
        case WM_SETFONT:
            window->font = wParam;
            return 0;
        case CB_ADDSTRING:
            if (window->itemCount == MaxItems || lParam == 0)
            {
                return CB_ERR;
            }
            snprintf(window->items[window->itemCount], sizeof window->items[0], "%s", (const char *)lParam);
            return window->itemCount++;
        case CB_SETCURSEL:
            if (wParam < 0 || wParam >= window->itemCount)
            {
                window->selection = CB_ERR;
                return CB_ERR;
            }
            window->selection = wParam;
            return wParam;
        case CB_GETCURSEL:
            return window->selection;
    }
    return 0;
}

/* The stand-in has no error of its own, so a false GetSaveFileName is always a cancel. */
int CommDlgExtendedError(void)
{
    return 0;
}

/* One line from file descriptor 0, read a byte at a time so that nothing after it is taken. */
static void ReadLine(char *line, size_t size)
{
    size_t length = 0;
    char c;

    while (read(0, &c, 1) == 1 && c != '\n')
    {
        if (length < size - 1)
        {
            line[length++] = c;
        }
    }
    if (length > 0 && line[length - 1] == '\r')
    {
        length--;
    }
    line[length] = '\0';
}

/* The text of a hook's combo box's label: the last static window the hook made before it. */
static const char *LabelOf(int combo)
{
    int handle;

    for (handle = combo - 1; handle >= 1; handle--)
    {
        Window *window = Find(handle);
        if (window != NULL && window->byHook && strcasecmp(window->className, "STATIC") == 0)
        {
            return window->text;
        }
    }
    return "";
}

/* The label's text without its '&' mnemonic marks. */
static void PutLabel(int combo)
{
    const char *label;

    for (label = LabelOf(combo); *label != '\0'; label++)
    {
        if (*label != '&')
        {
            fputc(*label, stderr);
        }
    }
}

static int IsHookCombo(int handle)
{
    Window *window = Find(handle);
    return window != NULL && window->byHook && strcasecmp(window->className, "ComboBox") == 0;
}

static void ShowCombo(int combo)
{
    Window *window = Find(combo);
    int item;

    fputs("  ", stderr);
    PutLabel(combo);
    fputc('\n', stderr);
    for (item = 0; item < window->itemCount; item++)
    {
        fprintf(stderr, "    %c %s\n", item == window->selection ? '*' : ' ', window->items[item]);
    }
}

static void ChooseItem(int combo, const char *answer)
{
    Window *window = Find(combo);
    int item;

    for (item = 0; item < window->itemCount; item++)
    {
        if (strcasecmp(window->items[item], answer) == 0)
        {
            window->selection = item;
        }
    }
}

/* The chosen name in the current folder when it has none, with the default extension when it has
   none. */
static void MakePath(const char *name, const char *defaultExtension, char *path, size_t size)
{
    const char *slash = strrchr(name, '/');
    char folder[2048] = "";

    if (slash == NULL && getcwd(folder, sizeof folder) != NULL)
    {
        strcat(folder, "/");
    }
    if (strchr(slash ? slash : name, '.') == NULL && defaultExtension != NULL && *defaultExtension != '\0')
    {
        snprintf(path, size, "%s%s.%s", folder, name, defaultExtension);
    }
    else
    {
        snprintf(path, size, "%s%s", folder, name);
    }
}

static void NotifyFileOk(HookProc hook, int dialog, int child)
{
    NotifyHeader header;

    header.HwndFrom = dialog;
    header.IdFrom = 0;
    header.Code = CDN_FILEOK;
    hook(child, WM_NOTIFY, 0, (intptr_t)&header);
}

int GetSaveFileName(OpenFileName *ofn)
{
    HookProc hook = (ofn->Flags & OFN_ENABLEHOOK) ? ofn->lpfnHook : NULL;
    char answer[1024];
    char path[4096];
    const char *text;
    int dialog, child, handle, confirmed = 0;

    memset(windows, 0, sizeof windows);
    dialog = AddWindow(0, 0, "#32770", ofn->lpstrTitle, 0, 0, 600, 420);
    child = AddWindow(dialog, 0, "#32770", "", 0, 0, 600, 420);
    windows[AddWindow(dialog, 1089, "STATIC", "Save as &type:", 12, 352, 90, 16) - 1].font = DialogFont;
    windows[AddWindow(dialog, 1136, "ComboBox", "", 110, 348, 470, 22) - 1].font = DialogFont;
    if (hook != NULL)
    {
        hook(child, WM_INITDIALOG, 0, 0);
    }

    fprintf(stderr, "%s\n  Save as type:\n", ofn->lpstrTitle ? ofn->lpstrTitle : "Save As");
    for (text = ofn->lpstrFilter; text != NULL && *text != '\0'; text += strlen(text) + 1)
    {
        fprintf(stderr, "    %s\n", text);
        text += strlen(text) + 1;
        if (*text == '\0')
        {
            break;
        }
    }
    for (handle = 1; handle <= MaxWindows; handle++)
    {
        if (IsHookCombo(handle))
        {
            ShowCombo(handle);
        }
    }
    fputs("File name (an empty line cancels): ", stderr);
    ReadLine(answer, sizeof answer);

    if (answer[0] != '\0')
    {
        MakePath(answer, ofn->lpstrDefExt, path, sizeof path);
        for (handle = 1; handle <= MaxWindows; handle++)
        {
            if (IsHookCombo(handle))
            {
                PutLabel(handle);
                fputs(" (an empty line keeps the selection) ", stderr);
                ReadLine(answer, sizeof answer);
                ChooseItem(handle, answer);
            }
        }
        if (ofn->lpstrFile != NULL && ofn->nMaxFile > 0)
        {
            snprintf(ofn->lpstrFile, (size_t)ofn->nMaxFile, "%s", path);
        }
        if (hook != NULL)
        {
            NotifyFileOk(hook, dialog, child);
        }
        confirmed = 1;
    }

    if (hook != NULL)
    {
        hook(child, WM_DESTROY, 0, 0);
    }
    DestroyWindow(dialog);
    return confirmed;
}
