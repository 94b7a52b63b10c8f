/*
 * Runs ThreadProc's transfer and display jobs against a Python script in a separate process that
 * acts as the device. It listens on a serial path and a USB bus folder inside the test folder and
 * writes the displayed picture to a PPM file. Before each job the test saves settings through
 * PhotoData, because the jobs read their port and mode from the saved settings. The script's
 * standard output is the check channel: a "serial:" line once it is ready, then "VIEW ON" or "VIEW
 * OFF" lines. Dispose kills the script if it is still running.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Transfer and display through ThreadProc, with stubs/frame.py as the device. Needs the stand-in
/// libraries on LD_LIBRARY_PATH and LD_PRELOAD, as the README's test command sets them.
/// </summary>
public class FrameTests : IDisposable
{

	/// <summary>
	/// xUnit creates a new instance for each test, so each test gets its own temporary folder.
	/// </summary>
	private string strFolder = ImageTests.NewFolder();
	private Process pFrame;

	public void Dispose()
	{
		if (pFrame != null && !pFrame.HasExited) {
			pFrame.Kill();
		}
	}

	private void StartFrame()
	{
		string strScript = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/frame.py");

		pFrame = Process.Start(new ProcessStartInfo("python3", "\"" + strScript + "\" --port " + strFolder + "/tty --bus " + strFolder + "/bus --ppm " + strFolder + "/view.ppm") {
			UseShellExecute = false,
			RedirectStandardOutput = true
		});
		// Waiting for the first line ensures the serial path exists before the job opens it.
		Assert.StartsWith("serial:", pFrame.StandardOutput.ReadLine());
	}

	/// <summary>
	/// Reads the stand-in's lines until one starts with strStart, for at most 20 s.
	/// </summary>
	private bool WaitLine(string strStart)
	{
		// Reading happens on a task, so a silent process cannot block the test beyond the timeout.
		Task<bool> pRead = Task.Run(delegate {
			string str;
			while ((str = pFrame.StandardOutput.ReadLine()) != null) {
				if (str.StartsWith(strStart)) {
					return true;
				}
			}
			return false;
		});
		// Result is read only after Wait returns true, so a timeout yields false without blocking.
		return pRead.Wait(20000) && pRead.Result;
	}

	/// <summary>
	/// Saves the settings as the main window does, with the default frame where the code looks for it.
	/// </summary>
	private PhotoData SaveData(string strComPort, bool bUsb)
	{
		string strFrameFolder = PhotoData.GetApplicationPath() + "..\\FrameImage";
		PhotoData pData = new PhotoData();

		// The bus folder is the same one passed to the script with --bus.
		Environment.SetEnvironmentVariable("UUSBD_BUS", strFolder + "/bus");
		Directory.CreateDirectory(strFrameFolder);
		// The overwrite flag lets repeated runs replace the copied frame.
		File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../FrameImage/0.なし.bmp"), strFrameFolder + "\\0.なし.bmp", true);
		ImageTests.WritePicture(strFolder, "p.bmp");
		pData.strImageFilePath = strFolder;
		pData.strImageName = "p.bmp";
		pData.strComPortName = strComPort;
		pData.bUsb = bUsb;
		pData.nRotateIndex = 1;
		pData.Save();
		return pData;
	}

	private static bool Transfer(out object pResult)
	{
		BackgroundWorker pWorker = new BackgroundWorker();
		// The event args are built here, so the test can read Result after the synchronous call.
		DoWorkEventArgs e = new DoWorkEventArgs(null);
		bool bRet;

		pWorker.WorkerReportsProgress = true;
		pWorker.WorkerSupportsCancellation = true;
		bRet = ThreadProc.ImageTransProc(pWorker, e);
		pResult = e.Result;
		return bRet;
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TransferShowsThePicture(bool bUsb)
	{
		object pResult;
		PhotoData pData;
		byte[] aryRGB;
		byte[] aryView;

		StartFrame();
		pData = SaveData(strFolder + "/tty", bUsb);
		Assert.True(Transfer(out pResult));
		Assert.Equal("正常終了", pResult);
		Assert.True(WaitLine("VIEW ON"));

		aryRGB = ImageCtrl.GetImageRawData(PhotoData.GetApplicationPath() + "..\\FrameImage\\0.なし.bmp", strFolder + "\\p.bmp", 1, pData.bCenter, pData.bFit);
		aryView = File.ReadAllBytes(strFolder + "/view.ppm");
		// 484 × 276 × 3 = 400752. The first 400752 bytes of the raw data must equal the file's
		// last 400752 bytes, which skips the PPM header.
		Assert.Equal(aryRGB.Take(400752), aryView.Skip(aryView.Length - 400752));
	}

	[Fact]
	public void ViewCtrlProcSwitchesTheDisplay()
	{
		StartFrame();
		SaveData(strFolder + "/tty", false);
		ThreadProc.ViewCtrlProc(false);
		Assert.True(WaitLine("VIEW OFF"));
		ThreadProc.ViewCtrlProc(true);
		Assert.True(WaitLine("VIEW ON"));
	}

	[Fact]
	public void TransferReportsWhatFailed()
	{
		object pResult;

		// A path that does not exist fails at opening the port.
		SaveData(strFolder + "/none", false);
		Assert.False(Transfer(out pResult));
		Assert.Equal("シリアルポートOPENエラー", pResult);

		// A pseudo-terminal with nothing behind it.
		pFrame = Process.Start(new ProcessStartInfo("python3", "-c \"import os,pty,time;m,s=pty.openpty();os.symlink(os.ttyname(s),'" + strFolder + "/mute');print();time.sleep(60)\"") {
			UseShellExecute = false,
			RedirectStandardOutput = true
		});
		// Reading the printed empty line ensures the symlink exists before it is used.
		pFrame.StandardOutput.ReadLine();
		SaveData(strFolder + "/mute", false);
		Assert.False(Transfer(out pResult));
		Assert.Equal("シリアル接続エラー", pResult);

		// USB with no device on the bus.
		SaveData("", true);
		// Only failure is checked here, not the message.
		Assert.False(Transfer(out pResult));
	}

}
