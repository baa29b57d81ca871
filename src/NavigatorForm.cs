/*
 * Navigator tool window. It shows the latest thumbnail fitted into a 240 x 180 box with a red
 * rectangle for the visible area, draws a four-channel histogram below it, and holds the warning
 * controls. MainController pushes data in through the UpdateNavigator overloads. Dragging the
 * rectangle moves it locally and reports down, move and up positions to ViewController. A user
 * close is cancelled and routed to ViewController.ChangeNavigatorFormDisplay.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PSE
{
	/// <summary>
	/// ナビゲータ: 補正後のサムネイルと表示範囲の枠（ドラッグで表示位置を動かす）、ヒストグラム、
	/// 輝度 (Y) / RGB の警告表示の設定
	/// </summary>
	public class NavigatorForm : Form
	{
		/// <summary>
		/// Fixed area for the thumbnail; GetNavigatorSize fits the image inside it keeping its
		/// aspect ratio.
		/// </summary>
		private static readonly Size kNavigatorBox = new Size(240, 180);

		private MainController mainController;
		private PictureBox thumbnailBox = new PictureBox();
		private PictureBox histogramBox = new PictureBox();
		private CheckBox warningCheck = new CheckBox();
		private RadioButton yButton = new RadioButton();
		private RadioButton rgbButton = new RadioButton();
		private NumericUpDown yMinUpDown = new NumericUpDown();
		private NumericUpDown yMaxUpDown = new NumericUpDown();
		private NumericUpDown rgbMinUpDown = new NumericUpDown();
		private NumericUpDown rgbMaxUpDown = new NumericUpDown();

		private Bitmap thumbnail;
		private int[][] histogram;
		private Rectangle viewRect;		// サムネイル上の表示範囲
		private bool fDrag = false;
		/// <summary>
		/// Mouse position that corresponds to viewRect's current location; it is shifted only by
		/// the distance the rectangle really moved, so the grab offset stays fixed while clamped.
		/// </summary>
		private Point dragPoint;

		public NavigatorForm(MainController mainController)
		{
			this.mainController = mainController;
			InitializeComponent();
		}

		/// <summary>
		/// 位置は表示する時に読む（前のナビゲータの位置は作った後で保存される）
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			this.Location = Properties.Settings.Default.NavigatorLocation;
			base.OnLoad(e);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			thumbnailBox.Bounds = new Rectangle(new Point(10, 10), kNavigatorBox);
			thumbnailBox.BackColor = Color.FromArgb(64, 64, 64);
			thumbnailBox.Paint += new PaintEventHandler(PaintThumbnail);
			thumbnailBox.MouseDown += new MouseEventHandler(MouseDownThumbnail);
			thumbnailBox.MouseMove += new MouseEventHandler(MouseMoveThumbnail);
			thumbnailBox.MouseUp += new MouseEventHandler(MouseUpThumbnail);
			histogramBox.Bounds = new Rectangle(10, 200, kNavigatorBox.Width, 80);
			histogramBox.BackColor = Color.Black;
			histogramBox.Paint += new PaintEventHandler(PaintHistogram);

			Properties.Settings settings = Properties.Settings.Default;
			warningCheck.Text = "Warning";
			warningCheck.Bounds = new Rectangle(10, 290, 90, 22);
			yButton.Text = "Y";
			yButton.Bounds = new Rectangle(10, 316, 60, 22);
			yButton.Checked = settings.WarningRadioButtonIsY;
			rgbButton.Text = "RGB";
			rgbButton.Bounds = new Rectangle(10, 342, 60, 22);
			rgbButton.Checked = !settings.WarningRadioButtonIsY;
			SetUpDown(yMinUpDown, 80, 316, settings.Y_MinValue);
			SetUpDown(yMaxUpDown, 170, 316, settings.Y_MaxValue);
			SetUpDown(rgbMinUpDown, 80, 342, settings.RGB_MinValue);
			SetUpDown(rgbMaxUpDown, 170, 342, settings.RGB_MaxValue);
			Label minLabel = new Label();
			minLabel.Text = "min";
			minLabel.Bounds = new Rectangle(100, 293, 50, 20);
			Label maxLabel = new Label();
			maxLabel.Text = "max";
			maxLabel.Bounds = new Rectangle(190, 293, 50, 20);
			warningCheck.CheckedChanged += new EventHandler(ChangeWarning);
			yButton.CheckedChanged += new EventHandler(ChangeWarning);

			this.Text = "Navigator";
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.ClientSize = new Size(kNavigatorBox.Width + 20, 374);
			this.Controls.AddRange(new Control[] { thumbnailBox, histogramBox, warningCheck, yButton, rgbButton, minLabel, maxLabel,
				yMinUpDown, yMaxUpDown, rgbMinUpDown, rgbMaxUpDown });
			this.ResumeLayout(false);
		}

		private void SetUpDown(NumericUpDown upDown, int x, int y, int value)
		{
			upDown.Minimum = 0;
			upDown.Maximum = 255;
			// Stored values outside 0..255 are clamped, e.g. 300 becomes 255, because assigning
			// Value beyond Minimum or Maximum throws.
			upDown.Value = Math.Min(Math.Max(value, 0), 255);
			upDown.Bounds = new Rectangle(x, y, 70, 22);
			// The handler is attached after Value is set, so filling in the saved values does not
			// call ChangeWarning.
			upDown.ValueChanged += new EventHandler(ChangeWarning);
		}

		/// <summary>
		/// サムネイルの大きさ（画像の縦横比のまま枠に収める）
		/// </summary>
		public Size GetNavigatorSize()
		{
			Size image = mainController.ImageDocument.ImageSize;
			// Example: a 6000 x 4000 image gives ratios 0.04 and 0.045; the smaller is used,
			// giving 240 x 160. The floor of 1 keeps a very thin image from producing a zero size.
			double ratio = Math.Min((double)kNavigatorBox.Width / image.Width, (double)kNavigatorBox.Height / image.Height);
			return new Size(Math.Max((int)(image.Width * ratio), 1), Math.Max((int)(image.Height * ratio), 1));
		}

		public void UpdateNavigator(Bitmap bmp, int[][] hist)
		{
			// The previous thumbnail is disposed here, so callers hand over ownership of bmp; hist
			// is kept by reference.
			if (thumbnail != null)
			{
				thumbnail.Dispose();
			}
			thumbnail = bmp;
			histogram = hist;
			thumbnailBox.Invalidate();
			histogramBox.Invalidate();
		}

		public void UpdateNavigator(Bitmap bmp, Rectangle rect, Size size, int[][] hist)
		{
			UpdateNavigator(bmp, hist);
			UpdateNavigator(rect, size);
		}

		/// <summary>
		/// rect は全体の表示の大きさ size の中の表示範囲
		/// </summary>
		public void UpdateNavigator(Rectangle rect, Size size)
		{
			// The scale comes from widths only. Example: a view 3000 wide with a navigator 240
			// wide gives 0.08, so rect (600, 400, 1500, 1000) becomes (48, 32, 120, 80).
			double ratio = (double)GetNavigatorSize().Width / size.Width;
			viewRect = new Rectangle((int)(rect.X * ratio), (int)(rect.Y * ratio), (int)(rect.Width * ratio), (int)(rect.Height * ratio));
			thumbnailBox.Invalidate();
		}

		/// <summary>
		/// 他方の警告が入った時に警告のチェックを外す
		/// </summary>
		public void DeleteWarinigCheckBox()
		{
			warningCheck.Checked = false;
		}

		private void ChangeWarning(object sender, EventArgs e)
		{
			// Limit and radio changes are forwarded only while the warning is on; a change of the
			// check box itself is always forwarded, so switching it off reaches MainController
			// too.
			if (sender == warningCheck || warningCheck.Checked)
			{
				mainController.ChangeWarningState(warningCheck.Checked, yButton.Checked, rgbButton.Checked,
					(int)yMinUpDown.Value, (int)yMaxUpDown.Value, (int)rgbMinUpDown.Value, (int)rgbMaxUpDown.Value);
			}
		}

		private void PaintThumbnail(object sender, PaintEventArgs e)
		{
			if (thumbnail != null)
			{
				// 回転した直後は前のサムネイルを回したものなので、大きさを合わせて描く
				Size size = GetNavigatorSize();
				e.Graphics.DrawImage(thumbnail, new Rectangle(new Point(0, 0), size));
				// 全体が表示されている時は枠を描かない
				if (viewRect.Width < size.Width - 1 || viewRect.Height < size.Height - 1)
				{
					// Width and height minus 1 keep the right and bottom edges of the outline
					// inside viewRect.
					e.Graphics.DrawRectangle(Pens.Red, viewRect.X, viewRect.Y, viewRect.Width - 1, viewRect.Height - 1);
				}
			}
		}

		private void PaintHistogram(object sender, PaintEventArgs e)
		{
			if (histogram == null)
			{
				return;
			}
			// Starting at 1 avoids dividing by zero when every count is 0; one maximum across all
			// channels keeps them on the same scale.
			int max = 1;
			foreach (int[] channel in histogram)
			{
				foreach (int count in channel)
				{
					max = Math.Max(max, count);
				}
			}
			Color[] colors = { Color.Red, Color.Lime, Color.Blue, Color.White };
			int h = histogramBox.Height;
			// Four channels of 256 bins are read, drawn red, green, blue, then white. Example with
			// an 80-pixel-high box: count = 50 and max = 100 gives y = 79 - 50*79/100 = 40. On a
			// width of 240, bin 255 lands at x = 239.
			for (int c = 0; c < 4; c++)
			{
				Point[] points = new Point[256];
				for (int i = 0; i < 256; i++)
				{
					points[i] = new Point(i * (histogramBox.Width - 1) / 255, h - 1 - histogram[c][i] * (h - 1) / max);
				}
				using (Pen pen = new Pen(colors[c]))
				{
					e.Graphics.DrawLines(pen, points);
				}
			}
		}

		private void MouseDownThumbnail(object sender, MouseEventArgs e)
		{
			// A drag starts only when the left button is pressed inside the rectangle; clicks
			// elsewhere do nothing.
			if (e.Button == MouseButtons.Left && viewRect.Contains(e.Location))
			{
				fDrag = true;
				dragPoint = e.Location;
				mainController.ViewController.MouseDownNavigatorRectangle(e.Location);
			}
		}

		/// <summary>
		/// 枠はマウスについて動く（サムネイルの外には出さない）
		/// </summary>
		private void MouseMoveThumbnail(object sender, MouseEventArgs e)
		{
			if (fDrag)
			{
				Size size = GetNavigatorSize();
				// The new position is clamped into the thumbnail. Example: size 240 wide,
				// rectangle 120 wide at X = 100, mouse moves +50: 150 is clamped to 120, so
				// dragPoint advances by only 20 and the pointer must come back before the
				// rectangle follows it left.
				int x = Math.Min(Math.Max(0, viewRect.X + e.X - dragPoint.X), size.Width - viewRect.Width);
				int y = Math.Min(Math.Max(0, viewRect.Y + e.Y - dragPoint.Y), size.Height - viewRect.Height);
				dragPoint = new Point(dragPoint.X + x - viewRect.X, dragPoint.Y + y - viewRect.Y);
				viewRect.Location = new Point(x, y);
				thumbnailBox.Invalidate();
				// ViewController gets the raw mouse location, not the clamped rectangle position.
				mainController.ViewController.MoveNavigatorRectangle(e.Location);
			}
		}

		private void MouseUpThumbnail(object sender, MouseEventArgs e)
		{
			if (fDrag)
			{
				fDrag = false;
				mainController.ViewController.MouseUpNavigatorRectangle(e.Location);
			}
		}

		/// <summary>
		/// 閉じるボタンは表示を切るだけ
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Only a user close of a visible window is cancelled; other reasons close the form
			// normally.
			if (e.CloseReason == CloseReason.UserClosing && Visible)
			{
				e.Cancel = true;
				mainController.ViewController.ChangeNavigatorFormDisplay();
			}
			base.OnFormClosing(e);
		}
	}
}
