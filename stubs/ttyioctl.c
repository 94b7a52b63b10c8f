/*
 * LD_PRELOAD stand-in for a serial port's modem lines: a pseudo-terminal refuses the ioctls that
 * set and read DTR and RTS (ENOTTY), so Mono's SerialPort.Open throws. Where the real call fails
 * so, TIOCMGET (as 0), TIOCMSET, TIOCMBIS and TIOCMBIC succeed; every other call passes through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int nRet;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = dlsym(RTLD_NEXT, "ioctl");
	nRet = real_ioctl(fd, request, arg);
	if (nRet == -1 && errno == ENOTTY
		&& (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		nRet = 0;
	}
	return nRet;
}
