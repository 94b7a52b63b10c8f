/*
 * Holds the application's settings and keeps them under one key in the current user's registry.
 * The constructor fills in defaults, Load replaces them with the stored values, and Save writes
 * them all back as strings. ThreadProc builds a fresh instance and calls Load each time it needs
 * the settings.
 */
using System;
using Microsoft.Win32;
using System.IO.Ports;
using System.Drawing;
using System.Windows.Forms;

internal class PhotoData
{

	public string strAppPath;
	public string strImageFilePath;
	public string strImageName;
	public string strFrameName;
	public string strComPortName;
	public int nTransCount;

	public int nTime;

	public int nTimeCount;
	public int nRotateIndex;
	public bool bCenter;
	public bool bFit;

	public bool bUsb;

	public ushort VenderId;

	public ushort ProductId;
	public PhotoData()
	{

		// GetApplicationPath ends in a separator, so this names an Image folder next to the
		// program's folder.
		this.strImageFilePath = GetApplicationPath() + "..\\Image";
		this.strImageName = "";
		this.strFrameName = "0.なし";
		this.strComPortName = "COM1";
		this.nTransCount = 0;
		this.nTime = 5;
		this.nTimeCount = 0;
		this.nRotateIndex = 0;
		this.bCenter = true;
		this.bFit = true;
		this.bUsb = true;
		this.VenderId = 0x0B7E;
		this.ProductId = 0x8000;

	}

	public bool Load()
	{

		RegistryKey hKey = null;

		bool bRet = false;


		// OpenSubKey gives null when the key is missing, which sends the code to Save so the
		// defaults are written for the next run.
		hKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\AlleTra\\DigitalPhotoFrame");

		if ((hKey != null)) {
			// A missing value reads as null: strings stay null, and Convert gives 0 for the
			// numbers and false for the flags, so a lost VenderId becomes 0 rather than the
			// default.
			this.strImageFilePath = (string)hKey.GetValue("ImagePath");
			this.strImageName = (string)hKey.GetValue("ImageName");
			this.strFrameName = (string)hKey.GetValue("FrameName");
			this.strComPortName = (string)hKey.GetValue("ComPort");
			this.nTransCount = Convert.ToInt32(hKey.GetValue("TransCount"));
			this.nTime = Convert.ToInt32(hKey.GetValue("Time"));
			this.nTimeCount = Convert.ToInt32(hKey.GetValue("TimeCount"));
			this.nRotateIndex = Convert.ToInt32(hKey.GetValue("Rotate"));
			this.bCenter = Convert.ToBoolean(hKey.GetValue("ImageCenter"));
			this.bFit = Convert.ToBoolean(hKey.GetValue("ImageFit"));
			this.bUsb = Convert.ToBoolean(hKey.GetValue("USB"));
			this.VenderId = Convert.ToUInt16(hKey.GetValue("VenderId"));
			this.ProductId = Convert.ToUInt16(hKey.GetValue("ProductId"));
			hKey.Close();
			bRet = true;
		} else {
			Save();
		}

		return bRet;
	}

	public void Save()
	{

		RegistryKey hKey = null;

		// CreateSubKey opens the key or creates it. Every value is stored as text, which Load
		// converts back (booleans as "True" or "False").
		hKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\AlleTra\\DigitalPhotoFrame");
		if (!(hKey == null)) {
			hKey.SetValue("ImagePath", this.strImageFilePath);
			hKey.SetValue("ImageName", this.strImageName);
			hKey.SetValue("FrameName", this.strFrameName);
			hKey.SetValue("ComPort", this.strComPortName);
			hKey.SetValue("TransCount", this.nTransCount.ToString());
			hKey.SetValue("Time", this.nTime.ToString());
			hKey.SetValue("TimeCount", this.nTimeCount.ToString());
			hKey.SetValue("Rotate", this.nRotateIndex.ToString());
			hKey.SetValue("ImageCenter", this.bCenter.ToString());
			hKey.SetValue("ImageFit", this.bFit.ToString());
			hKey.SetValue("USB", this.bUsb.ToString());

			hKey.SetValue("VenderId", this.VenderId.ToString());
			hKey.SetValue("ProductId", this.ProductId.ToString());

			hKey.Close();
		}
	}

	public static string GetApplicationPath()
	{
		// Strips the executable's file name from its full path, leaving the folder with its
		// trailing separator; under any other file name the full path comes back unchanged.
		return Application.ExecutablePath.Replace("FR60_PhotoFrame.exe", "");
	}
}
