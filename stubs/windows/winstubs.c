/*
 * Stand-in for the Windows and device DLLs that the programs call (user32.dll, ShutdownWindows.dll,
 * RasWrapper.dll), mapped to this library by Mono's dllmap in each program's .exe.config. There is no
 * window system or device here: each function only says what was asked, one line per call, appended
 * to the file named by WINDOWS_STUB_LOG, or written to standard error when it is not set.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static void say(const char *format, ...)
{
    const char *path = getenv("WINDOWS_STUB_LOG");
    FILE *out = path ? fopen(path, "a") : stderr;
    va_list args;
    if (!out)
        return;
    va_start(args, format);
    vfprintf(out, format, args);
    va_end(args);
    fputc('\n', out);
    if (out != stderr)
        fclose(out);
    else
        fflush(out);
}

intptr_t PostMessage(intptr_t hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    say("PostMessage hwnd=%ld msg=0x%X wParam=%ld lParam=%ld", (long)hwnd, msg, (long)wParam, (long)lParam);
    return 1;
}

intptr_t SendMessage(intptr_t hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    say("SendMessage hwnd=%ld msg=0x%X wParam=%ld lParam=%ld", (long)hwnd, msg, (long)wParam, (long)lParam);
    return 0;
}

int SetForegroundWindow(intptr_t hwnd)
{
    say("SetForegroundWindow hwnd=%ld", (long)hwnd);
    return 1;
}

void ShutdownWindows_PowerOff(void)
{
    say("ShutdownWindows_PowerOff");
}

void RasClose(const char *phoneBookEntryName)
{
    say("RasClose %s", phoneBookEntryName);
}
