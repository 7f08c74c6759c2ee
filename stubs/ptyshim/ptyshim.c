/* ptyshim: stand-in for the modem lines a pseudo-terminal lacks (stubs/ptyshim).
 * Loaded with LD_PRELOAD into RENTEVIA and the device stand-in, it wraps ioctl():
 * where the real call fails with ENOTTY/EINVAL for TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC,
 * it answers from a bit set it keeps, so Mono's SerialPort.Open() and DtrEnable work on a pty.
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, void *);
	va_list ap;
	void *arg;
	int rc;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	rc = real(fd, request, arg);
	if (rc == -1 && (errno == ENOTTY || errno == EINVAL)) {
		int *bits = arg;
		switch (request) {
		case TIOCMGET: *bits = lines; return 0;
		case TIOCMSET: lines = *bits; return 0;
		case TIOCMBIS: lines |= *bits; return 0;
		case TIOCMBIC: lines &= ~*bits; return 0;
		}
	}
	return rc;
}
