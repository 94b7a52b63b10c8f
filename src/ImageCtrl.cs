using System;
using System.IO;
using System.Drawing;

internal partial class ImageCtrl
{


	/// <summary>
	/// Fills strArray with bare file names, all JPG before all BMP. An empty folder gives an empty
	/// array.
	/// </summary>
	public static void GetImageFileList(string strFilePath, ref string[] strArray)
	{
		int i;
		string[] strFileArrayJPG;
		string[] strFileArrayBMP;
		strFileArrayJPG = Directory.GetFiles(strFilePath, "*.jpg");
		strFileArrayBMP = Directory.GetFiles(strFilePath, "*.bmp");


		strArray = new string[strFileArrayJPG.Length + strFileArrayBMP.Length];

		for (i = 0; i < strFileArrayJPG.Length; i++) {
			strArray.SetValue(Path.GetFileName(strFileArrayJPG[i]), i);
		}

		for (i = 0; i < strFileArrayBMP.Length; i++) {
			strArray.SetValue(Path.GetFileName(strFileArrayBMP[i]), strFileArrayJPG.Length + i);
		}


	}


	/// <summary>
	/// The 484 × 276 picture: on black, the image rotated clockwise by nRotateIndex × 90°, fitted
	/// keeping its aspect ratio when bFit, centred when bCenter, then the frame over it without
	/// its transparent colour (the bottom-left pixel's).
	/// </summary>
	public static Bitmap GetDrawImage(string strFrameFileName, string strImageFileName, int nRotateIndex, bool bCenter, bool bFit)
	{

		int nWidth, nHeight;
		float fScale;
		Bitmap bmpDraw = null;
		Bitmap bmpImage = null;
		Bitmap bmpFrame = null;
		Image imgFrameFile = null;
		Graphics g = null;

		// Read through a stream: GDI+ does not map the backslashes of these paths.
		bmpImage = new Bitmap(new MemoryStream(File.ReadAllBytes(strImageFileName)));
		// A 32-bit copy of the frame: libgdiplus keys no colour out of a bitmap as it was read.
		imgFrameFile = Image.FromStream(new MemoryStream(File.ReadAllBytes(strFrameFileName)));
		bmpFrame = new Bitmap(imgFrameFile);
		imgFrameFile.Dispose();
		bmpImage.RotateFlip((RotateFlipType)nRotateIndex);

		nWidth = bmpImage.Width;
		nHeight = bmpImage.Height;
		if (bFit) {
			fScale = Math.Min(484f / nWidth, 276f / nHeight);
			nWidth = (int)(nWidth * fScale);
			nHeight = (int)(nHeight * fScale);
		}

		bmpDraw = new Bitmap(484, 276);
		g = Graphics.FromImage(bmpDraw);
		g.Clear(Color.Black);
		if (bCenter) {
			g.DrawImage(bmpImage, (484 - nWidth) / 2, (276 - nHeight) / 2, nWidth, nHeight);
		} else {
			g.DrawImage(bmpImage, 0, 0, nWidth, nHeight);
		}

		// The bottom-left pixel's colour, as .NET's MakeTransparent() takes it (Mono's takes the top-left).
		bmpFrame.MakeTransparent(bmpFrame.GetPixel(0, bmpFrame.Height - 1));
		g.DrawImage(bmpFrame, 0, 0, 484, 276);

		g.Dispose();
		bmpImage.Dispose();
		bmpFrame.Dispose();

		return bmpDraw;

	}


	public static byte[] GetImageRawData(string strFrameFileName, string strImageFileName, int nRotateIndex, bool bCenter, bool bFit)
	{


		int x, y;
		byte[] aryByte = null;
		Bitmap bmpRaw = null;
		Bitmap bmpDraw = null;


		// 49 × 8192 = 401408 bytes are sent. The 484 × 276 × 3 = 400752 pixel bytes leave 656
		// trailing zeros.
		aryByte = new byte[401408];
		Color pixClr = default(Color);


		bmpDraw = GetDrawImage(strFrameFileName, strImageFileName, nRotateIndex, bCenter, bFit);
		bmpRaw = new Bitmap(bmpDraw);
		bmpDraw.Dispose();


		// GetPixel throws unless the image is at least 484 × 276. Rows are 1452 bytes; pixel (1,1)
		// starts at 1455.
		for (y = 0; y <= 275; y++) {
			for (x = 0; x <= 483; x++) {
				pixClr = bmpRaw.GetPixel(x, y);

				aryByte[y * 484 * 3 + x * 3] = pixClr.R;
				aryByte[y * 484 * 3 + x * 3 + 1] = pixClr.G;
				aryByte[y * 484 * 3 + x * 3 + 2] = pixClr.B;
			}
		}
		bmpRaw.Dispose();



		return aryByte;

	}
}
