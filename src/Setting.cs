/*
 * Dialog for the working colour space and the monitor profile. The caller sets FColorSpace_SRGB,
 * FMonitorProfileIsSRGB and MonitorProfileName before showing it, and OnShown copies them into the
 * controls. ClickOK compares each control with its old property, stores the new values, sets
 * DialogResult to OK, and raises one event per changed value: working colour space first, then
 * profile name, then the monitor choice. Cancel leaves the properties untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PSE
{
	/// <summary>
	/// 環境設定: 作業色空間（sRGB / AdobeRGB）とモニタプロファイル（sRGB / プロファイルファイル）.
	/// OK で閉じた時、値が変わったものだけイベントを出す
	/// </summary>
	public class Setting : Form
	{
		public event EventHandler ChangeWorkColorSpace;
		public event EventHandler ChangeOutputProfileName;
		public event EventHandler SelectedOutputProfileSRGB;

		private RadioButton sRGBButton = new RadioButton();
		private RadioButton adobeRGBButton = new RadioButton();
		private RadioButton monitorSRGBButton = new RadioButton();
		private RadioButton monitorFileButton = new RadioButton();
		private TextBox profileNameBox = new TextBox();
		private BitmapButton browseButton = BitmapButton.Create("Browse...", new Rectangle(270, 66, 80, 26));
		private BitmapButton okButton = BitmapButton.Create("OK", new Rectangle(200, 200, 80, 28));
		private BitmapButton cancelButton = BitmapButton.Create("Cancel", new Rectangle(290, 200, 80, 28));

		public bool FColorSpace_SRGB { get; set; }
		public bool FMonitorProfileIsSRGB { get; set; }
		public string MonitorProfileName { get; set; }

		public Setting()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			GroupBox workGroup = new GroupBox();
			workGroup.Text = "Working colour space";
			workGroup.Bounds = new Rectangle(10, 10, 360, 70);
			sRGBButton.Text = "sRGB";
			sRGBButton.Bounds = new Rectangle(15, 20, 150, 22);
			adobeRGBButton.Text = "Adobe RGB";
			adobeRGBButton.Bounds = new Rectangle(15, 42, 150, 22);
			workGroup.Controls.AddRange(new Control[] { sRGBButton, adobeRGBButton });

			GroupBox monitorGroup = new GroupBox();
			monitorGroup.Text = "Monitor profile";
			monitorGroup.Bounds = new Rectangle(10, 90, 360, 100);
			monitorSRGBButton.Text = "sRGB";
			monitorSRGBButton.Bounds = new Rectangle(15, 20, 150, 22);
			monitorFileButton.Text = "Profile file";
			monitorFileButton.Bounds = new Rectangle(15, 42, 150, 22);
			profileNameBox.Bounds = new Rectangle(15, 68, 250, 22);
			browseButton.Click += new EventHandler(ClickBrowse);
			monitorGroup.Controls.AddRange(new Control[] { monitorSRGBButton, monitorFileButton, profileNameBox, browseButton });

			okButton.Click += new EventHandler(ClickOK);
			cancelButton.DialogResult = DialogResult.Cancel;

			this.Text = "Settings";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(380, 240);
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
			this.Controls.AddRange(new Control[] { workGroup, monitorGroup, okButton, cancelButton });
			this.ResumeLayout(false);
		}

		protected override void OnShown(EventArgs e)
		{
			// Filled in on show rather than in the constructor, so values assigned after
			// construction are used.
			sRGBButton.Checked = FColorSpace_SRGB;
			adobeRGBButton.Checked = !FColorSpace_SRGB;
			monitorSRGBButton.Checked = FMonitorProfileIsSRGB;
			monitorFileButton.Checked = !FMonitorProfileIsSRGB;
			profileNameBox.Text = MonitorProfileName;
			base.OnShown(e);
		}

		private void ClickBrowse(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = "Monitor profile";
				dialog.Filter = "ICC profiles|*.icc;*.icm|All files|*.*";
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					profileNameBox.Text = dialog.FileName;
					// Picking a file also switches the choice to the profile file.
					monitorFileButton.Checked = true;
				}
			}
		}

		private void ClickOK(object sender, EventArgs e)
		{
			bool fColorSpaceChanged = FColorSpace_SRGB != sRGBButton.Checked;
			bool fMonitorChanged = FMonitorProfileIsSRGB != monitorSRGBButton.Checked;
			// The name is compared even when sRGB is chosen, so editing only the text box still
			// raises ChangeOutputProfileName.
			bool fNameChanged = MonitorProfileName != profileNameBox.Text;
			FColorSpace_SRGB = sRGBButton.Checked;
			FMonitorProfileIsSRGB = monitorSRGBButton.Checked;
			MonitorProfileName = profileNameBox.Text;
			// The properties are updated before any event is raised, so handlers read the new
			// values.
			this.DialogResult = DialogResult.OK;

			if (fColorSpaceChanged && ChangeWorkColorSpace != null)
			{
				ChangeWorkColorSpace(this, EventArgs.Empty);
			}
			if (fNameChanged && ChangeOutputProfileName != null)
			{
				ChangeOutputProfileName(this, EventArgs.Empty);
			}
			if (fMonitorChanged && SelectedOutputProfileSRGB != null)
			{
				SelectedOutputProfileSRGB(this, EventArgs.Empty);
			}
		}
	}
}
