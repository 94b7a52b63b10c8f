/*
 * Checks ImageCtrl's composing and listing, and ThreadProc's S-record writer, using files in new
 * temporary folders. The shared helpers NewFolder and WritePicture are also used by FrameTests.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ImageTests
{

	internal static string NewFolder()
	{
		// A random name keeps each test's files apart.
		string strPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(strPath);
		return strPath;
	}

	/// <summary>
	/// A 40 × 20 picture, red on the left and blue on the right.
	/// </summary>
	internal static string WritePicture(string strFolder, string strName)
	{
		// Columns 0..19 are red and columns 20..39 are blue.
		Bitmap bmp = new Bitmap(40, 20);
		Graphics g = Graphics.FromImage(bmp);
		g.Clear(Color.Blue);
		g.FillRectangle(Brushes.Red, 0, 0, 20, 20);
		g.Dispose();
		bmp.Save(Path.Combine(strFolder, strName), ImageFormat.Bmp);
		return Path.Combine(strFolder, strName);
	}

	private static void AssertColor(Color clr, Bitmap bmp, int x, int y)
	{
		Assert.Equal(clr.ToArgb(), bmp.GetPixel(x, y).ToArgb());
	}

	[Fact]
	public void CreateImageFileWritesSRecords()
	{
		string strFile = Path.Combine(NewFolder(), "a.mot");
		// 401408 / 16 = 25088 data records. With the header, the S8 terminator and the empty
		// string after the last CRLF, that makes 25091 lines.
		byte[] aryRGB = new byte[401408];
		string[] strLines;

		aryRGB[16] = 0x12;
		aryRGB[31] = 0xAB;
		Assert.True(ThreadProc.CreateImageFile(strFile, aryRGB));
		strLines = File.ReadAllText(strFile).Split(new string[] { "\r\n" }, StringSplitOptions.None);

		Assert.Equal(25091, strLines.Length);
		Assert.Equal("S00600004450461F", strLines[0]);
		// The second data record holds bytes 16..31 at address 0x180010, so 0x12 comes first and
		// 0xAB last. Its count 0x14 = 3 address bytes + 16 data bytes + 1 checksum byte.
		Assert.Equal("S214180010120000000000000000000000000000AB06", strLines[2]);
		// The last record begins at 0x180000 + 401408 − 16 = 0x1E1FF0.
		Assert.Equal("S2141E1FF000000000000000000000000000000000BE", strLines[25088]);
		Assert.Equal("S804000000FB", strLines[25089]);
		Assert.Equal("", strLines[25090]);
	}

	[Fact]
	public void GetDrawImageRotatesFitsCentresAndFrames()
	{
		string strFolder = NewFolder();
		string strPicture = WritePicture(strFolder, "p.bmp");
		string strFrame = Path.Combine(strFolder, "f.bmp");
		Bitmap bmpFrame = new Bitmap(484, 276);
		Graphics g = Graphics.FromImage(bmpFrame);
		Bitmap bmp;

		// White is the frame's transparent colour, taken from the bottom-left pixel.
		g.Clear(Color.White);
		g.FillRectangle(Brushes.Lime, 0, 0, 10, 10);
		g.Dispose();
		bmpFrame.Save(strFrame, ImageFormat.Bmp);

		// Fitted: 484 × 242, centred between black bands of 17 rows.
		bmp = ImageCtrl.GetDrawImage(strFrame, strPicture, 0, true, true);
		Assert.Equal(new Size(484, 276), bmp.Size);
		AssertColor(Color.Lime, bmp, 5, 5);
		AssertColor(Color.Black, bmp, 200, 5);
		AssertColor(Color.Red, bmp, 100, 30);
		AssertColor(Color.Blue, bmp, 400, 240);
		AssertColor(Color.Black, bmp, 200, 270);

		// Turned 90° clockwise at its own size, 20 × 40 at the top-left corner: red above blue.
		bmp = ImageCtrl.GetDrawImage(strFrame, strPicture, 1, false, false);
		AssertColor(Color.Red, bmp, 15, 15);
		AssertColor(Color.Blue, bmp, 15, 30);
		AssertColor(Color.Black, bmp, 25, 15);
		AssertColor(Color.Black, bmp, 15, 45);

		// Turned 180° and centred: blue left of red, around the middle.
		bmp = ImageCtrl.GetDrawImage(strFrame, strPicture, 2, true, false);
		AssertColor(Color.Blue, bmp, 225, 138);
		AssertColor(Color.Red, bmp, 258, 138);
		AssertColor(Color.Black, bmp, 242, 125);
	}

	[Fact]
	public void GetImageFileListPutsJpgBeforeBmp()
	{
		string strFolder = NewFolder();
		string[] strArray = null;

		ImageCtrl.GetImageFileList(strFolder, ref strArray);
		// An empty folder gives an empty array, not null.
		Assert.Empty(strArray);

		File.WriteAllText(Path.Combine(strFolder, "a.bmp"), "");
		File.WriteAllText(Path.Combine(strFolder, "b.jpg"), "");
		File.WriteAllText(Path.Combine(strFolder, "c.txt"), "");
		ImageCtrl.GetImageFileList(strFolder, ref strArray);
		// .jpg files are listed before .bmp files, and other extensions are left out.
		Assert.Equal(new string[] { "b.jpg", "a.bmp" }, strArray);
	}

}
