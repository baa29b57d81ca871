/*
 * Tool palette that edits the current picture style and colour adjustments held in the
 * ImageDataModel and PartialDataModel singletons. Control handlers write into those models and
 * then either queue a new Lucky table through MLibComunicator.EnQueue or ask MainController to
 * develop again directly. Contrast, saturation, colour tone, hue and partial colour changes take
 * the first path; sharpness, fineness and threshold take the second. fUpdating is raised while
 * code fills controls, so their change events do not write back. TerminateCalcLucky is marshalled
 * to the UI thread with BeginInvoke, and style files go through PF2FileParser.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MLibCSWrapper;

namespace PSE
{
	/// <summary>
	/// ツールパレット: ピクチャースタイルファイル、ピクチャースタイルの設定、定義済み色相の調整、
	/// 画像から選んだ色（部分調整）の一覧と調整、色相環. 変更のたびに色変換テーブルの計算を要求する.
	/// </summary>
	public class ToolPallet : Form
	{
		/// <summary>
		/// The order matches PartialDataModel.SelectedIndexDefColor, which is set straight from the
		/// combo index.
		/// </summary>
		private static readonly string[] kDefColorName = { "Red", "Yellow", "Green", "Cyan", "Blue", "Magenta" };
		private const int kWheelSize = 160;

		private MainController mainController;
		private PartialDataModel partialDataModel = PartialDataModel.Instanse;
		private ImageDataModel imageDataModel = ImageDataModel.Instanse;
		private MLibComunicator mLibComunicator = MLibComunicator.Instanse;
		private PF2FileParser pf2FileParser = PF2FileParser.Instanse;

		// ピクチャースタイル
		private Label baseStyleLabel = new Label();
		private NumericUpDown sharpnessUpDown = new NumericUpDown();
		private NumericUpDown contrastUpDown = new NumericUpDown();
		private NumericUpDown saturationUpDown = new NumericUpDown();
		private NumericUpDown colorToneUpDown = new NumericUpDown();
		private NumericUpDown finenessUpDown = new NumericUpDown();
		private NumericUpDown thresholdUpDown = new NumericUpDown();
		// 定義済み色相
		private ComboBox defColorCombo = new ComboBox();
		/// <summary>
		/// H ranges -30..30, while S and L range -100..100 (set in InitializeComponent).
		/// </summary>
		private NumericUpDown[] defColorUpDown = new NumericUpDown[3];
		// 部分調整
		private BitmapToggleButton pickButton = new BitmapToggleButton();
		private CheckedListBox colorList = new CheckedListBox();
		private NumericUpDown[] colorUpDown = new NumericUpDown[12];	// 基準, 下限, 上限, 調整量 × H, S, L（ColorMode_HSL の順）
		private CheckBox reviseMoveLCheck = new CheckBox();
		private ComboBox colorSpaceIndexCombo = new ComboBox();
		private Label selectedColorLabel = new Label();
		private CheckBox influenceCheck = new CheckBox();
		private PictureBox wheelBox = new PictureBox();
		private Label calcLabel = new Label();

		private Bitmap wheelBase;		// 色相環（表示用の色管理済み）
		private Bitmap wheel;			// 色相環と選んだ色の印
		private ColorManagement wheelManage;	// wheelBase を作った時の表示の色管理
		/// <summary>
		/// One entry per colour; 1 marks a colour listed with "(overlaps)". It stays all zero when
		/// nothing is selected or no thumbnail exists.
		/// </summary>
		private int[] repeatColor = new int[0];
		private bool fUpdating = false;	// コントロールに値を設定中

		public ToolPallet(MainController mainController)
		{
			this.mainController = mainController;
			InitializeComponent();
			// Removed again by DeleteDelegateMlibCalcLucky.
			mLibComunicator.TerminateCalcLucky += new MLibComunicator.TerminateCalcLuckyEventHandler(TerminateCalcLucky);
			// Setting the index raises ChangeDefColorIndex, which loads the first hue's values
			// into the up-downs.
			defColorCombo.SelectedIndex = 0;
			// This raises ChangeColorSpaceIndex, which writes the same value back and fills the
			// selected colour label.
			colorSpaceIndexCombo.SelectedIndex = imageDataModel.ColorSpaceIndex;
			reviseMoveLCheck.Checked = imageDataModel.FReviseMoveL;
			// Fills the list and the 12 colour up-downs, which stay disabled when nothing is
			// selected.
			UpdateColorList();
		}

		#region InitializeComponent
		/// <summary>
		/// Controls are laid out top to bottom by advancing y, and the client height is taken from
		/// the final y so the wheel fits. In the colour grid, each up-down's Tag and array index is
		/// row*3 + column as ColorMode_HSL, e.g. Adjust row, S column gives 10. Base, Lower and
		/// Upper allow H 0..359 and S, L 0..100; Adjust allows H -180..180 and S, L -100..100.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			int y = 8;
			BitmapButton openButton = BitmapButton.Create("Open style file...", new Rectangle(8, y, 150, 26));
			openButton.Click += (s, e) => OpenPSFile();
			BitmapButton saveButton = BitmapButton.Create("Save style file...", new Rectangle(164, y, 150, 26));
			saveButton.Click += (s, e) => SavePSFile(false);
			Controls.AddRange(new Control[] { openButton, saveButton });

			y += 34;
			AddLabel("Base style", 8, y, 90);
			baseStyleLabel.Bounds = new Rectangle(100, y, 120, 20);
			Controls.Add(baseStyleLabel);
			y += 24;
			AddStyleUpDown("Sharpness", sharpnessUpDown, 0, 7, 8, y, ChangeStyleDetail);
			AddStyleUpDown("Contrast", contrastUpDown, -4, 4, 164, y, ChangeStyleTable);
			y += 26;
			AddStyleUpDown("Saturation", saturationUpDown, -4, 4, 8, y, ChangeStyleTable);
			AddStyleUpDown("Colour tone", colorToneUpDown, -4, 4, 164, y, ChangeStyleTable);
			y += 26;
			AddStyleUpDown("Fineness", finenessUpDown, 1, 5, 8, y, ChangeStyleDetail);
			AddStyleUpDown("Threshold", thresholdUpDown, 1, 5, 164, y, ChangeStyleDetail);
			y += 26;
			BitmapButton resetButton = BitmapButton.Create("Reset picture style", new Rectangle(8, y, 150, 26));
			resetButton.Click += new EventHandler(ClickResetPictureStyle);
			Controls.Add(resetButton);

			y += 36;
			AddLabel("Hue", 8, y + 2, 40);
			defColorCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			defColorCombo.Items.AddRange(kDefColorName);
			defColorCombo.Bounds = new Rectangle(50, y, 90, 22);
			defColorCombo.SelectedIndexChanged += new EventHandler(ChangeDefColorIndex);
			Controls.Add(defColorCombo);
			for (int i = 0; i < 3; i++)
			{
				defColorUpDown[i] = MakeUpDown(i == 0 ? -30 : -100, i == 0 ? 30 : 100, 146 + i * 56, y, 52);
				defColorUpDown[i].ValueChanged += new EventHandler(ChangeDefColor);
			}

			y += 34;
			pickButton.Text = "Pick colour";
			pickButton.ForeColor = SystemColors.ControlText;
			pickButton.Bounds = new Rectangle(8, y, 100, 26);
			pickButton.SetPlainCheckedImages();
			pickButton.Click += (s, e) => imageDataModel.FColorPick = pickButton.Checked;
			BitmapButton deleteButton = BitmapButton.Create("Delete", new Rectangle(114, y, 70, 26));
			deleteButton.Click += new EventHandler(ClickDelete);
			reviseMoveLCheck.Text = "Keep luminance";
			reviseMoveLCheck.Bounds = new Rectangle(190, y + 2, 124, 22);
			reviseMoveLCheck.CheckedChanged += (s, e) => imageDataModel.FReviseMoveL = reviseMoveLCheck.Checked;
			Controls.AddRange(new Control[] { pickButton, deleteButton, reviseMoveLCheck });

			y += 32;
			colorList.Bounds = new Rectangle(8, y, 306, 80);
			colorList.CheckOnClick = true;
			colorList.SelectedIndexChanged += new EventHandler(ChangeColorListIndex);
			colorList.ItemCheck += new ItemCheckEventHandler(CheckColorListItem);
			Controls.Add(colorList);

			y += 86;
			string[] rowName = { "Base", "Lower", "Upper", "Adjust" };
			AddLabel("H", 86, y, 50);
			AddLabel("S", 146, y, 50);
			AddLabel("L", 206, y, 50);
			for (int row = 0; row < 4; row++)
			{
				y += 24;
				AddLabel(rowName[row], 8, y + 2, 70);
				for (int c = 0; c < 3; c++)
				{
					int min = row == 3 ? (c == 0 ? -180 : -100) : 0;
					int max = row == 3 ? (c == 0 ? 180 : 100) : (c == 0 ? 359 : 100);
					NumericUpDown upDown = MakeUpDown(min, max, 80 + c * 60, y, 56);
					upDown.Tag = (PartialDataModel.ColorMode_HSL)(row * 3 + c);
					upDown.ValueChanged += new EventHandler(ChangeColorValue);
					colorUpDown[row * 3 + c] = upDown;
				}
			}

			y += 32;
			colorSpaceIndexCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			colorSpaceIndexCombo.Items.AddRange(new string[] { "HSL", "RGB", "Lab" });
			colorSpaceIndexCombo.Bounds = new Rectangle(8, y, 70, 22);
			colorSpaceIndexCombo.SelectedIndexChanged += new EventHandler(ChangeColorSpaceIndex);
			selectedColorLabel.Bounds = new Rectangle(84, y + 2, 230, 20);
			y += 28;
			influenceCheck.Text = "Show influence range";
			influenceCheck.Bounds = new Rectangle(8, y, 170, 22);
			influenceCheck.CheckedChanged += (s, e) => mainController.ChangeWarningState(influenceCheck.Checked);
			calcLabel.Bounds = new Rectangle(184, y + 2, 130, 20);
			y += 28;
			wheelBox.Bounds = new Rectangle((322 - kWheelSize) / 2, y, kWheelSize, kWheelSize);
			wheelBox.Paint += (s, e) => { if (wheel != null) e.Graphics.DrawImageUnscaled(wheel, 0, 0); };
			Controls.AddRange(new Control[] { colorSpaceIndexCombo, selectedColorLabel, influenceCheck, calcLabel, wheelBox });

			this.Text = "Tool palette";
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.ClientSize = new Size(322, y + kWheelSize + 8);
			this.ResumeLayout(false);
		}

		private void AddLabel(string text, int x, int y, int width)
		{
			Label label = new Label();
			label.Text = text;
			label.Bounds = new Rectangle(x, y, width, 20);
			Controls.Add(label);
		}

		/// <summary>
		/// The up-down is added straight to the palette's own Controls; the caller attaches
		/// handlers.
		/// </summary>
		private NumericUpDown MakeUpDown(int min, int max, int x, int y, int width)
		{
			NumericUpDown upDown = new NumericUpDown();
			upDown.Minimum = min;
			upDown.Maximum = max;
			upDown.Bounds = new Rectangle(x, y, width, 22);
			Controls.Add(upDown);
			return upDown;
		}

		/// <summary>
		/// The handler is attached after Minimum and Maximum, so the value correction those setters
		/// make (e.g. fineness raised from 0 to 1) calls nothing.
		/// </summary>
		private void AddStyleUpDown(string text, NumericUpDown upDown, int min, int max, int x, int y, EventHandler changed)
		{
			AddLabel(text, x, y + 2, 86);
			upDown.Minimum = min;
			upDown.Maximum = max;
			upDown.Bounds = new Rectangle(x + 90, y, 52, 22);
			upDown.ValueChanged += changed;
			Controls.Add(upDown);
		}
		#endregion

		#region PictureStyle
		/// <summary>
		/// 開いた画像で使えるピクチャースタイルの設定を出す（フィネスとしきい値は対応する時だけ）
		/// </summary>
		public void UpdateToolPalletForPictureStyle()
		{
			// Any other style is shown as hex, e.g. a value of 255 shows "0xFF".
			baseStyleLabel.Text = imageDataModel.PictureStyle == (uint)PICTURE_STYLE.BASE ? "Standard" : "0x" + imageDataModel.PictureStyle.ToString("X");
			finenessUpDown.Enabled = imageDataModel.IsFineDetailSupported;
			thresholdUpDown.Enabled = imageDataModel.IsFineDetailSupported;
		}

		/// <summary>
		/// 開いた画像（または読み込んだファイル）の値を表示する
		/// </summary>
		public void UpdatePictureStyleDetailForNewImage()
		{
			// Values are set with fUpdating raised, so the ChangeStyle handlers ignore them;
			// fineness and threshold keep their old control values when unsupported.
			fUpdating = true;
			SetUpDownValue(sharpnessUpDown, imageDataModel.Sharpness);
			SetUpDownValue(contrastUpDown, imageDataModel.Contrast);
			SetUpDownValue(saturationUpDown, imageDataModel.ColorSaturation);
			SetUpDownValue(colorToneUpDown, imageDataModel.ColorTone);
			if (imageDataModel.IsFineDetailSupported)
			{
				SetUpDownValue(finenessUpDown, (int)imageDataModel.Fineness);
				SetUpDownValue(thresholdUpDown, (int)imageDataModel.Threshold);
			}
			fUpdating = false;
		}

		private void SetUpDownValue(NumericUpDown upDown, int value)
		{
			// Clamped into the control's range, e.g. contrast 6 shows as 4, since an out-of-range
			// Value would throw.
			upDown.Value = Math.Min(Math.Max(value, upDown.Minimum), upDown.Maximum);
		}

		/// <summary>
		/// コントラスト、彩度、色調は色変換テーブルに入る
		/// </summary>
		private void ChangeStyleTable(object sender, EventArgs e)
		{
			if (fUpdating)
			{
				return;
			}
			// All three values are read back from the controls, not only the one that changed.
			imageDataModel.Contrast = (int)contrastUpDown.Value;
			imageDataModel.ColorSaturation = (int)saturationUpDown.Value;
			imageDataModel.ColorTone = (int)colorToneUpDown.Value;
			// Marks the style as changed since the last save or load; SavePSFile and OpenPSFile
			// clear it.
			imageDataModel.FCheckPSFileSave = true;
			CalcLucky();
		}

		/// <summary>
		/// シャープネス、フィネス、しきい値はテーブルに入らないので現像し直すだけ
		/// </summary>
		private void ChangeStyleDetail(object sender, EventArgs e)
		{
			if (fUpdating)
			{
				return;
			}
			imageDataModel.Sharpness = (int)sharpnessUpDown.Value;
			if (imageDataModel.IsFineDetailSupported)
			{
				imageDataModel.Fineness = (uint)finenessUpDown.Value;
				imageDataModel.Threshold = (uint)thresholdUpDown.Value;
			}
			imageDataModel.FCheckPSFileSave = true;
			// No table recalculation here; only development runs again.
			mainController.GenzoExecute();
		}

		private void ClickResetPictureStyle(object sender, EventArgs e)
		{
			// The Initial values are restored, the controls are refreshed under fUpdating so no
			// change events fire, and one CalcLucky covers everything.
			imageDataModel.PictureStyle = imageDataModel.InitialPictureStyle;
			imageDataModel.Sharpness = imageDataModel.InitialSharpness;
			imageDataModel.Contrast = imageDataModel.InitialContrast;
			imageDataModel.ColorSaturation = imageDataModel.InitialColorSaturation;
			imageDataModel.ColorTone = imageDataModel.InitialColorTone;
			imageDataModel.Fineness = imageDataModel.InitialFineness;
			imageDataModel.Threshold = imageDataModel.InitialThreshold;
			imageDataModel.FCheckPSFileSave = true;
			UpdateToolPalletForPictureStyle();
			UpdatePictureStyleDetailForNewImage();
			CalcLucky();
		}
		#endregion

		#region DefinedColor
		private void ChangeDefColorIndex(object sender, EventArgs e)
		{
			// Switches which of the six hues the three up-downs edit, then shows that hue's
			// values.
			partialDataModel.SelectedIndexDefColor = defColorCombo.SelectedIndex;
			UpdateDefColorValues();
		}

		private void UpdateDefColorValues()
		{
			// Model values are clamped into the up-down ranges when shown.
			HSL hsl = partialDataModel.GetHSLDataForDefColor(PartialDataModel.ColorMode.kColorMode_ReviseHSL);
			fUpdating = true;
			SetUpDownValue(defColorUpDown[0], hsl.Hue);
			SetUpDownValue(defColorUpDown[1], hsl.Saturation);
			SetUpDownValue(defColorUpDown[2], hsl.Luminance);
			fUpdating = false;
		}

		private void ChangeDefColor(object sender, EventArgs e)
		{
			if (fUpdating)
			{
				return;
			}
			// All three values are written together, even if only one changed.
			partialDataModel.SetHSLDataForDefColor(PartialDataModel.ColorMode.kColorMode_ReviseHSL,
				(int)defColorUpDown[0].Value, (int)defColorUpDown[1].Value, (int)defColorUpDown[2].Value);
			CalcLucky();
		}
		#endregion

		#region SpecificColor
		/// <summary>
		/// 画像上でクリックした色を追加して選ぶ
		/// </summary>
		public void ColorPickFromView(Color color)
		{
			// When EnableAddItem returns false the picked colour is dropped without a message.
			if (partialDataModel.EnableAddItem())
			{
				partialDataModel.AddColorData(color);
				ChangeColorData();
			}
		}

		/// <summary>
		/// 色を選ぶボタンを戻す
		/// </summary>
		public void CancelPickButton()
		{
			pickButton.Checked = false;
			imageDataModel.FColorPick = false;
		}

		/// <summary>
		/// 数値で調整する色を指定する（HSL / RGB / Lab）
		/// </summary>
		public void ClickSetValueOfAdjustmentColor()
		{
			using (Form dialog = new Form())
			{
				ComboBox modeCombo = new ComboBox();
				modeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
				modeCombo.Items.AddRange(new string[] { "HSL", "RGB", "Lab" });
				modeCombo.Bounds = new Rectangle(10, 10, 70, 22);
				NumericUpDown[] upDown = new NumericUpDown[3];
				for (int i = 0; i < 3; i++)
				{
					upDown[i] = new NumericUpDown();
					upDown[i].Bounds = new Rectangle(90 + i * 64, 10, 58, 22);
				}
				modeCombo.SelectedIndexChanged += (s, e) =>
				{
					// Ranges per mode: HSL 0..359 / 0..100 / 0..100, RGB 0..255 each, Lab L 0..100
					// with a and b -128..128.
					int[] min = modeCombo.SelectedIndex == 2 ? new int[] { 0, -128, -128 } : new int[] { 0, 0, 0 };
					int[] max = modeCombo.SelectedIndex == 1 ? new int[] { 255, 255, 255 }
						: modeCombo.SelectedIndex == 2 ? new int[] { 100, 128, 128 } : new int[] { 359, 100, 100 };
					for (int i = 0; i < 3; i++)
					{
						upDown[i].Minimum = min[i];
						upDown[i].Maximum = max[i];
					}
				};
				// Set after the handler is attached, so the ranges for the current colour space
				// apply before the dialog opens.
				modeCombo.SelectedIndex = imageDataModel.ColorSpaceIndex;
				SetUpDialog(dialog, "Set value of adjustment colour", new Size(290, 80), new Rectangle(196, 44, 80, 26));
				dialog.Controls.Add(modeCombo);
				dialog.Controls.AddRange(upDown);
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					AddAdjustmentColor(modeCombo.SelectedIndex, (int)upDown[0].Value, (int)upDown[1].Value, (int)upDown[2].Value);
				}
			}
		}

		/// <summary>
		/// 入力した値を HSL にして色を追加する. mode 0 = HSL, 1 = RGB, 2 = Lab
		/// </summary>
		internal void AddAdjustmentColor(int mode, int v1, int v2, int v3)
		{
			// Mode 0 or any unknown mode uses the three values directly as H, S, L.
			HSL hsl = new HSL();
			if (mode == 1)
			{
				hsl = partialDataModel.RGBToHSL(Color.FromArgb(v1, v2, v3));
			}
			else if (mode == 2)
			{
				PartialDataModel.PSE_LAB_POINT lab = new PartialDataModel.PSE_LAB_POINT();
				lab.L = v1;
				lab.a = v2;
				lab.b = v3;
				hsl = partialDataModel.LABToHSL(lab);
			}
			else
			{
				hsl.Hue = v1;
				hsl.Saturation = v2;
				hsl.Luminance = v3;
			}
			if (partialDataModel.EnableAddItem())
			{
				partialDataModel.AddColorData(hsl.Hue, hsl.Saturation, hsl.Luminance);
				ChangeColorData();
			}
		}

		private void ClickDelete(object sender, EventArgs e)
		{
			// -1 means no colour is selected; the click is then ignored.
			if (partialDataModel.SelectedIndex != -1)
			{
				partialDataModel.DeleteColorData(partialDataModel.SelectedIndex);
				ChangeColorData();
			}
		}

		private void ChangeColorListIndex(object sender, EventArgs e)
		{
			// fUpdating blocks the event that UpdateColorList raises when it restores
			// colorList.SelectedIndex itself.
			if (!fUpdating && colorList.SelectedIndex != -1)
			{
				partialDataModel.SelectedIndex = colorList.SelectedIndex;
				UpdateColorList();
				UpdateCircleWheel();
			}
		}

		private void CheckColorListItem(object sender, ItemCheckEventArgs e)
		{
			if (fUpdating)
			{
				return;
			}
			// The Checked setter works on the selected item, so the clicked index is selected
			// briefly and the previous selection restored afterwards. NewValue is used because
			// ItemCheck fires before the check changes.
			int selectedIndex = partialDataModel.SelectedIndex;
			partialDataModel.SelectedIndex = e.Index;
			partialDataModel.Checked = e.NewValue == CheckState.Checked;
			partialDataModel.SelectedIndex = selectedIndex;
			CalcLucky();
		}

		/// <summary>
		/// 選んだ色の値を変えた後は、制限で他の値も変わることがあるので全部表示し直す
		/// </summary>
		private void ChangeColorValue(object sender, EventArgs e)
		{
			if (fUpdating || partialDataModel.SelectedIndex == -1)
			{
				return;
			}
			NumericUpDown upDown = (NumericUpDown)sender;
			// The Tag set in InitializeComponent tells which of the 12 values this up-down edits.
			partialDataModel.SetHSLData((PartialDataModel.ColorMode_HSL)upDown.Tag, (int)upDown.Value);
			// Refreshes every control, because the model may adjust other values when one changes.
			ChangeColorData();
		}

		private void ChangeColorSpaceIndex(object sender, EventArgs e)
		{
			// Only the label changes; the HSL up-downs always stay in HSL.
			imageDataModel.ColorSpaceIndex = colorSpaceIndexCombo.SelectedIndex;
			UpdateSelectedColorLabel();
		}

		private void ChangeColorData()
		{
			UpdateColorList();
			UpdateCircleWheel();
			CalcLucky();
		}

		/// <summary>
		/// 一覧、選んだ色の値、重なる色の印を表示し直す
		/// </summary>
		private void UpdateColorList()
		{
			fUpdating = true;
			int selectedIndex = partialDataModel.SelectedIndex;
			// All zero unless a colour is selected and a thumbnail exists.
			repeatColor = new int[partialDataModel.Count];
			Bitmap thumbnail = mainController.ImageDocument != null ? mainController.ImageDocument.ThumbnailImage.Bmp : null;
			if (selectedIndex != -1 && thumbnail != null)
			{
				// The check gets a clone that is disposed afterwards, leaving the document's
				// thumbnail bitmap as it was.
				using (Bitmap bmp = (Bitmap)thumbnail.Clone())
				{
					repeatColor = partialDataModel.CheckRepeatColorData(bmp);
				}
			}
			colorList.Items.Clear();
			for (int i = 0; i < partialDataModel.Count; i++)
			{
				HSL hsl = partialDataModel.RGBToHSL(partialDataModel.GetRGBData(i));
				string text = string.Format("{0}: H {1} S {2} L {3}", i + 1, hsl.Hue, hsl.Saturation, hsl.Luminance);
				// The second argument sets the item's check state from the model.
				colorList.Items.Add(repeatColor[i] == 1 ? text + "  (overlaps)" : text, partialDataModel.GetChecked(i));
			}
			// Restores the selection lost by Items.Clear; -1 leaves nothing selected.
			colorList.SelectedIndex = selectedIndex;
			colorList.Invalidate();		// クリックの処理中に作り直すとチェックが古いまま描かれるので全部描き直す
			for (int i = 0; i < 12; i++)
			{
				colorUpDown[i].Enabled = selectedIndex != -1;
				// With no selection each up-down shows 0, clamped into its range, and is disabled.
				SetUpDownValue(colorUpDown[i], selectedIndex != -1 ? partialDataModel.GetHSLData((PartialDataModel.ColorMode_HSL)i) : 0);
			}
			fUpdating = false;
			// Called after fUpdating is cleared; it only sets label text.
			UpdateSelectedColorLabel();
		}

		private void UpdateSelectedColorLabel()
		{
			if (partialDataModel.SelectedIndex == -1)
			{
				selectedColorLabel.Text = "";
			}
			else if (imageDataModel.ColorSpaceIndex == 1)
			{
				Color rgb = partialDataModel.GetRGBData();
				selectedColorLabel.Text = string.Format("R {0}  G {1}  B {2}", rgb.R, rgb.G, rgb.B);
			}
			else if (imageDataModel.ColorSpaceIndex == 2)
			{
				PartialDataModel.PSE_LAB_POINT lab = partialDataModel.GetLabData();
				selectedColorLabel.Text = string.Format("L {0}  a {1}  b {2}", lab.L, lab.a, lab.b);
			}
			else
			{
				HSL hsl = partialDataModel.GetHSLData(PartialDataModel.ColorMode.kColorMode_BaseHSL);
				selectedColorLabel.Text = string.Format("H {0}  S {1}  L {2}", hsl.Hue, hsl.Saturation, hsl.Luminance);
			}
		}

		/// <summary>
		/// 色相環（角度 = 色相、半径 = 彩度）に選んだ色の印を描く
		/// </summary>
		public void UpdateCircleWheel()
		{
			// The base wheel is rebuilt only on first use or when DisplayManage differs from the
			// one it was built with.
			if (wheelBase == null || wheelManage != imageDataModel.DisplayManage)
			{
				if (wheelBase != null)
				{
					wheelBase.Dispose();
				}
				wheelManage = imageDataModel.DisplayManage;
				wheelBase = MakeWheel();
			}
			// Marks are drawn on a copy, so wheelBase stays clean for the next update.
			Bitmap bmp = new Bitmap(wheelBase);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				float r = kWheelSize / 2f;
				for (int i = 0; i < partialDataModel.Count; i++)
				{
					HSL hsl = partialDataModel.RGBToHSL(partialDataModel.GetRGBData(i));
					double angle = hsl.Hue * Math.PI / 180.0;
					// Angle runs counter-clockwise from the right and radius scales with S, with 4
					// pixels kept from the edge. Example with r = 80: H 0, S 50 gives (118, 80); H
					// 90, S 100 gives (80, 4).
					float x = r + (float)(Math.Cos(angle) * hsl.Saturation / 100.0 * (r - 4));
					float y = r - (float)(Math.Sin(angle) * hsl.Saturation / 100.0 * (r - 4));
					float size = i == partialDataModel.SelectedIndex ? 10f : 6f;
					g.DrawEllipse(i == partialDataModel.SelectedIndex ? Pens.White : Pens.Black, x - size / 2, y - size / 2, size, size);
				}
			}
			if (wheel != null)
			{
				wheel.Dispose();
			}
			wheel = bmp;
			wheelBox.Invalidate();
		}

		private Bitmap MakeWheel()
		{
			Bitmap bmp = new Bitmap(kWheelSize, kWheelSize);
			float r = kWheelSize / 2f;
			for (int y = 0; y < kWheelSize; y++)
			{
				for (int x = 0; x < kWheelSize; x++)
				{
					// dy = r - y flips the axis so up is positive, matching the marks drawn in
					// UpdateCircleWheel.
					double dx = x - r, dy = r - y;
					double d = Math.Sqrt(dx * dx + dy * dy);
					if (d < r)
					{
						HSL hsl = new HSL();
						// Atan2 returns -180..180 degrees; adding 360 and taking the remainder
						// maps it to 0..359, e.g. straight down gives -90 and then 270.
						hsl.Hue = ((int)(Math.Atan2(dy, dx) * 180.0 / Math.PI) + 360) % 360;
						// Saturation goes from 0 at the centre to 99 just inside the edge.
						hsl.Saturation = (int)(d * 100 / r);
						hsl.Luminance = 50;
						// Each of the 160 x 160 pixels is set one by one, which is why the result
						// is cached in wheelBase.
						bmp.SetPixel(x, y, partialDataModel.HSLToRGB(hsl));
					}
					else
					{
						bmp.SetPixel(x, y, SystemColors.Control);
					}
				}
			}
			if (imageDataModel.DisplayManage == null)
			{
				return bmp;
			}
			// The colour-managed copy is returned and the unmanaged one disposed.
			Bitmap managed = imageDataModel.DisplayManage.ApplyColorManagement(bmp);
			bmp.Dispose();
			return managed;
		}

		/// <summary>
		/// 作業色空間が変わった: 値と色相環を表示し直す
		/// </summary>
		public void ChangeColorSpace()
		{
			UpdateColorList();
			UpdateCircleWheel();
		}
		#endregion

		#region Warning
		/// <summary>
		/// ナビゲータの警告が入った時に影響範囲のチェックを外す
		/// </summary>
		public void DeleteWarningCheckBox()
		{
			// Changing Checked raises CheckedChanged, so ChangeWarningState(false) is sent too.
			influenceCheck.Checked = false;
		}
		#endregion

		#region PSFile
		/// <summary>
		/// ピクチャースタイルファイルを選んで開く
		/// </summary>
		public void OpenPSFile()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = "Open style file";
				dialog.Filter = "Picture style files|*.pf2;*.pf3|All files|*.*";
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					OpenPSFile(dialog.FileName);
				}
			}
		}

		/// <summary>
		/// ピクチャースタイルファイルを開く. キャプションか著作権が長すぎるファイルは開かない
		/// </summary>
		public void OpenPSFile(string filename)
		{
			string caption = "";
			string copyright = "";
			int lenOverFlow = 0;
			try
			{
				pf2FileParser.GetCaptionAndCopyRight(filename, ref caption, ref copyright, ref lenOverFlow);
				if (lenOverFlow == 1)
				{
					MessageBox.Show(Properties.PSE.STR_MESSAGE_2, "PSE", MessageBoxButtons.OK);
					return;
				}
				pf2FileParser.Load(filename);
			}
			catch
			{
				MessageBox.Show(Properties.PSE.STR_MESSAGE_8, "PSE", MessageBoxButtons.OK);
				return;
			}
			mainController.Caption = caption;
			mainController.CopyRight = copyright;
			// Marks the style as loaded from a file; PF2FileParser.Save then writes
			// BasePartialDataNum.
			imageDataModel.FSelectedPictureStyleIsMadeInSelnevel = true;
			imageDataModel.FCheckPSFileSave = false;

			UpdateToolPalletForPictureStyle();
			UpdatePictureStyleDetailForNewImage();
			// Assigning 0 raises ChangeDefColorIndex only if the index changes, so the model and
			// up-downs are also set explicitly.
			defColorCombo.SelectedIndex = 0;
			partialDataModel.SelectedIndexDefColor = 0;
			UpdateDefColorValues();
			// Refreshes the list and wheel, then queues a table calculation for the loaded values.
			ChangeColorData();
		}

		/// <summary>
		/// キャプション、著作権、ファイル名を聞いて保存する. 取り消しか失敗で false
		/// </summary>
		public bool SavePSFile(bool f)
		{
			// Null captions become empty strings so the dialog and file get text.
			string caption = mainController.Caption ?? "";
			string copyright = mainController.CopyRight ?? "";
			if (!AskCaptionAndCopyRight(ref caption, ref copyright))
			{
				return false;
			}
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Title = "Save style file";
				dialog.Filter = "Picture style file (pf3)|*.pf3|Picture style file (pf2)|*.pf2";
				// Without a typed extension the file is saved as .pf3, which selects that partial
				// data layout.
				dialog.DefaultExt = "pf3";
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return false;
				}
				return SavePSFile(dialog.FileName, caption, copyright);
			}
		}

		/// <summary>
		/// 保存して、前回の状態に戻すための値を設定に残す
		/// </summary>
		internal bool SavePSFile(string filename, string caption, string copyright)
		{
			try
			{
				pf2FileParser.Save(filename, caption, copyright);
			}
			catch
			{
				MessageBox.Show(Properties.PSE.STR_MESSAGE_8, "PSE", MessageBoxButtons.OK);
				return false;
			}
			mainController.Caption = caption;
			mainController.CopyRight = copyright;
			imageDataModel.FCheckPSFileSave = false;

			Properties.Settings settings = Properties.Settings.Default;
			// The image, the style file and the white balance and exposure values are recorded
			// together for the restore prompt.
			settings.RawFilename = imageDataModel.Filename;
			settings.PF2Filename = filename;
			settings.WhiteBalance = imageDataModel.WhiteBalance;
			settings.ColorTemp = imageDataModel.whiteBalanceColorTemp;
			settings.WhiteBalanceClickPoint = imageDataModel.ClickWBPoint;
			settings.DigitalExposure = imageDataModel.DigitalExposure;
			// Saved at once, not only when the application closes.
			settings.Save();
			return true;
		}

		/// <summary>
		/// パレットから開く小さなダイアログ: 固定の枠、中央、OK ボタン
		/// </summary>
		private void SetUpDialog(Form dialog, string text, Size clientSize, Rectangle okBounds)
		{
			// The OK button closes the dialog with DialogResult.OK; each caller adds its own other
			// controls.
			BitmapButton okButton = BitmapButton.Create("OK", okBounds);
			okButton.DialogResult = DialogResult.OK;
			dialog.Text = text;
			dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
			dialog.StartPosition = FormStartPosition.CenterParent;
			dialog.ClientSize = clientSize;
			dialog.AcceptButton = okButton;
			dialog.Controls.Add(okButton);
		}

		private bool AskCaptionAndCopyRight(ref string caption, ref string copyright)
		{
			using (Form dialog = new Form())
			{
				TextBox captionBox = new TextBox();
				TextBox copyrightBox = new TextBox();
				Label captionLabel = new Label();
				Label copyrightLabel = new Label();
				captionLabel.Text = "Caption";
				captionLabel.Bounds = new Rectangle(10, 12, 80, 20);
				captionBox.Bounds = new Rectangle(90, 10, 220, 22);
				// Typing is limited to 31 characters, the same limit OpenPSFile enforces when
				// reading a file.
				captionBox.MaxLength = 31;
				captionBox.Text = caption;
				copyrightLabel.Text = "Copyright";
				copyrightLabel.Bounds = new Rectangle(10, 42, 80, 20);
				copyrightBox.Bounds = new Rectangle(90, 40, 220, 22);
				copyrightBox.MaxLength = 31;
				copyrightBox.Text = copyright;
				BitmapButton cancelButton = BitmapButton.Create("Cancel", new Rectangle(230, 74, 80, 26));
				cancelButton.DialogResult = DialogResult.Cancel;
				SetUpDialog(dialog, "Save style file", new Size(320, 110), new Rectangle(140, 74, 80, 26));
				dialog.CancelButton = cancelButton;
				dialog.Controls.AddRange(new Control[] { captionLabel, captionBox, copyrightLabel, copyrightBox, cancelButton });
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return false;
				}
				caption = captionBox.Text;
				copyright = copyrightBox.Text;
				return true;
			}
		}
		#endregion

		/// <summary>
		/// 位置は表示する時に読む（前のパレットの位置は作った後で保存される）
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			this.Location = Properties.Settings.Default.ToolPalletLocation;
			base.OnLoad(e);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// The wheel is built on first show, after the base handling.
			UpdateCircleWheel();
		}

		#region MLib
		/// <summary>
		/// 色変換テーブルの計算を要求する（終わると補正後の画像が現像し直される）
		/// </summary>
		private void CalcLucky()
		{
			// Cleared by TerminateCalcLucky when the calculation reports back.
			calcLabel.Text = "Updating...";
			mLibComunicator.EnQueue(new LuckyQue());
		}

		private void TerminateCalcLucky(object sender, bool fAllGenzo)
		{
			// BeginInvoke needs a window handle, so notices before creation are skipped.
			if (IsHandleCreated)
			{
				BeginInvoke(new MethodInvoker(() => calcLabel.Text = ""));
			}
		}

		/// <summary>
		/// 破棄する前に計算終了の通知を外す
		/// </summary>
		public void DeleteDelegateMlibCalcLucky()
		{
			// A new delegate with the same target and method removes the one added in the
			// constructor.
			mLibComunicator.TerminateCalcLucky -= new MLibComunicator.TerminateCalcLuckyEventHandler(TerminateCalcLucky);
		}
		#endregion

		/// <summary>
		/// 閉じるボタンは表示を切るだけ
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Only a user close of a visible palette is cancelled and routed to ViewController;
			// other closes proceed.
			if (e.CloseReason == CloseReason.UserClosing && Visible)
			{
				e.Cancel = true;
				mainController.ViewController.ChangeToolPalletDisplay();
			}
			base.OnFormClosing(e);
		}
	}
}
