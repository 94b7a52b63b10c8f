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


		strArray = new string[strFileArrayJPG.Length + strFileArrayBMP.Length - 1 + 1];

		for (i = 0; i <= strFileArrayJPG.Length - 1; i++) {
			strArray.SetValue(Path.GetFileName(strFileArrayJPG[i]), i);
		}

		for (i = 0; i <= strFileArrayBMP.Length - 1; i++) {
			strArray.SetValue(Path.GetFileName(strFileArrayBMP[i]), strFileArrayJPG.Length + i);
		}


	}


	public static byte[] GetImageRawData(string strFrameFileName, string strImageFileName, int nRotateIndex, bool bCenter, bool bFit)
	{


		int x, y;
		byte[] aryByte = null;
		Bitmap bmpRaw = null;


		// 49 × 8192 = 401408 bytes are sent. The 484 × 276 × 3 = 400752 pixel bytes leave 656
		// trailing zeros.
		aryByte = new byte[401408 - 1 + 1];
		Color pixClr = default(Color);


		bmpRaw = new Bitmap(GetDrawImage(strFrameFileName, strImageFileName, nRotateIndex, bCenter, bFit));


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



		return aryByte;

	}
}
