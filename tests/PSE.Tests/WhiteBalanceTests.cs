/*
 * Drives the white balance and exposure dialog through the main form's menu, changes its combo
 * box, numeric fields and buttons, then polls the drawn panels until the expected colour shift
 * shows. Each test runs inside With, which starts the form, opens a two-block image, opens the
 * dialog and passes the form, its view and the dialog to the test body. The finally block restores
 * the colour temperature on the shared ImageDataModel singleton and closes the form even when an
 * assertion throws. Wait scales image coordinates by the view's current magnification, so the
 * checks hold at whatever zoom the view chooses.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PSE.Tests
{
	// The white balance and digital exposure dialog with Form1, its ViewController and the stand-in engine.
	public class WhiteBalanceTests
	{
		/// <summary>
		/// Unequal channels make the second block clearly off-grey, so a click white balance on it
		/// has a visible effect to check.
		/// </summary>
		static readonly Color Tint = Color.FromArgb(150, 125, 100);
		const string Menu = "White balance and exposure";

		// 400 x 200: grey and tinted grey blocks; the dialog is open over it
		static void With(Action<Form1, ViewController, WB_DigitalExposure> test)
		{
			Form1 form = TestApp.Start();
			try
			{
				TestApp.Open(form, TestApp.MakeImage("wb.png", 200, Ui.Grey, Tint));
				ViewController view = TestApp.View(form);
				Ui.Click(form, Menu);
				test(form, view, TestApp.Field<WB_DigitalExposure>(view, "wb_DigitalExposuerDlg"));
			}
			finally
			{
				// The model is a singleton shared by every test, so a temperature typed in the
				// dialog would otherwise carry into later tests.
				ImageDataModel.Instanse.whiteBalanceColorTemp = 5200;
				TestApp.Close(form);
			}
		}

		// pixel (x, y) of the displayed image, in panel n's bitmap
		static Color Wait(Form1 form, int n, int x, int y, Func<Color, bool> ok, string what) =>
			Ui.Wait(form, n, () => new Point((int)(x * TestApp.View(form).Magnification), (int)(y * TestApp.View(form).Magnification)), ok, what);

		/// <summary>
		/// Neutral allows a channel spread of at most 4: (120, 122, 118) passes, while Tint (150,
		/// 125, 100) has a spread of 50 and fails.
		/// </summary>
		static bool Neutral(Color c) => Math.Max(c.R, Math.Max(c.G, c.B)) - Math.Min(c.R, Math.Min(c.G, c.B)) <= 4;

		static void Press(Form dialog, string text) => dialog.Controls.OfType<Button>().First(b => b.Text == text).PerformClick();

		[Fact]
		public void DialogShowsTheBeforeImageAloneAndItsEditsReachBothPanels() => With((form, view, dlg) =>
		{
			PictureBox before = TestApp.Field<PictureBox>(form, "panelBefore"), after = TestApp.Field<PictureBox>(form, "panelAfter");
			Assert.True(dlg.Visible && Ui.Item(form, Menu).Checked && before.Visible);
			Assert.False(view.ToolPalletWindow.Visible || after.Visible);
			Assert.Equal(before.Size, view.WindowSize);
			// Pumps messages for up to ten seconds until panel 1's bitmap has been redrawn at the
			// before panel's width.
			TestApp.Pump(() => Ui.Panel(form, 1).Width == before.Width, 10000);
			ComboBox wb = TestApp.Field<ComboBox>(dlg, "whiteBalanceCombo");
			// The combo index and the stored WhiteBalance value differ: index 5 stores 3.
			wb.SelectedIndex = 5;
			Assert.Equal(3, ImageDataModel.Instanse.WhiteBalance);	// tungsten
			Wait(form, 1, 100, 100, c => c.B > c.R + 30, "tungsten turns grey bluer");
			wb.SelectedIndex = 8;
			TestApp.Field<NumericUpDown>(dlg, "colorTempUpDown").Value = 9000;
			// The warm colour is kept as the reference, because resetting exposure must come back
			// to it within 2 per channel.
			Color warm = Wait(form, 1, 100, 100, c => c.R > c.B + 20, "9000 K turns grey warmer");
			TestApp.Field<NumericUpDown>(dlg, "exposureUpDown").Value = 1;
			Wait(form, 1, 100, 100, c => c.G > 165, "+1 EV brightens");
			Press(dlg, "Reset exposure");
			Wait(form, 1, 100, 100, c => TestApp.Near(c, warm, 2), "reset exposure");
			dlg.Close();
			// Closing the dialog must bring back the tool palette and the after panel and uncheck
			// the menu item.
			Assert.True(view.ToolPalletWindow.Visible && before.Visible && after.Visible && !dlg.Visible && !Ui.Item(form, Menu).Checked);
			Wait(form, 2, 100, 100, c => TestApp.Near(c, warm, 3), "after image with the edit");
			TestApp.Pump(() => Ui.Panel(form, 1).Width == Ui.Panel(form, 2).Width, 10000);
		});

		[Fact]
		public void ClickedBlockTurnsNeutralAlsoOnATurnedImageUntilARightClick() => With((form, view, dlg) =>
		{
			// Maps image coordinates to form coordinates by scaling by the magnification and
			// offsetting by the view's DrawXY origin.
			Func<int, int, Point> at = (x, y) => new Point(view.DrawXY.X + (int)(x * view.Magnification), view.DrawXY.Y + (int)(y * view.Magnification));
			BitmapToggleButton toggle = TestApp.Field<BitmapToggleButton>(dlg, "clickWBButton");
			toggle.PerformClick();
			Assert.True(ImageDataModel.Instanse.FClickWB);
			Ui.Mouse(form, "MouseClick", MouseButtons.Left, at(300, 100), "panelBefore");
			Color neutral = Wait(form, 1, 300, 100, Neutral, "clicked block neutral");
			// a later change in the dialog keeps the click white balance
			TestApp.Field<NumericUpDown>(dlg, "exposureUpDown").Value = 0.5m;
			// Click white balance is stored as WhiteBalance -1, and a later exposure change must
			// not replace it.
			Assert.Equal(-1, ImageDataModel.Instanse.WhiteBalance);
			Wait(form, 1, 300, 100, c => Neutral(c) && c.G > neutral.G + 10, "click white balance half a stop brighter");
			Press(dlg, "Reset exposure");
			Press(dlg, "Reset white balance");
			Wait(form, 1, 300, 100, c => TestApp.Near(c, Tint, 4), "shot settings again");
			// turned left the tinted block is on top; the click is mapped back to the stored image
			Ui.Click(form, "Rotate left");
			Ui.Mouse(form, "MouseClick", MouseButtons.Left, at(100, 100), "panelBefore");
			Point stored = ImageDataModel.Instanse.ClickWBPoint;
			// The tolerance of 2 absorbs rounding when the displayed point is divided back by the
			// magnification and unrotated.
			Assert.True(Math.Abs(stored.X - 300) <= 2 && Math.Abs(stored.Y - 100) <= 2, stored.ToString());
			Wait(form, 1, 100, 100, Neutral, "clicked block neutral when turned");
			Ui.Mouse(form, "MouseClick", MouseButtons.Right, at(100, 300), "panelBefore");
			Assert.False(ImageDataModel.Instanse.FClickWB || toggle.Checked);
			Ui.Mouse(form, "MouseClick", MouseButtons.Left, at(100, 300), "panelBefore");
			Assert.Equal(stored, ImageDataModel.Instanse.ClickWBPoint);
		});

		[Fact]
		public void MenuItemAndPaletteItemAlsoCloseTheDialog() => With((form, view, dlg) =>
		{
			// Both the menu item and the tool palette item must close the dialog, clear
			// FBeforeEdit and restore the after panel; the menu then reopens it for the next
			// round.
			foreach (string item in new[] { Menu, "Tool palette" })
			{
				Ui.Click(form, item);
				Assert.False(dlg.Visible || Ui.Item(form, Menu).Checked || ImageDataModel.Instanse.FBeforeEdit);
				Assert.True(view.ToolPalletWindow.Visible && TestApp.Field<PictureBox>(form, "panelAfter").Visible);
				Ui.Click(form, Menu);
				Assert.True(dlg.Visible && !view.ToolPalletWindow.Visible);
			}
		});
	}
}
