/*
 * Saves and reopens style files through the ToolPallet, and checks the question when another image
 * is opened, the quit prompt and File > Restore last session. Each test gets a new window on
 * style-a.png from ColorEditTests.Start, whose helpers and colour indices are imported statically.
 * Dispose writes back the six settings that SavePSFile records, so a saved session cannot reach
 * other tests. Message boxes are answered through TestApp.AnswerMessageBoxes, and their joined
 * texts are checked against the program's message resources.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static PSE.Tests.ColorEditTests;
using Msg = PSE.Properties.PSE;

namespace PSE.Tests
{
	/// <summary>
	/// Style files (.pf3 / .pf2) saved and opened through the tool palette, the quit prompt and "restore last session".
	/// </summary>
	public class StyleFileTests : IDisposable
	{
		// what SavePSFile records for "restore last session"
		static readonly string[] Recorded = { "RawFilename", "PF2Filename", "WhiteBalance", "ColorTemp", "WhiteBalanceClickPoint", "DigitalExposure" };
		/// <summary>
		/// Field initialisers run in order, so the settings are captured before the window below is
		/// started.
		/// </summary>
		readonly object[] recorded = Recorded.Select(n => Properties.Settings.Default[n]).ToArray();
		/// <summary>
		/// xUnit builds a new instance for each test, so every test has its own window.
		/// </summary>
		Form1 form = Start("style-a.png");

		public void Dispose()
		{
			for (int i = 0; i < Recorded.Length; i++)
				Properties.Settings.Default[Recorded[i]] = recorded[i];
			ImageDataModel.Instanse.FCheckPSFileSave = false;
			ImageDataModel.Instanse.Contrast = 0;
			// The quit test disposes the window itself, and the restore test replaces it, so only
			// a window still open is closed.
			if (!form.IsDisposed)
				TestApp.Close(form);
		}

		ToolPallet Pallet { get { return TestApp.View(form).ToolPalletWindow; } }
		string Caption { get { return TestApp.Field<MainController>(TestApp.View(form), "mainController").Caption; } }

		// the texts of the message boxes that come up, answered
		static string Answer(Action action, DialogResult answer)
		{
			// An empty string means no message box came up.
			return string.Join("\n", TestApp.AnswerMessageBoxes(action, answer));
		}

		void AssertAfter(Color[] expected, int skip = -1)
		{
			// A block passes when each channel is within 2 of the expected colour. Index skip is
			// ignored, and −1 checks every block.
			Func<Color[], bool> same = shown => shown.Select((c, b) => b == skip || TestApp.Near(expected[b], c, 2)).All(x => x);
			// After waits with the same check. The assertion repeats it so a mismatch reports both
			// colour lists.
			Color[] after = After(form, same);
			Assert.True(same(after), "expected " + string.Join(" ", expected) + ", got " + string.Join(" ", after));
		}

		[Theory]
		[InlineData(".pf3")]
		[InlineData(".pf2")]
		public void SavedStyleOpensWithTheSameColoursValuesAndImage(string extension)
		{
			NumericUpDown[] values = Control<NumericUpDown[]>(form, "colorUpDown");
			Control<BitmapToggleButton>(form, "pickButton").PerformClick();
			Pick(form, Red, true);
			values[9].Value = 40;
			Pick(form, Green, true);
			values[11].Value = -20;
			Control<NumericUpDown>(form, "contrastUpDown").Value = 2;
			Control<ComboBox>(form, "defColorCombo").SelectedIndex = 4;	// Blue
			Control<NumericUpDown[]>(form, "defColorUpDown")[1].Value = -50;
			// The test waits until blue's desaturation has reached the panel, so the recorded
			// colours include every edit.
			Color[] edited = After(form, shown => shown[Blue].GetSaturation() < 0.6);
			// Selects the first entry, so the value boxes read next show its values.
			Control<CheckedListBox>(form, "colorList").SelectedIndex = 0;
			string[] items = Items(form);
			decimal[] saved = values.Select(v => v.Value).ToArray();
			string file = Path.Combine(TestApp.Dir, "blocks" + extension);
			// A successful save returns true and clears the unsaved flag.
			Assert.True(Pallet.SavePSFile(file, "Blocks", "Tester"));
			Assert.False(ImageDataModel.Instanse.FCheckPSFileSave);

			string image = TestApp.MakeImage("style-b.png", ColorEditTests.Size, Blocks);
			// The unsaved question comes up even though the style was saved, and Yes lets the new
			// image replace the old one.
			Assert.Contains(Msg.STR_MESSAGE_11, Answer(() => TestApp.View(form).DragCR2File(image), DialogResult.Yes));
			TestApp.Settle();
			Assert.Equal(0, Control<NumericUpDown>(form, "contrastUpDown").Value);	// a new image starts from its own style
			// A value different from the saved −50, so the pf2 case shows that opening resets it
			// to 0.
			Control<NumericUpDown[]>(form, "defColorUpDown")[1].Value = -20;
			Delete(form);
			Delete(form);
			Assert.Empty(Items(form));

			Pallet.OpenPSFile(file);
			Assert.Equal(items, Items(form));
			Assert.Equal(saved, Control<NumericUpDown[]>(form, "colorUpDown").Select(v => v.Value));
			Assert.Equal(2, Control<NumericUpDown>(form, "contrastUpDown").Value);
			Control<ComboBox>(form, "defColorCombo").SelectedIndex = 4;
			Assert.Equal(extension == ".pf3" ? -50 : 0, Control<NumericUpDown[]>(form, "defColorUpDown")[1].Value);	// pf2 holds no defined hues
			Assert.Equal("Blocks", Caption);
			// For pf2 the blue block is not compared, because its defined-hue change was not
			// saved.
			AssertAfter(edited, extension == ".pf3" ? -1 : Blue);
		}

		[Theory]
		[InlineData("caption", Msg.STR_MESSAGE_2)]	// a caption of 40 characters, edited by hand
		[InlineData("text", Msg.STR_MESSAGE_8)]	// not a style file
		[InlineData("cut", Msg.STR_MESSAGE_8)]	// a key missing after the values it would set
		public void DamagedStyleFileIsRefusedAndChangesNothing(string damage, string message)
		{
			Control<NumericUpDown>(form, "contrastUpDown").Value = 2;
			// One colour entry is saved with the style, so a refused open can be seen to leave the
			// emptied list alone.
			Pallet.AddAdjustmentColor(1, 0, 0, 255);
			string file = Path.Combine(TestApp.Dir, damage + ".pf3");
			Assert.True(Pallet.SavePSFile(file, "Short", ""));
			string[] lines = File.ReadAllLines(file);
			// Three kinds of damage: the whole text replaced, every "Threshold=" line removed, or
			// a 40-character caption.
			File.WriteAllLines(file, damage == "text" ? new[] { "not a style file" } : damage == "cut" ? lines.Where(l => !l.StartsWith("Threshold="))
				: lines.Select(l => l.StartsWith("Caption=") ? "Caption=" + new string('x', 40) : l));
			// After saving, contrast moves to −1 and the entry is deleted. A refused open must
			// keep both, so neither −1 nor the empty list may change.
			Control<NumericUpDown>(form, "contrastUpDown").Value = -1;
			Delete(form);

			Assert.Contains(message, Answer(() => Pallet.OpenPSFile(file), DialogResult.OK));
			Assert.Equal(-1, ImageDataModel.Instanse.Contrast);
			Assert.Equal(-1, Control<NumericUpDown>(form, "contrastUpDown").Value);
			Assert.Empty(Items(form));
			// The caption stays the one from the save, not the damaged file's.
			Assert.Equal("Short", Caption);
			// The edits made after saving still count as unsaved.
			Assert.True(ImageDataModel.Instanse.FCheckPSFileSave);
		}

		[Fact]
		public void QuittingWithUnsavedEditsAsksAndCancelKeepsTheProgramOpen()
		{
			Control<NumericUpDown>(form, "contrastUpDown").Value = 1;
			// The contrast edit makes closing ask. Cancel keeps the window and the colour-table
			// loop running.
			Assert.Contains(Msg.STR_MESSAGE_9, Answer(() => form.Close(), DialogResult.Cancel));
			TestApp.Settle(300);
			Assert.False(form.IsDisposed);
			Assert.True(MLibComunicator.Instanse.FThreadLoop);
			// No quits without saving.
			Assert.Contains(Msg.STR_MESSAGE_9, Answer(() => TestApp.Close(form), DialogResult.No));
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void RestoreLastSessionReopensTheSavedImageStyleWhiteBalanceAndExposure()
		{
			// style-a.png, the image the session records.
			string image = ImageDataModel.Instanse.Filename;
			ViewController view = TestApp.View(form);
			view.WB_DigitalExposureMenu();
			WB_DigitalExposure wb = TestApp.Field<WB_DigitalExposure>(view, "wb_DigitalExposuerDlg");
			// Index 8 in the combo is read back later as WhiteBalance 9.
			TestApp.Field<ComboBox>(wb, "whiteBalanceCombo").SelectedIndex = 8;	// colour temperature
			TestApp.Field<NumericUpDown>(wb, "colorTempUpDown").Value = 7000;
			TestApp.Field<NumericUpDown>(wb, "exposureUpDown").Value = 0.5m;
			// The second call closes the dialog opened by the first.
			view.WB_DigitalExposureMenu();
			Control<BitmapToggleButton>(form, "pickButton").PerformClick();
			Pick(form, Red, true);
			Control<NumericUpDown[]>(form, "colorUpDown")[9].Value = 40;
			Color[] edited = After(form, shown => shown[Red].GetHue() > 20);
			string[] items = Items(form);
			Assert.True(Pallet.SavePSFile(Path.Combine(TestApp.Dir, "last.pf3"), "Last", ""));
			Assert.Empty(Answer(() => TestApp.Close(form), DialogResult.Yes));	// saved: quitting asks nothing

			// The window is replaced so Dispose closes this one.
			form = Start("style-c.png");
			ToolStripMenuItem restore = ((ToolStripMenuItem)form.MainMenuStrip.Items[0]).DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Restore last session");
			// Yes to STR_MESSAGE_4 runs the restore.
			Assert.Contains(Msg.STR_MESSAGE_4, Answer(restore.PerformClick, DialogResult.Yes));
			ImageDataModel model = ImageDataModel.Instanse;
			// File name, white balance, colour temperature and exposure all come back from the
			// saved session.
			Assert.Equal(new object[] { image, 9, 7000, 0.5 }, new object[] { model.Filename, model.WhiteBalance, model.WhiteBalanceColorTemp, model.DigitalExposure });
			wb = TestApp.Field<WB_DigitalExposure>(TestApp.View(form), "wb_DigitalExposuerDlg");
			Assert.Equal(new object[] { 9, 7000, 0.5 }, new object[] { wb.WhiteBalance, wb.ColorTemp, wb.DigitalExposure });
			Assert.Equal(items, Items(form));
			AssertAfter(edited);

			string broken = Path.Combine(TestApp.Dir, "broken.png");	// the saved image no longer opens: nothing else is restored
			File.WriteAllText(broken, "not an image");
			Properties.Settings.Default.RawFilename = broken;
			Properties.Settings.Default.WhiteBalance = 1;
			bool restored = true;
			// A file that cannot be read makes the restore return false after STR_ERR_MESSAGE2.
			Assert.Contains(Msg.STR_ERR_MESSAGE2, Answer(() => restored = TestApp.View(form).RoleBackApplicationSetting(), DialogResult.Yes));
			Assert.False(restored);
			// The model keeps the values restored above. The white balance of 1 just written is
			// not applied.
			Assert.Equal(new object[] { image, 9 }, new object[] { model.Filename, model.WhiteBalance });
		}
	}
}
