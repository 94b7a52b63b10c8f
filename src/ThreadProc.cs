/*
 * Runs the transfer to the device on a BackgroundWorker: load the settings, open USB or serial,
 * hide the display, clear the flash, render the picture to raw RGB, write it in 8 KB chunks and
 * show the display again. Each stage is reported through ReportProgress, and GetStatusString turns
 * those progress numbers into text. CreateImageFile writes the same raw data as an S-record file
 * instead.
 */
using System;


using System.Diagnostics;


using System.Windows.Forms;


using System.ComponentModel;


using System.IO;



internal partial class ThreadProc
{

	public static bool ImageTransProc(BackgroundWorker pThread, DoWorkEventArgs e)
	{

		PhotoData pData = null;
		CommBase pComm = null;

		int i;

		uint u32Addr;
		bool bRet = false;
		bool bAbort = false;



		byte[] aryRGB = null;

		string strImageFileName = null;
		string strFrameFileName = null;



		pData = new PhotoData();

		try {

			pData.Load();

			pComm = GetCommInterface(pData.strComPortName, pData.bUsb);
			// e.Result is set to each stage's error text before that stage starts, so after a
			// failure the text left there names the stage. It is replaced by the success text only
			// once the display is switched back on without cancellation.
			e.Result = "シリアルポートOPENエラー";

			pThread.ReportProgress(1);


			if (!pComm.Initialize(pData)) {
				bAbort = true;
			} else {
				e.Result = "シリアル接続エラー";
				pThread.ReportProgress(2);

				if (!pComm.CommandView(false)) {
					bAbort = true;
				} else {
					e.Result = "フラッシュ消去エラー";
					pThread.ReportProgress(3);

					if (!pComm.CommandFlashClear()) {
						bAbort = true;
					} else {
						// The transfer count is saved once the flash is cleared, before any image
						// data is sent.
						pData.nTransCount = pData.nTransCount + 1;
						pData.Save();

						e.Result = "画像作成エラー";
						pThread.ReportProgress(4);
						strFrameFileName = PhotoData.GetApplicationPath() + "..\\FrameImage" + "\\" + pData.strFrameName + ".bmp";
						strImageFileName = pData.strImageFilePath + "\\" + pData.strImageName;

						aryRGB = ImageCtrl.GetImageRawData(strFrameFileName, strImageFileName, pData.nRotateIndex, pData.bCenter, pData.bFit);

						if (pThread.CancellationPending) {
							e.Cancel = true;
						} else {
							e.Result = "画像転送エラー";

							pThread.ReportProgress(5);

							// 49 chunks of 8192 bytes cover the 401408-byte buffer, which holds
							// 484 × 276 × 3 = 400752 bytes of picture followed by zeros; chunk 48
							// goes to 0xE0000.
							u32Addr = 0x00080000;

							for (i = 0; i <= 48; i++) {
								if (!pComm.CommandFlashWrite(u32Addr, aryRGB, i * 8192, 8192)) {
									bAbort = true;
									break;
								}
								if (pThread.CancellationPending) {
									e.Cancel = true;
									break;
								}
								u32Addr = u32Addr + 8192;
								// Progress runs from 6 to 54 across the chunks.
								pThread.ReportProgress(i + 6);
							}

							// i passes 48 only when no break happened, so bRet is true only after
							// all 49 chunks were written.
							if (i > 48) {
								bRet = true;
							}
						}
					}
				}
			}
		} catch (Exception exp) {
			Trace.WriteLine(exp.ToString());
		}

		// Cancellation and exceptions in the block above leave bAbort false, so the display is
		// still switched back on in those cases; only a failed command skips this.
		if (!bAbort) {
			try {
				e.Result = "液晶開始書き込みエラー";
				pThread.ReportProgress(54);
				if (pComm.CommandView(true)) {

					pThread.ReportProgress(54);

					pThread.ReportProgress(55);

					if (!e.Cancel) {
						e.Result = "正常終了";
					}
				}

			} catch (Exception exp) {
				Trace.WriteLine(exp.ToString());
			}
		}

		pComm.MyExit();

		return bRet;

	}



	public static void ViewCtrlProc(bool bView)
	{
		PhotoData pData = null;
		CommBase pComm = null;
		bool bRet = false;

		pData = new PhotoData();

		pData.Load();

		pComm = GetCommInterface(pData.strComPortName, pData.bUsb);


		if (pComm.Initialize(pData)) {
			if (pComm.CommandView(bView)) {
				bRet = true;
			}
		}


		pComm.MyExit();

	}

	public static string GetStatusString(int nID)
	{

		string str = null;
		str = "不明";

		if (nID == 0) {
			str = "画像転送処理開始";
		} else if (nID == 1) {
			str = "通信初期化";
		} else if (nID == 2) {
			str = "液晶表示停止";
		} else if (nID == 3) {
			str = "フラッシュ消去";
		} else if (nID == 4) {
			str = "転送用画像作成";
		} else if (nID == 5) {
			str = "画像転送中";
		} else if (nID == 54) {
			str = "液晶表示開始";
		} else if (nID == 55) {
			str = "転送正常終了";
		} else {
			// IDs 6 to 53, the chunk progress, share the text of 5, as does any unknown ID.
			str = "画像転送中";
		}

		return str;
	}


	public static bool CreateImageFile(string strFullPathName, byte[] aryRGB)
	{
		int addr;

		StreamWriter oSw = null;
		bool bRet = false;

		try {

			oSw = new StreamWriter(strFullPathName);

			oSw.Write("S00600004450461F" + "\r\n");

			// 401408 / 16 = 25088 S2 lines, addressed from 0x180000 (1572864).
			for (addr = 0; addr < 401408; addr += 16) {
				OutData(oSw, (uint)(addr + 1572864), aryRGB, (uint)addr, 16);
			}

			oSw.Write("S804000000FB" + "\r\n");
			oSw.Close();
			bRet = true;

		} catch (Exception exp) {
			Trace.WriteLine(exp.ToString());
		}

		return bRet;

	}


	/// <summary>
	/// One S2 line: count, 24-bit address, the data and the ones' complement of the low byte of
	/// their sum.
	/// </summary>
	private static void OutData(StreamWriter oSw, uint addr, byte[] data, uint offset, int count)
	{
		int i;
		int nSum;
		string str = null;

		// The count byte is count + 4, covering the three address bytes and the checksum; for 16
		// data bytes it is 0x14.
		nSum = (count + 4) + (int)((addr >> 16) & 0xFF) + (int)((addr >> 8) & 0xFF) + (int)(addr & 0xFF);
		str = "S2" + (count + 4).ToString("X2") + (addr & 0xFFFFFF).ToString("X6");

		for (i = 0; i < count; i++) {
			str += data[offset + i].ToString("X2");
			nSum += data[offset + i];
		}

		oSw.Write(str + ((byte)~nSum).ToString("X2") + "\r\n");
	}


	private static CommBase GetCommInterface(string strComm, bool bUsb)
	{
			CommBase ret = null;
		if (bUsb) {
			ret = new CommUsb();
		} else {
			ret = new CommUart();
		}
		return ret;
	}

}
