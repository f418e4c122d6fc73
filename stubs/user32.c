/*
 * Stand-in for user32.dll, built as libuser32.so so that the engine runs under Mono on Linux
 * (Mono finds it for "user32.dll" through LD_LIBRARY_PATH). It acts like one desktop with no
 * screen: one foreground window, cursor and keys at rest, a low-level keyboard hook that is kept
 * and a message loop that waits for a quit posted to its thread. Only the functions
 * NativeMethods declares, and a device part that only tests call: StubSetForeground and StubKey.
 */
#include <pthread.h>
#include <stdint.h>

#define WH_KEYBOARD_LL 13
#define WM_QUIT 0x0012
#define WM_KEYDOWN 0x0100
#define WM_KEYUP 0x0101
#define MAX_POSTED 64

typedef intptr_t (*hook_proc)(int code, uintptr_t wparam, intptr_t lparam);
typedef int (*enum_proc)(void *hwnd, intptr_t lparam);
typedef struct { int32_t x, y; } point;
typedef struct { void *hwnd; uint32_t message; uintptr_t wparam; intptr_t lparam; uint32_t time; point pt; } msg;
typedef struct { uint32_t vk, scan, flags, time; uintptr_t extra; } key_event;
typedef struct { uint32_t thread; uint32_t message; uintptr_t wparam; intptr_t lparam; } posted_msg;

void StubSetProcess(uint32_t pid, const uint16_t *path);
uint32_t GetCurrentThreadId(void);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t arrived = PTHREAD_COND_INITIALIZER;
static hook_proc keyboard_hook;
static uintptr_t foreground;
static uintptr_t last_window = 0x10000;
static uint32_t foreground_pid;
static posted_msg posted[MAX_POSTED];
static int posted_count;

/* Device part: a new window of process pid (image path in UTF-16) comes to the foreground. */
void StubSetForeground(uint32_t pid, const uint16_t *path)
{
    pthread_mutex_lock(&lock);
    foreground = last_window += 4;
    foreground_pid = pid;
    StubSetProcess(pid, path);
    pthread_mutex_unlock(&lock);
}

/* Device part: a key goes down or up; the installed hook decides, as on Windows (non-zero swallows). */
intptr_t StubKey(uint32_t vk, int down)
{
    key_event event = { vk, 0, 0, 0, 0 };
    pthread_mutex_lock(&lock);
    hook_proc hook = keyboard_hook;
    pthread_mutex_unlock(&lock);
    return hook ? hook(0, down ? WM_KEYDOWN : WM_KEYUP, (intptr_t)&event) : 0;
}

void *GetForegroundWindow(void) { return (void *)foreground; }

uint32_t GetWindowThreadProcessId(void *hwnd, uint32_t *pid)
{
    int known = hwnd != 0 && (uintptr_t)hwnd == foreground;
    if (pid) *pid = known ? foreground_pid : 0;
    return known ? 1 : 0;
}

/* The foreground window has no child windows. */
int EnumChildWindows(void *parent, enum_proc callback, intptr_t lparam)
{
    (void)parent; (void)callback; (void)lparam;
    return 0;
}

int GetClassNameW(void *hwnd, uint16_t *name, int count)
{
    (void)hwnd;
    if (count > 0) name[0] = 0;
    return 0;
}

int GetCursorPos(point *pt) { pt->x = 0; pt->y = 0; return 1; }

int16_t GetAsyncKeyState(int vk) { (void)vk; return 0; }

void *SetWindowsHookExW(int id, hook_proc proc, void *module, uint32_t thread)
{
    (void)module; (void)thread;
    if (id != WH_KEYBOARD_LL || proc == 0) return 0;
    pthread_mutex_lock(&lock);
    keyboard_hook = proc;
    pthread_mutex_unlock(&lock);
    return (void *)proc;
}

int UnhookWindowsHookEx(void *hook)
{
    pthread_mutex_lock(&lock);
    int found = (void *)keyboard_hook == hook;
    if (found) keyboard_hook = 0;
    pthread_mutex_unlock(&lock);
    return found;
}

intptr_t CallNextHookEx(void *hook, int code, uintptr_t wparam, intptr_t lparam)
{
    (void)hook; (void)code; (void)wparam; (void)lparam;
    return 0;
}

int PostThreadMessageW(uint32_t thread, uint32_t message, uintptr_t wparam, intptr_t lparam)
{
    pthread_mutex_lock(&lock);
    int ok = posted_count < MAX_POSTED;
    if (ok) posted[posted_count++] = (posted_msg){ thread, message, wparam, lparam };
    pthread_cond_broadcast(&arrived);
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Takes the first message posted to the calling thread; with remove unset it stays queued. */
static int take(uint32_t thread, msg *out, int remove)
{
    for (int i = 0; i < posted_count; i++)
    {
        if (posted[i].thread != thread) continue;
        out->hwnd = 0;
        out->message = posted[i].message;
        out->wparam = posted[i].wparam;
        out->lparam = posted[i].lparam;
        if (remove)
        {
            for (int j = i + 1; j < posted_count; j++) posted[j - 1] = posted[j];
            posted_count--;
        }
        return 1;
    }
    return 0;
}

int PeekMessageW(msg *out, void *hwnd, uint32_t min, uint32_t max, uint32_t remove)
{
    (void)hwnd; (void)min; (void)max;
    pthread_mutex_lock(&lock);
    int found = take(GetCurrentThreadId(), out, remove & 1);
    pthread_mutex_unlock(&lock);
    return found;
}

/* Waits until a message is posted to the calling thread; 0 once it is the quit. */
int GetMessageW(msg *out, void *hwnd, uint32_t min, uint32_t max)
{
    (void)hwnd; (void)min; (void)max;
    uint32_t thread = GetCurrentThreadId();
    pthread_mutex_lock(&lock);
    while (!take(thread, out, 1)) pthread_cond_wait(&arrived, &lock);
    pthread_mutex_unlock(&lock);
    return out->message != WM_QUIT;
}
