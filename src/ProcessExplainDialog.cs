/*
 * Fixed help window listing the editing steps, with a check box that turns off showing it again.
 * On any close, the inverse of that check box is written to Settings.ShowExplain. A user close is
 * cancelled and the window only hidden, so the same instance can be shown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PSE
{
	/// <summary>
	/// 作業の流れの説明. 「次回から表示しない」で Settings.ShowExplain を切る
	/// </summary>
	public class ProcessExplainDialog : Form
	{
		private CheckBox dontShowCheck = new CheckBox();

		public ProcessExplainDialog()
		{
			this.SuspendLayout();
			Label explain = new Label();
			explain.Bounds = new Rectangle(12, 12, 416, 130);
			explain.Text = "1. Adjust white balance and exposure if needed (View > White balance and exposure).\n"
				+ "2. Set sharpness, contrast, saturation and colour tone in the tool palette.\n"
				+ "3. Adjust the six hues, or pick colours from the image and adjust each one.\n"
				+ "4. Compare the image before (left) and after (right) the edits.\n"
				+ "5. Save the edits as a style file (File > Save style file).";
			dontShowCheck.Text = "Don't show this again";
			dontShowCheck.Bounds = new Rectangle(12, 150, 250, 22);
			BitmapButton closeButton = BitmapButton.Create("Close", new Rectangle(348, 148, 80, 28));
			// Close goes through OnFormClosing, so the check box value is stored the same way as
			// with the title bar button.
			closeButton.Click += (s, e) => Close();

			this.Text = "How to edit a picture style";
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ClientSize = new Size(440, 188);
			this.Controls.AddRange(new Control[] { explain, dontShowCheck, closeButton });
			this.ResumeLayout(false);
		}

		/// <summary>
		/// 閉じても破棄せずに隠す（次の画像でまた表示する）
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
			// This changes the setting in memory only; it reaches storage when
			// Settings.Default.Save runs, as in ModelController.CloseApp.
			Properties.Settings.Default.ShowExplain = !dontShowCheck.Checked;
			base.OnFormClosing(e);
		}
	}
}
