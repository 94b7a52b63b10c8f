/*
 * Stand-in for the vendor's USB driver library uusbd.dll and for kernel32's WriteFile and
 * CloseHandle, built from this one file as libuusbd.so and libkernel32.so, which Mono loads for
 * DllImport("uusbd.dll") and DllImport("kernel32.dll") through LD_LIBRARY_PATH. A device is the
 * SOCK_SEQPACKET socket VVVV_PPPP in the bus folder $UUSBD_BUS (default /tmp/uusbd) that the
 * frame stand-in listens on; a handle is a file descriptor. Only what CommUsb calls.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/socket.h>
#include <sys/un.h>

intptr_t Uusbd_Open_mask(uint32_t flag, uint8_t bClass, uint8_t bSubClass, uint16_t wVendor, uint16_t wProduct, uint8_t bcdDevice)
{
	struct sockaddr_un addr = { AF_UNIX };
	const char *strBus = getenv("UUSBD_BUS");
	int fd = socket(AF_UNIX, SOCK_SEQPACKET, 0);

	snprintf(addr.sun_path, sizeof(addr.sun_path), "%s/%04x_%04x", strBus ? strBus : "/tmp/uusbd", wVendor, wProduct);
	if (fd < 0 || connect(fd, (struct sockaddr *)&addr, sizeof(addr)) < 0) {
		if (fd >= 0)
			close(fd);
		return -1;
	}
	return fd;
}

intptr_t Uusbd_OpenPipe(intptr_t hUsb, uint8_t byInterface, uint8_t byPipe)
{
	return dup((int)hUsb);
}

void Uusbd_Close(intptr_t hUsb)
{
	close((int)hUsb);
}

int CloseHandle(intptr_t hObject)
{
	return close((int)hObject) == 0;
}

int WriteFile(intptr_t hFile, const void *lpBuffer, uint32_t nNumberOfBytesToWrite, uint32_t *lpNumberOfBytesWritten, void *lpOverlapped)
{
	ssize_t n = send((int)hFile, lpBuffer, nNumberOfBytesToWrite, MSG_NOSIGNAL);

	*lpNumberOfBytesWritten = n < 0 ? 0 : (uint32_t)n;
	return n >= 0;
}
