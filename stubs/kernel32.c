/*
 * Stand-in for kernel32.dll, built as libkernel32.so so that the engine runs under Mono on
 * Linux (Mono finds it for "kernel32.dll" through LD_LIBRARY_PATH). It knows one process: the
 * one whose window user32's stand-in puts in the foreground, with the Windows image path the
 * test gave it. Only the functions NativeMethods declares.
 */
#include <stdint.h>
#include <unistd.h>
#include <sys/syscall.h>

#define APPMODEL_ERROR_NO_PACKAGE 15700

static uint32_t process_id;
static uint16_t image_path[1024];

/* Called by user32's stand-in when a test puts a new window in the foreground. */
void StubSetProcess(uint32_t pid, const uint16_t *path)
{
    int i = 0;
    for (; path && path[i] && i < 1023; i++) image_path[i] = path[i];
    image_path[i] = 0;
    process_id = pid;
}

uint32_t GetCurrentThreadId(void) { return (uint32_t)syscall(SYS_gettid); }

void *GetModuleHandleW(const uint16_t *name) { (void)name; return (void *)1; }

/* The handle of the known process is its id; any other process cannot be opened. */
void *OpenProcess(uint32_t access, int inherit, uint32_t pid)
{
    (void)access; (void)inherit;
    return pid != 0 && pid == process_id ? (void *)(uintptr_t)pid : 0;
}

int CloseHandle(void *handle) { (void)handle; return 1; }

int QueryFullProcessImageNameW(void *handle, uint32_t flags, uint16_t *name, uint32_t *size)
{
    uint32_t n = 0;
    (void)flags;
    if (handle == 0 || (uintptr_t)handle != process_id) return 0;
    while (image_path[n]) n++;
    if (n + 1 > *size) return 0;
    for (uint32_t i = 0; i <= n; i++) name[i] = image_path[i];
    *size = n;
    return 1;
}

/* Nothing here runs with a package identity. */
int GetCurrentPackageFullName(uint32_t *length, uint16_t *name)
{
    (void)length; (void)name;
    return APPMODEL_ERROR_NO_PACKAGE;
}
