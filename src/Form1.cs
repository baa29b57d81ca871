/*
 * Builds the main window in code and hands every user action to a ViewController, which does all
 * view computation and answers through events. Those events replace the two panel bitmaps, move
 * the scroll bars, tick menu items and switch between both panels, the after panel alone or the
 * before panel alone. Calls that touch the half-size images run under ModelController.GenzoLock.
 * Notifications from the developing and table-calculation threads are posted to the UI thread with
 * BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PSE
{
	/// <summary>
	/// メインウインドウ: メニュー、補正前（左）と補正後（右）の画像パネル、スクロールバー、状態表示.
	/// 表示の計算はすべて ViewController が行い、ここはイベントの受け渡しと描画だけを行う.
	/// </summary>
	public class Form1 : Form
	{
		// カメラユーティリティとの連携（この環境にはない）
		public static bool _bConnectedEU = false;
		public static bool _bCameraSupportedFineDetail = false;

		/// <summary>
		/// Assigned only near the end of the constructor, so OnResize and ImageAreaResize check it
		/// for null.
		/// </summary>
		private ViewController viewController;
		private ImageDataModel imageDataModel = ImageDataModel.Instanse;

		private MenuStrip menu = new MenuStrip();
		/// <summary>
		/// Items added with fNeedImage; they stay disabled until TerminateFirstGenzo enables them
		/// all after the first development.
		/// </summary>
		private List<ToolStripMenuItem> imageMenuItems = new List<ToolStripMenuItem>();
		private ToolStripMenuItem fitItem, item12_5, item25, item50, item100, item200;
		private ToolStripMenuItem twoPanelItem, toolPalletItem, navigatorItem, wbItem;
		private Panel imageArea = new Panel();
		private PictureBox panelBefore = new PictureBox();
		private PictureBox panelAfter = new PictureBox();
		private HScrollBar hScroll = new HScrollBar();
		private VScrollBar vScroll = new VScrollBar();
		private StatusStrip statusStrip = new StatusStrip();
		private ToolStripStatusLabel colorSpaceLabel = new ToolStripStatusLabel();
		private ToolStripStatusLabel valueLabel = new ToolStripStatusLabel();
		private Timer timer = new Timer();

		/// <summary>
		/// Bitmaps the panels paint, owned here: SetPanelImage disposes the old one when the
		/// controller hands over a new one.
		/// </summary>
		private Bitmap imagePanel1;
		private Bitmap imagePanel2;
		private Point drawXY1;
		private Point drawXY2;
		private bool fOnePanel = false;		// 補正後の画像だけ表示
		private bool fBeforeOnly = false;	// 補正前の画像だけ表示（ホワイトバランス調整中）

		public Form1()
		{
			Text = "PSE";
			ClientSize = new Size(1000, 660);
			KeyPreview = true;
			AllowDrop = true;

			InitializeMenu();
			statusStrip.Items.Add(colorSpaceLabel);
			statusStrip.Items.Add(valueLabel);
			imageArea.Dock = DockStyle.Fill;
			hScroll.Dock = DockStyle.Bottom;
			vScroll.Dock = DockStyle.Right;
			hScroll.Enabled = false;
			vScroll.Enabled = false;
			imageArea.Controls.AddRange(new Control[] { panelBefore, panelAfter, hScroll, vScroll });
			Controls.Add(imageArea);
			Controls.Add(statusStrip);
			Controls.Add(menu);
			MainMenuStrip = menu;

			// Both panels share the same handlers; fnoEditPanel is true only for the before panel
			// and is captured per panel, so the controller can tell which side the mouse is on.
			foreach (PictureBox panel in new PictureBox[] { panelBefore, panelAfter })
			{
				bool fnoEditPanel = panel == panelBefore;
				panel.BackColor = Color.FromArgb(64, 64, 64);
				panel.MouseDown += (s, e) => viewController.MouseDown(e.Location, e.Button);
				// Move and click run under the lock; down, up, double-click and leave do not take
				// it.
				panel.MouseMove += (s, e) => WithHalfImage(() => viewController.MouseMove(e.Location, e.Button, fnoEditPanel));
				panel.MouseUp += (s, e) => viewController.MouseUp(e.Location);
				panel.MouseClick += (s, e) => WithHalfImage(() => viewController.MouseClick(e.Location, fnoEditPanel, e.Button));
				panel.MouseDoubleClick += (s, e) => viewController.MouseDoubleClick(e.Location, e.Button);
				panel.MouseLeave += (s, e) => viewController.MouseLeave();
			}
			panelBefore.Paint += (s, e) => PaintPanel(e.Graphics, imagePanel1, drawXY1);
			panelAfter.Paint += (s, e) => PaintPanel(e.Graphics, imagePanel2, drawXY2);
			hScroll.Scroll += new ScrollEventHandler(ScrollBarScroll);
			vScroll.Scroll += new ScrollEventHandler(ScrollBarScroll);
			imageArea.Resize += new EventHandler(ImageAreaResize);
			timer.Interval = 500;
			timer.Tick += (s, e) => viewController.OnTimer();

			// Layout comes first so the controller is built with the real size of the after panel.
			LayoutPanels();
			viewController = new ViewController(panelAfter.Size);
			viewController.FOnePanel = fOnePanel;
			viewController.WindowState = WindowState;
			viewController.TerminateGenzo += new ViewController.GenzoEventHandler(TerminateGenzo);
			// Panel updates fetch the new bitmap under the lock used for the half-size images.
			viewController.UpdatePanel1 += (s, e) => WithHalfImage(() => SetPanelImage(ref imagePanel1, ref drawXY1, viewController.GetImagePanel1(), panelBefore));
			viewController.UpdatePanel2 += (s, e) => WithHalfImage(() => SetPanelImage(ref imagePanel2, ref drawXY2, viewController.GetImagePanel2(), panelAfter));
			viewController.UpdateCursor += new EventHandler(UpdateCursor);
			viewController.InitiateForm += new EventHandler(InitiateForm);
			viewController.CheckScrollBar += new EventHandler(CheckScrollBar);
			viewController.UpdateRGBVal += new ViewController.UpdateRGBValEventHandler(UpdateRGBVal);
			viewController.UpdateMagMenuChecked += new EventHandler(UpdateMagMenuChecked);
			viewController.TerminateCalclation += new ViewController.TerminateCalclationEventHandler(TerminateCalclation);
			viewController.TerminateFirstGenzo += new EventHandler(TerminateFirstGenzo);
			viewController.ChangeToolPalletStates += (s, fDisp) => toolPalletItem.Checked = fDisp;
			viewController.ChangeNavigatorFormStates += (s, fDisp) => navigatorItem.Checked = fDisp;
			viewController.ChangeBeforeEditStates += (s, fDisp) => SetBeforeOnly(fDisp);
			viewController.ChangeColorSpace += (s, colorSpace) => ShowColorSpace(colorSpace);
			viewController.AddChildForm += (s, childForm) => AddOwnedForm(childForm);
			viewController.ChangeTimerState += (s, fTimerOn) => timer.Enabled = fTimerOn;
			viewController.ChangeDigitalExposure_WBDialogStates += new ViewController.UpdateLayoutButtonEventHandler(ChangeWBDialogStates);
			ShowColorSpace(imageDataModel.ColorSpace);
		}

		/// <summary>
		/// Open image, Restore last session, Settings and Exit work without an image; every other
		/// item starts disabled.
		/// </summary>
		private void InitializeMenu()
		{
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			AddItem(file, "&Open image...", (s, e) => OpenImage(), false);
			AddItem(file, "Open style file...", (s, e) => viewController.InputPF2FileMenu(), true);
			AddItem(file, "&Save style file...", (s, e) => viewController.SavePF2FileMenu(), true);
			AddItem(file, "Restore last session", (s, e) => WithHalfImage(() => viewController.RoleBackApplicationSetting()), false);
			file.DropDownItems.Add(new ToolStripSeparator());
			AddItem(file, "Settings...", (s, e) => viewController.ChangeColorSpaceFromView(), false);
			file.DropDownItems.Add(new ToolStripSeparator());
			AddItem(file, "E&xit", (s, e) => Close(), false);

			ToolStripMenuItem view = new ToolStripMenuItem("&View");
			fitItem = AddItem(view, "Fit", (s, e) => viewController.PushFitButton(), true);
			item100 = AddItem(view, "100 %", (s, e) => viewController.PushToubaiButton(), true);
			AddItem(view, "Zoom in", (s, e) => viewController.PushPlasButton(), true);
			AddItem(view, "Zoom out", (s, e) => viewController.PushMinuxButton(), true);
			item12_5 = AddItem(view, "12.5 %", (s, e) => viewController.Click12_5Button(), true);
			item25 = AddItem(view, "25 %", (s, e) => viewController.Click25Button(), true);
			item50 = AddItem(view, "50 %", (s, e) => viewController.Click50Button(), true);
			item200 = AddItem(view, "200 %", (s, e) => viewController.Click200Button(), true);
			view.DropDownItems.Add(new ToolStripSeparator());
			AddItem(view, "Rotate left", (s, e) => WithHalfImage(viewController.PushLeftButton), true);
			AddItem(view, "Rotate right", (s, e) => WithHalfImage(viewController.PushRightButton), true);
			view.DropDownItems.Add(new ToolStripSeparator());
			twoPanelItem = AddItem(view, "Before and after", (s, e) => ChangeOnePanel(!fOnePanel), true);
			twoPanelItem.Checked = true;
			toolPalletItem = AddItem(view, "Tool palette", (s, e) => viewController.ChangeToolPalletDisplay(), true);
			navigatorItem = AddItem(view, "Navigator", (s, e) => viewController.ChangeNavigatorFormDisplay(), true);
			wbItem = AddItem(view, "White balance and exposure", (s, e) => viewController.WB_DigitalExposureMenu(), true);
			AddItem(view, "Set value of adjustment colour...", (s, e) => viewController.ClickSetValueOfAdjustmentColor(), true);

			menu.Items.Add(file);
			menu.Items.Add(view);
		}

		private ToolStripMenuItem AddItem(ToolStripMenuItem parent, string text, EventHandler click, bool fNeedImage)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
			parent.DropDownItems.Add(item);
			if (fNeedImage)
			{
				// 最初の画像が表示されるまでは使えない
				item.Enabled = false;
				imageMenuItems.Add(item);
			}
			return item;
		}

		/// <summary>
		/// The chosen file goes through DragCR2File under the lock, the same path as a dropped
		/// file; the dialog is disposed on leaving the using block.
		/// </summary>
		private void OpenImage()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = "Open image";
				dialog.Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.tif;*.tiff|All files|*.*";
				dialog.InitialDirectory = Properties.Settings.Default.RAWFileInitialPath;
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					WithHalfImage(() => viewController.DragCR2File(dialog.FileName));
				}
			}
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			// Only file drops are accepted, shown with the copy cursor; anything else gets no
			// effect.
			e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
			base.OnDragEnter(e);
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			// Only the first of several dropped files is opened; a null or empty list is ignored.
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			if (files != null && files.Length > 0)
			{
				WithHalfImage(() => viewController.DragCR2File(files[0]));
			}
			base.OnDragDrop(e);
		}

		/// <summary>
		/// KeyPreview lets the form see keys before the focused control. Space is forwarded and
		/// marked handled. Shift is stored on every key down and up, so releasing it clears the
		/// flag.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Space)
			{
				viewController.SpaceKeyDown();
				e.Handled = true;
			}
			imageDataModel.FPushShiftButton = e.Shift;
			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Space)
			{
				viewController.SpaceKeyUp();
				e.Handled = true;
			}
			imageDataModel.FPushShiftButton = e.Shift;
			base.OnKeyUp(e);
		}

		protected override void OnResize(EventArgs e)
		{
			// 画像領域の大きさが変わる前に状態を渡す（最小化の時の大きさは使わない）
			if (viewController != null)
			{
				viewController.WindowState = WindowState;
			}
			base.OnResize(e);
		}

		/// <summary>
		/// Passes the final panel size once a drag-resize ends; DuringResize gets the steps in
		/// between.
		/// </summary>
		protected override void OnResizeEnd(EventArgs e)
		{
			base.OnResizeEnd(e);
			viewController.ResizeEnd(PanelSize());
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// 保存の確認で取り消された時は閉じない
			if (!viewController.CloseApp())
			{
				e.Cancel = true;
			}
			base.OnFormClosing(e);
		}

		/// <summary>
		/// Relays out the panels on every size change of the image area and reports the interim
		/// size.
		/// </summary>
		private void ImageAreaResize(object sender, EventArgs e)
		{
			LayoutPanels();
			if (viewController != null)
			{
				viewController.DuringResize(PanelSize());
			}
		}

		/// <summary>
		/// 表示するパネルを並べる（二つの時は左右に半分ずつ）
		/// </summary>
		private void LayoutPanels()
		{
			// The area excludes the scroll bars and is at least 2 by 1. With two panels each gets
			// half the width less 2, and the after panel is pushed to the right: an area 980 wide
			// gives panels 488 wide, the after panel starting at 492. fBeforeOnly shows the before
			// panel alone at full width, otherwise fOnePanel shows the after panel alone.
			Size area = new Size(Math.Max(imageArea.ClientSize.Width - vScroll.Width, 2), Math.Max(imageArea.ClientSize.Height - hScroll.Height, 1));
			bool fTwo = !fOnePanel && !fBeforeOnly;
			Size size = new Size(fTwo ? area.Width / 2 - 2 : area.Width, area.Height);
			panelBefore.Visible = !fOnePanel || fBeforeOnly;
			panelAfter.Visible = !fBeforeOnly;
			panelBefore.Bounds = new Rectangle(new Point(0, 0), size);
			panelAfter.Bounds = new Rectangle(new Point(fTwo ? area.Width - size.Width : 0, 0), size);
		}

		/// <summary>
		/// The size the controller computes the view for: the before panel while it is shown alone,
		/// otherwise the after panel.
		/// </summary>
		private Size PanelSize()
		{
			return fBeforeOnly ? panelBefore.Size : panelAfter.Size;
		}

		/// <summary>
		/// The controller learns the new mode before the layout changes, then gets ResizeEnd with
		/// the new panel size.
		/// </summary>
		private void ChangeOnePanel(bool fOne)
		{
			fOnePanel = fOne;
			twoPanelItem.Checked = !fOne;
			viewController.FOnePanel = fOne;
			LayoutPanels();
			viewController.ResizeEnd(PanelSize());
		}

		private void SetBeforeOnly(bool fBefore)
		{
			if (fBeforeOnly != fBefore)
			{
				fBeforeOnly = fBefore;
				LayoutPanels();
				viewController.ResizeEnd(PanelSize());
			}
		}

		/// <summary>
		/// An open white balance dialog ticks its item and shows only the before panel; closing it
		/// returns to the fOnePanel layout.
		/// </summary>
		private void ChangeWBDialogStates(object sender, bool fOpen)
		{
			wbItem.Checked = fOpen;
			SetBeforeOnly(fOpen);
		}

		/// <summary>
		/// Takes ownership of bmp and disposes the bitmap it replaces. The offset is read at the
		/// same moment so image and position match; Invalidate makes the panel repaint.
		/// </summary>
		private void SetPanelImage(ref Bitmap image, ref Point drawXY, Bitmap bmp, PictureBox panel)
		{
			if (image != null)
			{
				image.Dispose();
			}
			image = bmp;
			drawXY = viewController.DrawXY;
			panel.Invalidate();
			CheckScrollBar(this, EventArgs.Empty);
		}

		private void PaintPanel(Graphics g, Bitmap bmp, Point drawXY)
		{
			if (bmp != null)
			{
				g.DrawImageUnscaled(bmp, drawXY);
			}
		}

		/// <summary>
		/// 拡大表示の時だけスクロールバーを使う
		/// </summary>
		private void CheckScrollBar(object sender, EventArgs e)
		{
			// Without an image the bars keep their current state. Each bar compares the displayed
			// size with the window size along its axis.
			if (!viewController.FExistImage)
			{
				return;
			}
			Size disp = viewController.GetPanelMinSize();
			Size window = viewController.WindowSize;
			SetScrollBar(hScroll, disp.Width, window.Width, viewController.ImageXY.X);
			SetScrollBar(vScroll, disp.Height, window.Height, viewController.ImageXY.Y);
		}

		/// <summary>
		/// A bar is enabled only when the content is larger than the view. For total 3000 and view
		/// 800: Maximum 2999, LargeChange 800, SmallChange 80, value clamped to 0..2200, the
		/// highest value a scroll bar reaches (Maximum - LargeChange + 1). A disabled bar keeps its
		/// old range.
		/// </summary>
		private void SetScrollBar(ScrollBar bar, int total, int view, int value)
		{
			bar.Enabled = total > view;
			if (bar.Enabled)
			{
				bar.Minimum = 0;
				bar.Maximum = total - 1;
				bar.LargeChange = view;
				bar.SmallChange = Math.Max(view / 10, 1);
				bar.Value = Math.Min(Math.Max(value, 0), total - view);
			}
		}

		private void ScrollBarScroll(object sender, ScrollEventArgs e)
		{
			viewController.ScrollBarChanged(sender == vScroll ? ScrollOrientation.VerticalScroll : ScrollOrientation.HorizontalScroll, e.Type, e.NewValue);
		}

		private void UpdateCursor(object sender, EventArgs e)
		{
			panelBefore.Cursor = viewController.Cursor;
			panelAfter.Cursor = viewController.Cursor;
		}

		private void InitiateForm(object sender, EventArgs e)
		{
			Text = "PSE - " + Path.GetFileName(imageDataModel.Filename);
		}

		private void TerminateFirstGenzo(object sender, EventArgs e)
		{
			foreach (ToolStripMenuItem item in imageMenuItems)
			{
				item.Enabled = true;
			}
			UpdateMagMenuChecked(sender, e);
		}

		/// <summary>
		/// Fit overrides the fixed zooms; a zoom item is ticked only when the magnification equals
		/// its value exactly, so 0.3 ticks none.
		/// </summary>
		private void UpdateMagMenuChecked(object sender, EventArgs e)
		{
			double mag = viewController.Magnification;
			bool fFit = viewController.FFit;
			fitItem.Checked = fFit;
			item12_5.Checked = !fFit && mag == 0.125;
			item25.Checked = !fFit && mag == 0.25;
			item50.Checked = !fFit && mag == 0.5;
			item100.Checked = !fFit && mag == 1.0;
			item200.Checked = !fFit && mag == 2.0;
		}

		/// <summary>
		/// マウス位置の色（補正前と補正後）を HSL / RGB / Lab で表示する
		/// </summary>
		private void UpdateRGBVal(object sender, bool fDisp)
		{
			// ColorSpaceIndex 1 shows R, G, B, 2 shows L, a, b, anything else H, S, L; hiding
			// clears the label. The format reuses arguments 0, 2 and 4 so the after values share
			// the names of the before values.
			if (!fDisp)
			{
				valueLabel.Text = "";
				return;
			}
			string[] names = imageDataModel.ColorSpaceIndex == 1 ? new string[] { "R", "G", "B" }
				: imageDataModel.ColorSpaceIndex == 2 ? new string[] { "L", "a", "b" } : new string[] { "H", "S", "L" };
			valueLabel.Text = string.Format("Before {0} {1}  {2} {3}  {4} {5}    After {0} {6}  {2} {7}  {4} {8}",
				names[0], viewController.ValB1, names[1], viewController.ValB2, names[2], viewController.ValB3,
				viewController.ValA1, viewController.ValA2, viewController.ValA3);
		}

		private void ShowColorSpace(uint colorSpace)
		{
			colorSpaceLabel.Text = colorSpace == 1u ? "sRGB" : "Adobe RGB";
		}

		/// <summary>
		/// 現像スレッドが差し替える半分の大きさの画像を読む、回す、捨てる処理はロックの中で行う
		/// </summary>
		private void WithHalfImage(Action action)
		{
			// Holds ModelController.GenzoLock for the whole action, blocking the UI thread while
			// another thread has it; C# lock is reentrant, so a nested call on the same thread
			// does not deadlock.
			lock (ModelController.GenzoLock)
			{
				action();
			}
		}

		/// <summary>
		/// 現像スレッドからの通知: UI スレッドで ViewController に渡す
		/// </summary>
		private void TerminateGenzo(object sender, GenzoEvent e)
		{
			// Raised on the developing thread: BeginInvoke queues the work on the UI thread and
			// returns at once, so that thread neither touches controls nor waits for the UI.
			BeginInvoke(new MethodInvoker(() => WithHalfImage(() => viewController.NotifyTerminateGenzo(e))));
		}

		/// <summary>
		/// 色変換テーブル計算スレッドからの通知
		/// </summary>
		private void TerminateCalclation(object sender, bool fAllGenzo)
		{
			// Also posted from the calculation thread, but without the lock; fAllGenzo chooses
			// which completion call the controller gets.
			BeginInvoke(new MethodInvoker(() =>
			{
				if (fAllGenzo)
				{
					viewController.TerminateCalcLuckyAllGenzo();
				}
				else
				{
					viewController.TerminateCalcLucky();
				}
			}));
		}
	}
}
