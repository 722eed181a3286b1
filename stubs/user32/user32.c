/* Stand-in for the Windows desktop's window calls that the program makes through user32.dll: there is one window,
   the program's own, found by its caption, whose placement (shown state and normal rectangle) is kept in memory.
   Built by stubs/Stubs.csproj as a shared library named user32.dll, beside the program. */
#include <string.h>

typedef struct { int x, y; } point_t;
typedef struct { int left, top, right, bottom; } rect_t;
typedef struct
{
    int length, flags, showCmd;
    point_t minPosition, maxPosition;
    rect_t normalPosition;
} placement_t;

#define PROGRAM_WINDOW ((void *)1)
#define SW_SHOWNORMAL 1

static placement_t placement = { sizeof(placement_t), 0, SW_SHOWNORMAL, { -1, -1 }, { -1, -1 }, { 0, 0, 1920, 1080 } };

void *FindWindow(void *className, const char *caption)
{
    return caption != 0 ? PROGRAM_WINDOW : 0;
}

int GetWindowPlacement(void *window, placement_t *result)
{
    if (window != PROGRAM_WINDOW || result == 0)
        return 0;
    *result = placement;
    return 1;
}

int SetWindowPlacement(void *window, const placement_t *value)
{
    if (window != PROGRAM_WINDOW || value == 0)
        return 0;
    placement = *value;
    placement.length = sizeof(placement_t);
    return 1;
}
