using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PSE.Tests
{
	/// <summary>
	/// Colour editing through the tool palette and the navigator on an image of five blocks.
	/// </summary>
	public class ColorEditTests : IDisposable
	{
		internal const int Size = 40, Red = 0, Green = 1, Blue = 2, Grey = 3, Orange = 4;
		internal static readonly Color[] Blocks = { Color.FromArgb(220, 40, 40), Color.FromArgb(40, 180, 60), Color.FromArgb(40, 60, 220),
			Color.FromArgb(128, 128, 128), Color.FromArgb(230, 110, 40) };
		readonly Form1 form = Start("blocks.png");

		public void Dispose()
		{
			ImageDataModel.Instanse.FReviseMoveL = false;
			ImageDataModel.Instanse.FCheckPSFileSave = false;
			TestApp.Close(form);
		}

		// a main window with the blocks open
		internal static Form1 Start(string name)
		{
			Form1 form = TestApp.Start();
			TestApp.Open(form, TestApp.MakeImage(name, Size, Blocks));
			return form;
		}

		internal static T Control<T>(Form1 form, string name)
		{
			return TestApp.Field<T>(TestApp.View(form).ToolPalletWindow, name);
		}

		// the centre of a block on a panel, in panel coordinates
		internal static Point At(Form1 form, int block)
		{
			ViewController view = TestApp.View(form);
			return new Point(view.DrawXY.X + (int)((block * Size + Size / 2) * view.Magnification), view.DrawXY.Y + (int)(Size / 2 * view.Magnification));
		}

		// the blocks as the after panel shows them now
		internal static Color[] Panel(Form1 form)
		{
			Bitmap panel = TestApp.Field<Bitmap>(form, "imagePanel2");
			Point origin = TestApp.View(form).DrawXY;
			return Enumerable.Range(0, Blocks.Length).Select(b => panel.GetPixel(At(form, b).X - origin.X, At(form, b).Y - origin.Y)).ToArray();
		}

		// ... once they satisfy until (or after 10 s)
		internal static Color[] After(Form1 form, Func<Color[], bool> until)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!until(Panel(form)) && DateTime.Now < end)
				TestApp.Settle(100);
			TestApp.Settle(300);
			return Panel(form);
		}

		// moves the mouse over the block (which renders the half-size images a click reads), then clicks it
		internal static void Pick(Form1 form, int block, bool beforePanel)
		{
			ViewController view = TestApp.View(form);
			ImageDocument document = TestApp.Field<MainController>(view, "mainController").ImageDocument;
			view.MouseMove(At(form, block), MouseButtons.None, beforePanel);
			TestApp.Pump(() => document.GetHalfImage() != null && document.GetHalfPartialImage() != null, 10000);
			view.MouseClick(At(form, block), beforePanel, MouseButtons.Left);
		}

		// a key on a focused control, handed on as the message loop does: PreProcessMessage, then the control's own WndProc
		static void Press(Control control, Keys key)
		{
			foreach (int msg in new[] { 0x100, 0x101 })	// WM_KEYDOWN, WM_KEYUP
			{
				Message m = Message.Create(control.Handle, msg, (IntPtr)key, IntPtr.Zero);
				if (!control.PreProcessMessage(ref m))
					typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { m });
			}
		}

		internal static void Delete(Form1 form)
		{
			TestApp.View(form).ToolPalletWindow.Controls.OfType<BitmapButton>().Single(b => b.Text == "Delete").PerformClick();
		}

		internal static string[] Items(Form1 form)
		{
			return Control<CheckedListBox>(form, "colorList").Items.Cast<string>().ToArray();
		}

		static void AssertNear(Color expected, Color actual)
		{
			Assert.True(TestApp.Near(expected, actual, 3), "expected " + expected + ", got " + actual);
		}

		[Fact]
		public void PickedColourIsAdjustedSwitchedNarrowedMarkedAndDeleted()
		{
			CheckedListBox list = Control<CheckedListBox>(form, "colorList");
			NumericUpDown[] values = Control<NumericUpDown[]>(form, "colorUpDown");
			Press(Control<BitmapToggleButton>(form, "pickButton"), Keys.Space);	// toggles once, and Click sees it on
			Assert.True(ImageDataModel.Instanse.FColorPick);
			Pick(form, Green, false);
			Pick(form, Red, false);	// an untouched last pick is replaced by the next
			Assert.Equal(new[] { "1: H 0 S 72 L 51" }, Items(form));
			Assert.Equal(0, list.SelectedIndex);
			Assert.Equal(new decimal[] { 0, 72, 51, 330, 0, 0, 30, 100, 100, 0, 0, 0 }, values.Select(v => v.Value));

			values[9].Value = 40;
			Color[] edited = After(form, c => c[Red].GetHue() > 20);
			Assert.InRange(edited[Red].GetHue(), 28, 50);
			Assert.InRange(edited[Orange].GetHue(), 30, 55);	// hue 22 lies in the default range 330..30
			foreach (int b in new[] { Green, Blue, Grey })
				AssertNear(Blocks[b], edited[b]);
			Point red = At(form, Red);
			AssertNear(Blocks[Red], TestApp.Field<Bitmap>(form, "imagePanel1").GetPixel(red.X, red.Y - TestApp.View(form).DrawXY.Y));

			list.SetItemChecked(0, false);
			AssertNear(Blocks[Red], After(form, c => TestApp.Near(Blocks[Red], c[Red], 3))[Red]);
			list.SetItemChecked(0, true);
			values[6].Value = 10;	// upper hue: the orange block falls outside
			edited = After(form, c => c[Red].GetHue() > 20 && TestApp.Near(Blocks[Orange], c[Orange], 3));
			Assert.InRange(edited[Red].GetHue(), 20, 50);
			AssertNear(Blocks[Orange], edited[Orange]);

			Pick(form, Orange, true);	// range 352..52 also holds the red block, which entry 1 holds too
			Assert.Equal(new[] { "1: H 0 S 72 L 51  (overlaps)", "2: H 22 S 79 L 53" }, Items(form));
			list.SelectedIndex = 0;	// only earlier entries are marked
			Assert.Equal(new[] { "1: H 0 S 72 L 51", "2: H 22 S 79 L 53" }, Items(form));
			Delete(form);
			Assert.Equal(new[] { "1: H 22 S 79 L 53" }, Items(form));
			AssertNear(Blocks[Red], After(form, c => TestApp.Near(Blocks[Red], c[Red], 3))[Red]);
		}

		[Fact]
		public void DefinedHueChangesItsHueOnlyAndSetValueAddsEntries()
		{
			Control<ComboBox>(form, "defColorCombo").SelectedIndex = 4;	// Blue
			Control<NumericUpDown[]>(form, "defColorUpDown")[1].Value = -50;
			Color[] edited = After(form, c => !TestApp.Near(Blocks[Blue], c[Blue], 20));
			Assert.True(edited[Blue].GetSaturation() < 0.6, "blue " + edited[Blue]);
			foreach (int b in new[] { Red, Green, Grey, Orange })
				AssertNear(Blocks[b], edited[b]);

			ToolPallet pallet = TestApp.View(form).ToolPalletWindow;
			pallet.AddAdjustmentColor(1, 0, 0, 255);	// the set-value dialog's modes: RGB, Lab, HSL
			pallet.AddAdjustmentColor(2, 32, 79, -108);
			pallet.AddAdjustmentColor(0, 240, 100, 50);
			Assert.Equal(new[] { "1: H 240 S 100 L 50  (overlaps)", "2: H 240 S 100 L 50  (overlaps)", "3: H 240 S 100 L 50" }, Items(form));
			Assert.Equal(2, Control<CheckedListBox>(form, "colorList").SelectedIndex);
			ComboBox readout = Control<ComboBox>(form, "colorSpaceIndexCombo");
			Label label = Control<Label>(form, "selectedColorLabel");
			Assert.Equal("H 240  S 100  L 50", label.Text);
			readout.SelectedIndex = 1;
			Assert.Equal(new object[] { 1, "R 0  G 0  B 255" }, new object[] { ImageDataModel.Instanse.ColorSpaceIndex, label.Text });
			readout.SelectedIndex = 2;
			Assert.Equal(new object[] { 2, "L 32  a 79  b -108" }, new object[] { ImageDataModel.Instanse.ColorSpaceIndex, label.Text });
			Control<CheckBox>(form, "reviseMoveLCheck").Checked = true;
			Assert.True(ImageDataModel.Instanse.FReviseMoveL);
		}

		[Fact]
		public void HigherSharpnessChangesTheAfterImageAndNotTheBeforeImage()
		{
			// the row through the blocks' centres on panel n
			Func<int, Color[]> row = n =>
			{
				Bitmap panel = TestApp.Field<Bitmap>(form, "imagePanel" + n);
				int y = At(form, Red).Y - TestApp.View(form).DrawXY.Y;
				return Enumerable.Range(0, panel.Width).Select(x => panel.GetPixel(x, y)).ToArray();
			};
			Color[] before = row(1), after = row(2);
			Control<NumericUpDown>(form, "sharpnessUpDown").Value = 7;
			Assert.Equal(7, ImageDataModel.Instanse.Sharpness);
			TestApp.Pump(() => !row(2).SequenceEqual(after), 10000);
			// both panels developed again: the before image keeps the image's own sharpness
			Ui.Click(form, "100 %");
			Ui.Shows(form, 1, Size * 3 / 2, Size / 2, Blocks[Green]);
			Ui.Click(form, "Fit");
			TestApp.Pump(() => row(1).SequenceEqual(before), 10000);
		}

		[Fact]
		public void WarningsFlashOverTheAfterImageAndExcludeEachOther()
		{
			ViewController view = TestApp.View(form);
			NavigatorForm navigator = TestApp.Field<MainController>(view, "mainController").Navigator;
			CheckBox yWarning = TestApp.Field<CheckBox>(navigator, "warningCheck"), influence = Control<CheckBox>(form, "influenceCheck");
			Properties.Settings settings = Properties.Settings.Default;
			bool wasY = settings.WarningRadioButtonIsY;
			int yMax = settings.Y_MaxValue;
			try
			{
				Control<BitmapToggleButton>(form, "pickButton").PerformClick();
				Pick(form, Red, false);
				TestApp.Settle();
				TestApp.Field<RadioButton>(navigator, "yButton").Checked = true;
				TestApp.Field<NumericUpDown>(navigator, "yMaxUpDown").Value = 127;
				yWarning.Checked = true;
				Color[] shown = Flash("Y_RGB");
				Assert.Equal(Color.FromArgb(255, 0, 0), shown[Grey]);	// Y 128
				AssertNear(Blocks[Green], shown[Green]);	// Y 124

				influence.Checked = true;
				Assert.False(yWarning.Checked);
				shown = Flash("Influence");	// the selected red's range 330..30 holds red, orange and grey
				Assert.Equal(new[] { Blocks[Red], Color.FromArgb(110, 110, 110), Color.FromArgb(130, 130, 130), Blocks[Grey], Blocks[Orange] }, shown);

				yWarning.Checked = true;
				Assert.False(influence.Checked);
				yWarning.Checked = false;	// off: the plain image, and the timer no longer flashes
				view.OnTimer();
				Assert.Equal("Non", TestApp.Field<object>(view, "warningMode").ToString());
				Assert.Equal(Blocks, Panel(form));
			}
			finally
			{
				settings.WarningRadioButtonIsY = wasY;
				settings.Y_MaxValue = yMax;
			}
		}

		// the overlay, after OnTimer calls; the next call shows the plain image
		Color[] Flash(string mode)
		{
			ViewController view = TestApp.View(form);
			for (int i = 0; i < 2 && TestApp.Field<object>(view, "warningMode").ToString() != mode; i++)
				view.OnTimer();
			Assert.Equal(mode, TestApp.Field<object>(view, "warningMode").ToString());
			Color[] shown = Panel(form);
			view.OnTimer();
			Assert.Equal(Blocks, Panel(form));
			return shown;
		}
	}
}
