/*
 * Declares the operations a communication back end must provide: setup from a PhotoData, a view
 * toggle, flash clearing and writing, raw byte writes, and exit; every bool crosses interop as one
 * byte.
 */
using System.Runtime.InteropServices;

internal interface CommBase
{
    [return: MarshalAs(UnmanagedType.U1)]
    bool Initialize(PhotoData pData);

    void MyExit();

    [return: MarshalAs(UnmanagedType.U1)]
    bool CommandView([MarshalAs(UnmanagedType.U1)] bool bValue);

    [return: MarshalAs(UnmanagedType.U1)]
    bool CommandFlashClear();

    [return: MarshalAs(UnmanagedType.U1)]
    bool CommandFlashWrite(uint nAddr, byte[] pArray, int offset, int size);

    [return: MarshalAs(UnmanagedType.U1)]
    bool Write(byte[] pArray, int offset, int size);
}
