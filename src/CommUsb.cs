/*
 * Drives the device over a USB pipe opened through uusbd.dll. Initialize opens the device by the
 * vendor and product IDs in PhotoData and then its pipe. Each command goes out as one or two
 * WriteFile calls with no reply awaited, and MyExit closes both handles. The handles start invalid
 * and go back to invalid when closed, so MyExit can run at any time and more than once.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal partial class CommUsb : CommBase, IDisposable
{

	/// <summary>
	/// The Win32 invalid-handle value; the code treats it as the failure result of both native open
	/// calls and as the "not open" marker.
	/// </summary>
	private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

	private IntPtr m_hUsb;
	private IntPtr m_hPipe;

	public CommUsb():base()
	{
		this.m_hUsb = INVALID_HANDLE_VALUE;
		this.m_hPipe = INVALID_HANDLE_VALUE;
	}


	private void Cleanup()
	{
		this.MyExit();
	}



	public virtual bool Initialize(PhotoData pData)
	{
		bool bRet = false;

		this.m_hUsb = UsbNativeMethods.Uusbd_Open_mask(12, 0, 0, pData.VenderId, pData.ProductId, 0);
		if (this.m_hUsb == INVALID_HANDLE_VALUE)
   {
			Trace.WriteLine("Uusbd_Open_mask Err.");
		} else {
			// The pipe is opened only after the device handle is valid, on interface 0, pipe 0.
			this.m_hPipe = UsbNativeMethods.Uusbd_OpenPipe(this.m_hUsb, 0, 0);
			if (this.m_hPipe == INVALID_HANDLE_VALUE) {
				Trace.WriteLine("Uusbd_OpenPipe Err.");
			} else {
				bRet = true;
			}
		}
		return bRet;

	}

	public virtual void MyExit()
	{

		// The pipe is closed first, then the device handle it was opened from; each handle is
		// reset, so a second call does nothing.
		if (INVALID_HANDLE_VALUE != this.m_hPipe) {
			UsbNativeMethods.CloseHandle(this.m_hPipe);
			this.m_hPipe = INVALID_HANDLE_VALUE;
		}
		if (INVALID_HANDLE_VALUE != this.m_hUsb) {
			UsbNativeMethods.Uusbd_Close(this.m_hUsb);
			this.m_hUsb = INVALID_HANDLE_VALUE;
		}

	}


	public virtual bool CommandView(bool bValue)
	{

		byte[] WriteBuf = null;
		bool bRet = false;
		// Unlike the serial frame, there is no 0x01 marker or length prefix: just four command
		// bytes and a two-byte parameter, 1 to show and 0 to hide.
		WriteBuf = new byte[6];
		WriteBuf[0] = 0x56;
		WriteBuf[1] = 0x49;
		WriteBuf[2] = 0x45;
		WriteBuf[3] = 0x57;
		WriteBuf[4] = 0xff;
		WriteBuf[5] = 0x00;

		Trace.WriteLine("CommandView");

		if (bValue) {
			WriteBuf[4] = 0x01;
		} else {
			WriteBuf[4] = 0x00;
		}

		if (Write(WriteBuf, 0, WriteBuf.Length)) {
			bRet = true;
		}

		return bRet;

	}

	public virtual bool CommandFlashClear()
	{

		byte[] WriteBuf = null;
		bool bRet = false;

		WriteBuf = new byte[6];
		WriteBuf[0] = 0x46;
		WriteBuf[1] = 0x43;
		WriteBuf[2] = 0x4C;
		WriteBuf[3] = 0x52;
		WriteBuf[4] = 0x00;
		WriteBuf[5] = 0x00;

		Trace.WriteLine("CommandFlashClear");

		if (Write(WriteBuf, 0, WriteBuf.Length)) {
			bRet = true;
		}

		return bRet;

	}


	/// <summary>
	/// 'F','W','R','T' and the address, most significant byte first, then the data as a second
	/// write. True means only that both writes succeeded.
	/// </summary>
	public virtual bool CommandFlashWrite(uint nAddr, byte[] pArray, int offset, int size)
	{

		byte[] WriteBuf = null;
		bool bRet = false;

		WriteBuf = new byte[8];
		WriteBuf[0] = 0x46;
		WriteBuf[1] = 0x57;
		WriteBuf[2] = 0x52;
		WriteBuf[3] = 0x54;
		WriteBuf[4] = (byte)(nAddr >> 24);
		WriteBuf[5] = (byte)(nAddr >> 16);
		WriteBuf[6] = (byte)(nAddr >> 8);
		WriteBuf[7] = (byte)(nAddr >> 0);

		if (Write(WriteBuf, 0, WriteBuf.Length)
			&& Write(pArray, offset, size)) {
			bRet = true;
		}

		return bRet;

	}

	/// <summary>
	/// True only when every byte of pArray[offset .. offset + size) reached the pipe.
	/// </summary>
	public virtual bool Write(byte[] pArray, int offset, int size)
	{

		byte[] WriteBuf = null;
		uint u32Written = 0;
		bool bRet = false;

		// WriteFile takes the buffer from index 0, so the slice is copied into a fresh array; an
		// offset or size outside pArray makes BlockCopy throw.
		WriteBuf = new byte[size];
		Buffer.BlockCopy(pArray, offset, WriteBuf, 0, size);

		// The write is synchronous (no OVERLAPPED), and a short write counts as failure: for
		// example, 8192 bytes requested and 4096 written gives false.
		if (UsbNativeMethods.WriteFile(this.m_hPipe, WriteBuf, (uint)size, out u32Written, IntPtr.Zero)
			&& u32Written == size) {
			bRet = true;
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

/// <summary>
/// P/Invoke declarations; the kernel32 calls keep the last Win32 error and marshal their BOOL
/// results to bool.
/// </summary>
internal static class UsbNativeMethods
{

	[DllImport("uusbd.dll")]
	public static extern IntPtr Uusbd_Open_mask(uint flag, byte bClass, byte bSubClass, ushort wVendor, ushort wProduct, byte bcdDevice);

	[DllImport("uusbd.dll")]
	public static extern IntPtr Uusbd_OpenPipe(IntPtr hUsb, byte byInterface, byte byPipe);

	[DllImport("uusbd.dll")]
	public static extern void Uusbd_Close(IntPtr hUsb);

	[DllImport("kernel32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool CloseHandle(IntPtr hObject);

	[DllImport("kernel32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

}
