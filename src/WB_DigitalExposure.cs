/*
 * Tool window for white balance, colour temperature and digital exposure that reports edits
 * through events. The combo index maps to kWhiteBalanceValue, and the temperature box is enabled
 * only while that value is 9. Setters raise fUpdating so programmatic changes do not fire
 * ChangeProperty, while the reset buttons change the value silently and raise their own event. A
 * user close hides the form instead of disposing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PSE
{
	/// <summary>
	/// ホワイトバランスとデジタル露出の調整. 値を変えると ChangeProperty を出す.
	/// ホワイトバランスの値: 31 撮影時の設定, 0 オート, 1 太陽光, 8 日陰, 2 くもり, 3 白熱電球, 4 白色蛍光灯, 5 ストロボ, 9 色温度, -1 クリック
	/// </summary>
	public class WB_DigitalExposure : Form
	{
		public delegate void ClickWBButtonEventHandler(object sender, bool fClick);
		public event ClickWBButtonEventHandler ClickWBButton;
		public event EventHandler ChangeProperty;
		public event EventHandler ResetWB;
		public event EventHandler ResetDigitalExposure;
		public event EventHandler CloseWBDialog;

		/// <summary>
		/// Parallel to kWhiteBalanceName in the combo's item order; the selected index picks the
		/// value.
		/// </summary>
		private static readonly int[] kWhiteBalanceValue = { 31, 0, 1, 8, 2, 3, 4, 5, 9, -1 };
		private static readonly string[] kWhiteBalanceName = { "Shot settings", "Auto", "Daylight", "Shade", "Cloudy",
			"Tungsten light", "White fluorescent light", "Flash", "Colour temperature", "Click white balance" };

		private ComboBox whiteBalanceCombo = new ComboBox();
		private NumericUpDown colorTempUpDown = new NumericUpDown();
		private BitmapToggleButton clickWBButton = new BitmapToggleButton();
		private NumericUpDown exposureUpDown = new NumericUpDown();
		private bool fUpdating = false;		// 値を設定中はイベントを出さない

		public WB_DigitalExposure()
		{
			InitializeComponent();
			// StartPosition is Manual, so this saved location is used as is.
			this.Location = Properties.Settings.Default.WBFormLocation;
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			Label wbLabel = new Label();
			wbLabel.Text = "White balance";
			wbLabel.Bounds = new Rectangle(10, 12, 110, 20);
			whiteBalanceCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			whiteBalanceCombo.Items.AddRange(kWhiteBalanceName);
			whiteBalanceCombo.Bounds = new Rectangle(120, 10, 180, 22);
			whiteBalanceCombo.SelectedIndex = 0;
			whiteBalanceCombo.SelectedIndexChanged += new EventHandler(ChangeValue);

			Label tempLabel = new Label();
			tempLabel.Text = "Colour temp. (K)";
			tempLabel.Bounds = new Rectangle(10, 42, 110, 20);
			colorTempUpDown.Minimum = 2500;
			colorTempUpDown.Maximum = 10000;
			colorTempUpDown.Increment = 100;
			colorTempUpDown.Value = 5200;
			colorTempUpDown.Bounds = new Rectangle(120, 40, 80, 22);
			colorTempUpDown.Enabled = false;
			colorTempUpDown.ValueChanged += new EventHandler(ChangeValue);

			clickWBButton.Text = "Click white balance";
			clickWBButton.ForeColor = SystemColors.ControlText;
			clickWBButton.Bounds = new Rectangle(10, 70, 190, 28);
			clickWBButton.SetPlainCheckedImages();
			clickWBButton.Click += new EventHandler(ClickClickWB);

			BitmapButton resetWBButton = BitmapButton.Create("Reset white balance", new Rectangle(205, 70, 150, 28));
			resetWBButton.Click += new EventHandler(ClickResetWB);

			Label exposureLabel = new Label();
			exposureLabel.Text = "Exposure (EV)";
			exposureLabel.Bounds = new Rectangle(10, 112, 110, 20);
			exposureUpDown.Minimum = -2;
			exposureUpDown.Maximum = 2;
			exposureUpDown.DecimalPlaces = 1;
			exposureUpDown.Increment = 0.1m;
			exposureUpDown.Bounds = new Rectangle(120, 110, 80, 22);
			exposureUpDown.ValueChanged += new EventHandler(ChangeValue);

			BitmapButton resetExposureButton = BitmapButton.Create("Reset exposure", new Rectangle(205, 106, 150, 28));
			resetExposureButton.Click += new EventHandler(ClickResetExposure);
			BitmapButton closeButton = BitmapButton.Create("Close", new Rectangle(275, 145, 80, 28));
			closeButton.Click += (s, e) => Close();

			this.Text = "White balance and digital exposure";
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.ClientSize = new Size(365, 183);
			this.Controls.AddRange(new Control[] { wbLabel, whiteBalanceCombo, tempLabel, colorTempUpDown, clickWBButton,
				resetWBButton, exposureLabel, exposureUpDown, resetExposureButton, closeButton });
			this.ResumeLayout(false);
		}

		public int WhiteBalance
		{
			get { return kWhiteBalanceValue[whiteBalanceCombo.SelectedIndex]; }
			set
			{
				fUpdating = true;
				// A value missing from the table makes IndexOf return -1, which falls back to
				// index 0, shot settings.
				whiteBalanceCombo.SelectedIndex = Math.Max(Array.IndexOf(kWhiteBalanceValue, value), 0);
				colorTempUpDown.Enabled = value == 9;
				fUpdating = false;
			}
		}

		public int ColorTemp
		{
			get { return (int)colorTempUpDown.Value; }
		}

		public double DigitalExposure
		{
			get { return (double)exposureUpDown.Value; }
			set
			{
				fUpdating = true;
				exposureUpDown.Value = (decimal)value;
				fUpdating = false;
			}
		}

		/// <summary>
		/// 新しい画像: 撮影時の設定、露出 0 に戻す
		/// </summary>
		public void SetWB()
		{
			WhiteBalance = 31;
			DigitalExposure = 0;
			CancelWBButton();
		}

		/// <summary>
		/// 前回の状態に戻した値を表示する
		/// </summary>
		public void SetWB_DigitalExposure(bool fSameWB, int whiteBalance, int colorTemp, double digitalExposure)
		{
			fUpdating = true;
			// NumericUpDown rejects values outside Minimum and Maximum, so the stored temperature
			// is clamped to 2500-10000 first.
			colorTempUpDown.Value = Math.Min(Math.Max(colorTemp, 2500), 10000);
			fUpdating = false;
			WhiteBalance = whiteBalance;
			DigitalExposure = digitalExposure;
		}

		/// <summary>
		/// クリックホワイトバランスのボタンを戻す
		/// </summary>
		public void CancelWBButton()
		{
			clickWBButton.Checked = false;
		}

		private void ChangeValue(object sender, EventArgs e)
		{
			// Runs on programmatic changes too, so the enable state follows the combo; only the
			// event is suppressed.
			colorTempUpDown.Enabled = WhiteBalance == 9;
			if (!fUpdating && ChangeProperty != null)
			{
				ChangeProperty(this, EventArgs.Empty);
			}
		}

		private void ClickClickWB(object sender, EventArgs e)
		{
			if (ClickWBButton != null)
			{
				ClickWBButton(this, clickWBButton.Checked);
			}
		}

		private void ClickResetWB(object sender, EventArgs e)
		{
			// Set through the property so ChangeProperty is not raised; listeners get ResetWB
			// instead.
			WhiteBalance = 31;
			if (ResetWB != null)
			{
				ResetWB(this, EventArgs.Empty);
			}
		}

		private void ClickResetExposure(object sender, EventArgs e)
		{
			DigitalExposure = 0;
			if (ResetDigitalExposure != null)
			{
				ResetDigitalExposure(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// 閉じても破棄せずに隠す
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Only a user close of a visible form is cancelled; other close reasons proceed
			// normally.
			if (e.CloseReason == CloseReason.UserClosing && Visible)
			{
				e.Cancel = true;
				CancelWBButton();
				Hide();
				if (CloseWBDialog != null)
				{
					CloseWBDialog(this, EventArgs.Empty);
				}
			}
			base.OnFormClosing(e);
		}
	}
}
