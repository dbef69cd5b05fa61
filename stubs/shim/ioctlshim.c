/* Stands in for the modem-control lines of a real COM port: a pseudo-terminal (the socat serial links
   of the stand-in devices) has no RTS/DTR/CTS lines, so Mono's SerialPort.Open fails with
   "Inappropriate ioctl for device". Loaded with LD_PRELOAD, this answers the four modem-control
   ioctls with success when the real call fails with ENOTTY; every other call goes through unchanged.
   It also gives SerialPort.ReadExisting the Windows behaviour on an empty line: Mono asks how many bytes
   wait (FIONREAD), then polls for them with ReadTimeout and throws TimeoutException when none come, where
   Windows returns "" at once. A poll of a terminal right after it reported 0 bytes waiting (on the same
   thread) is answered "readable" at once, so the read of those 0 bytes returns at once.
   And it lets Process.Start start a program whose working directory Mono can't enter, where Mono's child process
   would exit at its chdir: a file (the older stations pass the program's own path, which Windows' ShellExecute
   lets pass) or a Windows folder "C:\..." (here the working folder itself holds its files under their Windows
   names); the program starts in the current folder. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <poll.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static __thread int empty_fd = -1;   /* the terminal whose last FIONREAD on this thread found nothing */

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real_ioctl(fd, request, arg);
    if (request == FIONREAD && r == 0 && arg)
        empty_fd = *(int *)arg == 0 && isatty(fd) ? fd : -1;
    if (r == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)   /* a device on the line: DSR, CTS and carrier up */
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
        errno = 0;
        return 0;
    }
    return r;
}

int poll(struct pollfd *fds, nfds_t nfds, int timeout)
{
    static int (*real_poll)(struct pollfd *, nfds_t, int);
    if (!real_poll)
        real_poll = (int (*)(struct pollfd *, nfds_t, int))dlsym(RTLD_NEXT, "poll");
    int empty = empty_fd;
    empty_fd = -1;
    if (nfds == 1 && fds[0].fd == empty && fds[0].fd >= 0 && fds[0].events == POLLIN) {
        int r = real_poll(fds, nfds, 0);
        if (r != 0)
            return r;
        fds[0].revents = POLLIN;
        return 1;
    }
    return real_poll(fds, nfds, timeout);
}

int chdir(const char *path)
{
    static int (*real_chdir)(const char *);
    if (!real_chdir)
        real_chdir = (int (*)(const char *))dlsym(RTLD_NEXT, "chdir");
    int r = real_chdir(path);
    if (r == -1 && (errno == ENOTDIR || (errno == ENOENT && path[0] && path[1] == ':'))) {
        errno = 0;
        return 0;
    }
    return r;
}
