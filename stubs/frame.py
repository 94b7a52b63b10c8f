#!/usr/bin/env python3
"""Stand-in for the digital photo frame itself (a device, not rebuilt here): it plays the device
behind both of the program's connections.
Serial: a raw pseudo-terminal linked at --port (type that path as the COM port); frames of 0x01,
a 2-byte big-endian count and the body, each answered 0x06 on arrival and 0x16 when done.
USB: a SOCK_SEQPACKET socket in the bus folder --bus, named VVVV_PPPP after the vendor and
product id; each message is one write of CommUsb, nothing is answered.
Commands: VIEW on/off, FCLR (flash to 0xFF), FWRT address + data. When the display goes on, what
it shows (484 x 276 RGB from 0x80000 in flash) is written to --ppm."""
import argparse, os, pty, select, socket, tty

pArgs = argparse.ArgumentParser()
pArgs.add_argument("--port", default="/tmp/frame-tty")
pArgs.add_argument("--bus", default="/tmp/uusbd")
pArgs.add_argument("--vid", type=lambda s: int(s, 0), default=0x0B7E)
pArgs.add_argument("--pid", type=lambda s: int(s, 0), default=0x8000)
pArgs.add_argument("--ppm", default="/tmp/frame.ppm")
pArgs = pArgs.parse_args()

aryFlash = bytearray(b"\xff" * 0x100000)


def command(pBody, pData=None):
	"""Carries out one command; FWRT data comes in pBody or, over USB, as pData."""
	strCmd = pBody[:4].decode("ascii", "replace")
	if strCmd == "VIEW":
		bOn = pBody[4] == 1
		if bOn:
			with open(pArgs.ppm, "wb") as f:
				f.write(b"P6\n484 276\n255\n" + aryFlash[0x80000:0x80000 + 484 * 276 * 3])
		print("VIEW", "ON " + pArgs.ppm if bOn else "OFF", flush=True)
	elif strCmd == "FCLR":
		aryFlash[:] = b"\xff" * len(aryFlash)
		print("FCLR", flush=True)
	elif strCmd == "FWRT":
		nAddr = int.from_bytes(pBody[4:8], "big")
		pData = pBody[8:] if pData is None else pData
		aryFlash[nAddr:nAddr + len(pData)] = pData
		print("FWRT 0x%06X %d" % (nAddr, len(pData)), flush=True)
	else:
		print("unknown", pBody[:16].hex(), flush=True)


nMaster, nSlave = pty.openpty()
tty.setraw(nSlave)
if os.path.lexists(pArgs.port):
	os.remove(pArgs.port)
os.symlink(os.ttyname(nSlave), pArgs.port)

os.makedirs(pArgs.bus, exist_ok=True)
strSock = os.path.join(pArgs.bus, "%04x_%04x" % (pArgs.vid, pArgs.pid))
if os.path.lexists(strSock):
	os.remove(strSock)
pListen = socket.socket(socket.AF_UNIX, socket.SOCK_SEQPACKET)
pListen.bind(strSock)
pListen.listen()
print("serial:", pArgs.port, "usb:", strSock, "display:", pArgs.ppm, flush=True)

aryBuf = b""
dicPending = {}
while True:
	aryReady = select.select([nMaster, pListen] + list(dicPending), [], [])[0]
	for p in aryReady:
		if p == nMaster:
			aryBuf += os.read(nMaster, 65536)
			while aryBuf and aryBuf[0] != 0x01:
				aryBuf = aryBuf[1:]
			while len(aryBuf) >= 3 and len(aryBuf) >= 3 + (aryBuf[1] << 8 | aryBuf[2]):
				nLen = 3 + (aryBuf[1] << 8 | aryBuf[2])
				os.write(nMaster, b"\x06")
				command(aryBuf[3:nLen])
				os.write(nMaster, b"\x16")
				aryBuf = aryBuf[nLen:]
		elif p == pListen:
			dicPending[pListen.accept()[0]] = None
		else:
			pMsg = p.recv(65536)
			if not pMsg:
				del dicPending[p]
				p.close()
			elif dicPending[p] is not None:
				command(dicPending[p], pMsg)
				dicPending[p] = None
			elif pMsg[:4] == b"FWRT" and len(pMsg) == 8:
				dicPending[p] = pMsg
			else:
				command(pMsg)
