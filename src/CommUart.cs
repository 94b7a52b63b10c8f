/*
 * Drives the device over a serial port. Initialize opens the port named in PhotoData. Each command
 * builds a frame, sends it with Write and then reads two reply bytes. MyExit closes the port.
 * Failures come back as false, and exceptions are traced rather than thrown.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO.Ports;

internal class CommUart : CommBase, IDisposable
{

	protected SerialPort pSerialPort;

	public CommUart():base()
	{
	}


	private void Cleanup()
	{
		this.MyExit();
	}



	public virtual bool Initialize(PhotoData pData)
	{

		bool bRet = false;

		try {

			// Fixed line settings: 57600 baud, 8 data bits, no parity, one stop bit. A write that
			// stalls for over 2000 ms throws, and Write turns that into false.
			this.pSerialPort = new SerialPort(pData.strComPortName, 57600, Parity.None, 8, StopBits.One);
			this.pSerialPort.WriteTimeout = 2000;
			this.pSerialPort.WriteBufferSize = 8192;
			this.pSerialPort.ReadBufferSize = 8192;

			this.pSerialPort.Open();

			bRet = true;

		} catch (Exception ex) {
			Trace.WriteLine(ex.ToString());
		}
		return bRet;

	}

	public virtual void MyExit()
	{
		if (this.pSerialPort.IsOpen) {
			this.pSerialPort.Close();
		}
	}


	public virtual bool CommandView(bool bValue)
	{

		byte[] WriteBuf = null;
		bool bRet = false;
		// The frame is 0x01, then a two-byte big-endian length of what follows (here 6), then four
		// command bytes and a two-byte parameter whose first byte is 1 to show and 0 to hide.
		WriteBuf = new byte[9];
		WriteBuf[0] = 0x01;
		WriteBuf[1] = 0x00;
		WriteBuf[2] = 0x06;
		WriteBuf[3] = 0x56;
		WriteBuf[4] = 0x49;
		WriteBuf[5] = 0x45;
		WriteBuf[6] = 0x57;
		WriteBuf[7] = 0xff;
		WriteBuf[8] = 0x00;

		if (bValue) {
			WriteBuf[7] = 0x01;
		} else {
			WriteBuf[7] = 0x00;
		}


		// The && chain stops at the first failure, so a failed write skips both waits; the second
		// reply may take up to 10 s.
		if (Write(WriteBuf, 0, WriteBuf.Length)
			&& WaitResponse(0x06, 1000)
			&& WaitResponse(0x16, 10000)) {
			bRet = true;
		}

		return bRet;


	}

	public virtual bool CommandFlashClear()
	{

		byte[] WriteBuf = null;
		bool bRet = false;
		WriteBuf = new byte[9];
		WriteBuf[0] = 0x01;
		WriteBuf[1] = 0x00;
		WriteBuf[2] = 0x06;
		WriteBuf[3] = 0x46;
		WriteBuf[4] = 0x43;
		WriteBuf[5] = 0x4C;
		WriteBuf[6] = 0x52;
		WriteBuf[7] = 0x00;
		WriteBuf[8] = 0x00;

		if (Write(WriteBuf, 0, WriteBuf.Length)
			&& WaitResponse(0x06, 1000)
			&& WaitResponse(0x16, 20000)) {
			bRet = true;
		}

		return bRet;


	}

	public virtual bool CommandFlashWrite(uint nAddr, byte[] pArray, int offset, int size)
	{

		byte[] WriteBuf = null;
		ushort u16Tmp;
		bool bRet = false;

		WriteBuf = new byte[11];
		WriteBuf[0] = 0X01;
		WriteBuf[1] = 0X00;
		WriteBuf[2] = 0X00;
		WriteBuf[3] = 0X46;
		WriteBuf[4] = 0X57;
		WriteBuf[5] = 0X52;
		WriteBuf[6] = 0X54;
		WriteBuf[7] = 0X00;
		WriteBuf[8] = 0X00;
		WriteBuf[9] = 0X00;
		WriteBuf[10] = 0X00;

		// The length counts the four command bytes, the four address bytes and the data; for size
		// 8192 it is 8200, sent as 0x20 then 0x08.
		u16Tmp = (ushort)(size + 8);

		WriteBuf[1] = (byte)(u16Tmp >> 8);
		WriteBuf[2] = (byte)(u16Tmp >> 0);

		WriteBuf[7] = (byte)(nAddr >> 24);
		WriteBuf[8] = (byte)(nAddr >> 16);
		WriteBuf[9] = (byte)(nAddr >> 8);
		WriteBuf[10] = (byte)(nAddr >> 0);

		// Header and data go out as two writes before any reply is awaited; the device gets 5 s
		// for the second reply.
		if (Write(WriteBuf, 0, WriteBuf.Length)
			&& Write(pArray, offset, size)
			&& WaitResponse(0x06, 1000)
			&& WaitResponse(0x16, 5000)) {
			bRet = true;
		}

		return bRet;

	}


	public virtual bool Write(byte[] pArray, int offset, int size)
	{

		bool bRet = false;

		try {

			this.pSerialPort.Write(pArray, offset, size);
			bRet = true;

		} catch (Exception ex) {
			Trace.WriteLine(ex.ToString());
		}
		return bRet;

	}


	/// <summary>
	/// True when one byte arrives within nTimeOut milliseconds and is not zero; a timeout throws
	/// inside SerialPort, is traced and gives false.
	/// </summary>
	private bool WaitResponse(byte byWaitCode, int nTimeOut)
	{

		bool bRet = false;

		try {
			this.pSerialPort.ReadTimeout = nTimeOut;
			byWaitCode = (byte)this.pSerialPort.ReadByte();

			if (byWaitCode != 0x00) {
				bRet = true;
			}

		} catch (Exception ex) {
			Trace.WriteLine(ex.ToString());
		}

		return bRet;

	}


	protected virtual void Dispose(bool disposing)
	{
		if (disposing) {
			this.Cleanup();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

}
