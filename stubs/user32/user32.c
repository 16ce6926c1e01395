/* Stand-in for Windows' user32 window messages between processes, built as libuser32.so and
 * loaded into every process with LD_PRELOAD (as user32 is on Windows). Called members only:
 * SendMessageTimeout with a COPYDATASTRUCT. The sender finds the pid that owns hWnd through the
 * X server (X-Resource) and hands {hWnd, msg, the cbData bytes} over an abstract Unix socket
 * named after that pid. In a Mono process a thread accepts on its own pid's socket, copies the
 * bytes into a COPYDATASTRUCT of this process, posts the message to hWnd with
 * System.Windows.Forms' XplatUI.PostMessage and then acknowledges. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <poll.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/extensions/XRes.h>

typedef struct { intptr_t dwData; int cbData; char *lpData; } COPYDATASTRUCT;
struct header { uint64_t hwnd; int32_t msg; int32_t len; };

static int listener = -1;

static socklen_t address(struct sockaddr_un *a, long pid)
{
    memset(a, 0, sizeof *a);
    a->sun_family = AF_UNIX;
    return offsetof(struct sockaddr_un, sun_path) + 1
        + snprintf(a->sun_path + 1, sizeof a->sun_path - 1, "user32-%ld", pid);
}

static long window_pid(unsigned long hwnd)
{
    XResClientIdSpec spec = { hwnd, XRES_CLIENT_ID_PID_MASK };
    XResClientIdValue *ids = NULL;
    long count = 0, pid = -1;
    Display *display = XOpenDisplay(NULL);
    if (!display)
        return -1;
    if (XResQueryClientIds(display, 1, &spec, &count, &ids) == Success) {
        for (long i = 0; i < count; i++)
            if (XResGetClientPid(&ids[i]) > 0)
                pid = XResGetClientPid(&ids[i]);
        XResClientIdsDestroy(count, ids);
    }
    XCloseDisplay(display);
    return pid;
}

intptr_t SendMessageTimeout(uintptr_t hWnd, int msg, uintptr_t wParam, COPYDATASTRUCT *data,
                            int flags, unsigned timeout, void *result)
{
    struct header h = { hWnd, msg, data->cbData };
    struct sockaddr_un a;
    long pid = window_pid(hWnd);
    int s = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
    struct pollfd p = { s, POLLIN, 0 };
    char ack = 0;
    int ok = pid > 0 && connect(s, (struct sockaddr *)&a, address(&a, pid)) == 0
        && write(s, &h, sizeof h) == sizeof h && write(s, data->lpData, h.len) == h.len
        && poll(&p, 1, timeout) == 1 && read(s, &ack, 1) == 1;
    close(s);
    return ok;
}

static int read_all(int fd, void *buffer, size_t size)
{
    for (ssize_t n; size > 0; buffer = (char *)buffer + n, size -= n)
        if ((n = read(fd, buffer, size)) <= 0)
            return 0;
    return 1;
}

/* Posts through the embedding API of the mono binary. The thread is known to the runtime only
 * while it posts: left attached while it waits in accept(), it would stall the garbage collector. */
static int post(uint64_t hwnd, int32_t msg, COPYDATASTRUCT *data)
{
    void *(*root_domain)(void) = dlsym(RTLD_DEFAULT, "mono_get_root_domain");
    void *(*attach)(void *) = dlsym(RTLD_DEFAULT, "mono_thread_attach");
    void (*detach)(void *) = dlsym(RTLD_DEFAULT, "mono_thread_detach");
    void (*info_detach)(void) = dlsym(RTLD_DEFAULT, "mono_thread_info_detach");
    void *(*image_loaded)(const char *) = dlsym(RTLD_DEFAULT, "mono_image_loaded");
    void *(*class_from_name)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
    void *(*method_from_name)(void *, const char *, int) = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    void *(*invoke)(void *, void *, void **, void **) = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    intptr_t wparam = 0, lparam = (intptr_t)data;
    void *args[] = { &hwnd, &msg, &wparam, &lparam }, *exception = NULL, *image, *method = NULL;
    void *thread = attach(root_domain());
    if ((image = image_loaded("System.Windows.Forms"))
        && (method = method_from_name(class_from_name(image, "System.Windows.Forms", "XplatUI"), "PostMessage", 4)))
        invoke(method, NULL, args, &exception);
    detach(thread);
    info_detach();
    return method && !exception;
}

static void *receive(void *unused)
{
    for (;;) {
        int c = accept(listener, NULL, NULL);
        struct header h;
        COPYDATASTRUCT *data;
        char ack = 1;
        if (c < 0)
            continue;
        /* The message is posted, so its copy is left to the receiver and never freed. */
        data = calloc(1, sizeof *data);
        if (read_all(c, &h, sizeof h) && h.len >= 0 && (data->lpData = calloc(h.len + 1, 1))
            && read_all(c, data->lpData, h.len)) {
            data->cbData = h.len;
            if (post(h.hwnd, h.msg, data))
                write(c, &ack, 1);
        }
        close(c);
    }
    return unused;
}

__attribute__((constructor)) static void start(void)
{
    struct sockaddr_un a;
    pthread_t thread;
    if (!dlsym(RTLD_DEFAULT, "mono_get_root_domain"))
        return; /* not a Mono process */
    listener = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
    /* A second copy of this library in the same process finds the socket taken. */
    if (bind(listener, (struct sockaddr *)&a, address(&a, getpid())) != 0 || listen(listener, 16) != 0) {
        close(listener);
        return;
    }
    pthread_create(&thread, NULL, receive, NULL);
    pthread_detach(thread);
}
