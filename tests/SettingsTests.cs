/*
 * Checks that every PhotoData field survives Save then Load, using values away from the defaults,
 * and that ComString orders port names by their number.
 */
using System;
using Xunit;

public class SettingsTests
{

	[Fact]
	public void SaveThenLoadKeepsEveryValue()
	{
		PhotoData pData = new PhotoData();
		PhotoData pLoaded = new PhotoData();

		pData.strImageFilePath = "/tmp/写真";
		pData.strImageName = "a.jpg";
		pData.strFrameName = "1.枠";
		pData.strComPortName = "COM7";
		pData.nTransCount = 12;
		pData.nTime = 9;
		pData.nTimeCount = 3;
		pData.nRotateIndex = 2;
		pData.bCenter = false;
		pData.bFit = false;
		pData.bUsb = false;
		pData.VenderId = 0x1234;
		pData.ProductId = 0xFEDC;
		pData.Save();

		Assert.True(pLoaded.Load());
		// Packing the values as object arrays lets one assertion cover all thirteen fields. The
		// ushort casts make the boxed types match, since a boxed int never equals a boxed ushort.
		Assert.Equal(new object[] { "/tmp/写真", "a.jpg", "1.枠", "COM7", 12, 9, 3, 2, false, false, false, (ushort)0x1234, (ushort)0xFEDC },
			new object[] { pLoaded.strImageFilePath, pLoaded.strImageName, pLoaded.strFrameName, pLoaded.strComPortName, pLoaded.nTransCount, pLoaded.nTime, pLoaded.nTimeCount,
				pLoaded.nRotateIndex, pLoaded.bCenter, pLoaded.bFit, pLoaded.bUsb, pLoaded.VenderId, pLoaded.ProductId });
	}

	[Fact]
	public void ComStringOrdersPortsByNumber()
	{
		string[] strPorts = { "COM10", "COM3", "COM1" };

		Array.Sort(strPorts, new ComString());
		// A plain string sort would put COM10 before COM3.
		Assert.Equal(new string[] { "COM1", "COM3", "COM10" }, strPorts);
	}

}
