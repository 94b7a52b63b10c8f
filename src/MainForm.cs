/*
 * Builds a fixed-size window by hand, loads the saved PhotoData settings into its controls, and
 * redraws the preview through ImageCtrl whenever the picture, frame, rotation, centring or fit
 * changes. Each change copies every control back into pData before drawing, and the bLoading flag
 * keeps that from happening while the code itself is filling the controls. Transfer runs
 * ThreadProc.ImageTransProc on a BackgroundWorker, which feeds the progress bar and status label.
 * Display on/off and S-record file creation run directly on the UI thread. The settings are read
 * again after a transfer ends.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

/// <summary>
/// The main window: the choices of one PhotoData with a preview of the composed picture, and the
/// jobs (transfer, display on/off, S-record file). The choices are saved before each job.
/// </summary>
internal class MainForm : Form
{

	/// <summary>
	/// The one settings object behind every control. GetData fills it from the controls, and
	/// Save/Load move it to and from the stored settings that ThreadProc works from.
	/// </summary>
	private PhotoData pData;
	/// <summary>
	/// True while controls are filled by code. ListImage and ChoiceChanged return at once while it
	/// is set.
	/// </summary>
	private bool bLoading;

	private TextBox txtImagePath = new TextBox();
	private Button btnBrowse = new Button();
	private ListBox lstImage = new ListBox();
	private ComboBox cmbFrame = new ComboBox();
	private ComboBox cmbRotate = new ComboBox();
	private CheckBox chkCenter = new CheckBox();
	private CheckBox chkFit = new CheckBox();
	private PictureBox picPreview = new PictureBox();
	private CheckBox chkUsb = new CheckBox();
	private ComboBox cmbPort = new ComboBox();
	private Button btnTrans = new Button();
	private Button btnCancel = new Button();
	private Button btnViewOn = new Button();
	private Button btnViewOff = new Button();
	private Button btnFile = new Button();
	private ProgressBar prgTrans = new ProgressBar();
	private Label lblStatus = new Label();
	private BackgroundWorker pWorker = new BackgroundWorker();

	public MainForm()
	{
		string[] strPorts = null;

		this.Text = "デジタルフォトフレーム 画像転送";
		this.ClientSize = new Size(760, 390);
		this.FormBorderStyle = FormBorderStyle.FixedSingle;

		// AddCtrl returns the control, so a height other than the control's default can be set
		// afterwards.
		AddCtrl(picPreview, 10, 10, 486, "").Height = 278;
		picPreview.BorderStyle = BorderStyle.FixedSingle;
		AddCtrl(new Label(), 505, 12, 240, "画像フォルダ");
		AddCtrl(txtImagePath, 505, 32, 180, "");
		AddCtrl(btnBrowse, 690, 31, 60, "参照...");
		AddCtrl(lstImage, 505, 60, 245, "").Height = 120;
		AddCtrl(new Label(), 505, 190, 60, "フレーム");
		AddCtrl(cmbFrame, 570, 187, 180, "");
		AddCtrl(new Label(), 505, 220, 60, "回転");
		AddCtrl(cmbRotate, 570, 217, 180, "");
		AddCtrl(chkCenter, 505, 247, 120, "センタリング");
		AddCtrl(chkFit, 630, 247, 120, "フィット");
		AddCtrl(chkUsb, 505, 277, 60, "USB");
		AddCtrl(cmbPort, 570, 275, 180, "");
		AddCtrl(btnTrans, 10, 300, 90, "転送");
		AddCtrl(btnCancel, 105, 300, 90, "中止");
		AddCtrl(btnViewOn, 210, 300, 90, "表示ON");
		AddCtrl(btnViewOff, 305, 300, 90, "表示OFF");
		AddCtrl(btnFile, 410, 300, 110, "ファイル作成");
		AddCtrl(prgTrans, 10, 335, 740, "");
		AddCtrl(lblStatus, 10, 365, 740, "");

		cmbFrame.DropDownStyle = ComboBoxStyle.DropDownList;
		cmbRotate.DropDownStyle = ComboBoxStyle.DropDownList;
		cmbRotate.Items.AddRange(new string[] { "0°", "90°", "180°", "270°" });
		// ProgressPercentage is assigned straight to Value. The worker's reported steps must
		// therefore stay within 0..55, because the setter throws for a value outside that range.
		prgTrans.Maximum = 55;
		btnCancel.Enabled = false;

		strPorts = SerialPort.GetPortNames();
		// ComString orders ports by number, so COM3 comes before COM10.
		Array.Sort(strPorts, new ComString());
		cmbPort.Items.AddRange(strPorts);

		pWorker.WorkerReportsProgress = true;
		pWorker.WorkerSupportsCancellation = true;
		// DoWork runs on a pool thread. ImageTransProc receives the worker so it can report
		// progress and see cancellation, and it places its status text in e.Result.
		pWorker.DoWork += delegate(object sender, DoWorkEventArgs e) { ThreadProc.ImageTransProc(pWorker, e); };
		// ProgressChanged is raised on the UI thread, so the controls can be updated here.
		pWorker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e) {
			prgTrans.Value = e.ProgressPercentage;
			lblStatus.Text = ThreadProc.GetStatusString(e.ProgressPercentage);
		};
		pWorker.RunWorkerCompleted += TransCompleted;

		txtImagePath.TextChanged += delegate { ListImage(); };
		lstImage.SelectedIndexChanged += ChoiceChanged;
		cmbFrame.SelectedIndexChanged += ChoiceChanged;
		cmbRotate.SelectedIndexChanged += ChoiceChanged;
		chkCenter.CheckedChanged += ChoiceChanged;
		chkFit.CheckedChanged += ChoiceChanged;
		btnBrowse.Click += BrowseClick;
		btnTrans.Click += TransClick;
		btnCancel.Click += delegate { pWorker.CancelAsync(); };
		btnViewOn.Click += delegate { ViewCtrl(true); };
		btnViewOff.Click += delegate { ViewCtrl(false); };
		btnFile.Click += FileClick;
		this.FormClosing += delegate { SaveData(); };

		// Load, then ShowData. ShowData ends by calling ListImage, which draws the first preview.
		pData = new PhotoData();
		pData.Load();
		ShowData();
	}

	private Control AddCtrl(Control pCtrl, int x, int y, int nWidth, string strText)
	{
		// Keeps the control's current height; only position and width come from the arguments.
		pCtrl.SetBounds(x, y, nWidth, pCtrl.Height);
		pCtrl.Text = strText;
		this.Controls.Add(pCtrl);
		return pCtrl;
	}

	private void ShowData()
	{
		string strFramePath = PhotoData.GetApplicationPath() + "..\\FrameImage";

		// Each assignment below raises a change event; setting txtImagePath.Text even calls
		// ListImage. Without the flag, ChoiceChanged would run GetData on half-filled controls and
		// overwrite the loaded values.
		bLoading = true;
		cmbFrame.Items.Clear();
		if (Directory.Exists(strFramePath)) {
			foreach (string strFile in Directory.GetFiles(strFramePath, "*.bmp")) {
				cmbFrame.Items.Add(Path.GetFileNameWithoutExtension(strFile));
			}
		}
		cmbFrame.SelectedItem = pData.strFrameName;
		// SelectedIndex accepts only -1..3 here. A stored value outside that range makes the
		// setter throw.
		cmbRotate.SelectedIndex = pData.nRotateIndex;
		chkCenter.Checked = pData.bCenter;
		chkFit.Checked = pData.bFit;
		chkUsb.Checked = pData.bUsb;
		// Text is set even when the port is not in the list. The combo keeps its default editable
		// style, so a stored port that is absent now still shows.
		cmbPort.Text = pData.strComPortName;
		txtImagePath.Text = pData.strImageFilePath;
		bLoading = false;
		// Runs after the flag is cleared, so it fills the list and draws the preview.
		ListImage();
	}

	/// <summary>
	/// Lists the folder's pictures and selects the saved one, which redraws the preview.
	/// </summary>
	private void ListImage()
	{
		// The stored name is kept before the list is rebuilt. If the new folder has no file by
		// that name, nothing gets selected and the ChoiceChanged call below records "".
		string strName = pData.strImageName;
		// Stays empty when the folder does not exist, so the list is simply cleared.
		string[] strArray = new string[0];

		if (bLoading) {
			return;
		}
		bLoading = true;
		if (Directory.Exists(txtImagePath.Text)) {
			ImageCtrl.GetImageFileList(txtImagePath.Text, ref strArray);
		}
		lstImage.Items.Clear();
		lstImage.Items.AddRange(strArray);
		lstImage.SelectedItem = strName;
		bLoading = false;
		// Selection events raised while the list was rebuilt were suppressed, so the preview is
		// redrawn once here.
		ChoiceChanged(this, EventArgs.Empty);
	}

	private void GetData()
	{
		pData.strImageFilePath = txtImagePath.Text;
		// No selection is stored as "", which ChoiceChanged treats as no picture to draw.
		pData.strImageName = lstImage.SelectedIndex < 0 ? "" : (string)lstImage.SelectedItem;
		pData.strFrameName = cmbFrame.Text;
		pData.nRotateIndex = cmbRotate.SelectedIndex;
		pData.bCenter = chkCenter.Checked;
		pData.bFit = chkFit.Checked;
		pData.bUsb = chkUsb.Checked;
		pData.strComPortName = cmbPort.Text;
	}

	private void SaveData()
	{
		GetData();
		pData.Save();
	}

	private string GetFramePath()
	{
		// The same folder ShowData lists frames from. The name has ".bmp" put back.
		return PhotoData.GetApplicationPath() + "..\\FrameImage" + "\\" + pData.strFrameName + ".bmp";
	}

	private void ChoiceChanged(object sender, EventArgs e)
	{
		Image imgOld = null;

		if (bLoading) {
			return;
		}
		GetData();
		// The old image is detached before it is disposed, so the PictureBox never paints a
		// disposed image.
		imgOld = picPreview.Image;
		picPreview.Image = null;
		if (imgOld != null) {
			imgOld.Dispose();
		}
		if (pData.strImageName != "") {
			try {
				picPreview.Image = ImageCtrl.GetDrawImage(GetFramePath(), pData.strImageFilePath + "\\" + pData.strImageName, pData.nRotateIndex, pData.bCenter, pData.bFit);
				lblStatus.Text = "";
			} catch (Exception Exp) {
				lblStatus.Text = "プレビュー作成エラー: " + Exp.Message;
			}
		}
	}

	private void BrowseClick(object sender, EventArgs e)
	{
		FolderBrowserDialog dlg = new FolderBrowserDialog();

		dlg.SelectedPath = txtImagePath.Text;
		if (dlg.ShowDialog(this) == DialogResult.OK) {
			// Setting the text raises TextChanged, which relists the folder.
			txtImagePath.Text = dlg.SelectedPath;
		}
	}

	/// <summary>
	/// While busy, only Cancel is enabled. A second RunWorkerAsync on a busy worker would throw.
	/// </summary>
	private void SetBusy(bool bBusy)
	{
		btnTrans.Enabled = !bBusy;
		btnViewOn.Enabled = !bBusy;
		btnViewOff.Enabled = !bBusy;
		btnFile.Enabled = !bBusy;
		btnCancel.Enabled = bBusy;
	}

	private void TransClick(object sender, EventArgs e)
	{
		// ImageTransProc takes no settings argument and works from the saved settings, so they are
		// saved first.
		SaveData();
		SetBusy(true);
		prgTrans.Value = 0;
		lblStatus.Text = ThreadProc.GetStatusString(0);
		pWorker.RunWorkerAsync();
	}

	/// <summary>
	/// e.Result cannot be read after a cancel or an exception, so those are shown instead.
	/// </summary>
	private void TransCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		if (e.Error != null) {
			lblStatus.Text = "転送エラー: " + e.Error.Message;
		} else if (e.Cancelled) {
			lblStatus.Text = "転送を中止しました";
		} else {
			lblStatus.Text = (string)e.Result;
		}
		SetBusy(false);
		// The transfer saves the count, so the settings are read again.
		pData.Load();
	}

	private void ViewCtrl(bool bView)
	{
		// ViewCtrlProc likewise reads the port and USB choice from the saved settings. It runs
		// synchronously here.
		SaveData();
		ThreadProc.ViewCtrlProc(bView);
	}

	private void FileClick(object sender, EventArgs e)
	{
		SaveFileDialog dlg = new SaveFileDialog();
		bool bRet = false;

		dlg.Filter = "Sレコードファイル (*.mot)|*.mot";
		// Cancelling the dialog returns before anything is saved.
		if (dlg.ShowDialog(this) != DialogResult.OK) {
			return;
		}
		SaveData();
		try {
			// If composing or writing throws, bRet stays false: the status shows the exception
			// text and the message box reports the error.
			bRet = ThreadProc.CreateImageFile(dlg.FileName, ImageCtrl.GetImageRawData(GetFramePath(), pData.strImageFilePath + "\\" + pData.strImageName, pData.nRotateIndex, pData.bCenter, pData.bFit));
		} catch (Exception Exp) {
			lblStatus.Text = Exp.Message;
		}
		MessageBox.Show(this, bRet ? "ファイルを作成しました" : "ファイル作成エラー", this.Text);
	}

}
