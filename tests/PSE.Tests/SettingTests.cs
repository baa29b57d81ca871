/*
 * Works the modal Setting dialog that ViewController.ChangeColorSpaceFromView opens, using a
 * WinForms timer that acts once the dialog is visible while the test thread waits inside the modal
 * call. The tests then check ImageDataModel, the saved settings, the status bar, the after panel
 * and the dialog's own flags. Dispose puts the colour space, monitor flags and saved settings back
 * to sRGB for the next test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PSE.Properties;
using Xunit;

namespace PSE.Tests
{
	/// <summary>
	/// File > Settings: the Setting dialog as ViewController opens it and what its answers change.
	/// </summary>
	public class SettingTests : IDisposable
	{
		public void Dispose()
		{
			ImageDataModel.Instanse.ColorSpace = 1u;
			ImageDataModel.Instanse.FMonitorProfileIsSRGB = true;
			Settings.Default.WorkColorSpaceIsSRGB = 1u;
			Settings.Default.OutputProfileIsSRGB = true;
			Settings.Default.MonitorProfileName = "";
		}

		static IEnumerable<Control> All(Control c)
		{
			// Depth-first: each control comes before its children, down to any depth.
			return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));
		}

		static T Find<T>(Form dialog, string text) where T : Control
		{
			// First throws if no control of that type has this text.
			return All(dialog).OfType<T>().First(c => c.Text == text);
		}

		static Setting Dialog(Form1 form)
		{
			return TestApp.Field<Setting>(TestApp.View(form), "settingDlg");
		}

		// File > Settings (modal); once the dialog is up, the timer does what the user does in it
		static void InSettings(Form1 form, Action<Setting> user)
		{
			int ticks = 0;
			using (Timer timer = new Timer { Interval = 50 })
			{
				timer.Tick += (s, e) =>
				{
					Setting dialog = Application.OpenForms.OfType<Setting>().FirstOrDefault(f => f.Visible);
					// Only ticks with the dialog visible are counted, so the action runs on the
					// second such tick, at least one interval after the dialog appeared.
					if (dialog != null && ++ticks == 2)
					{
						timer.Stop();
						user(dialog);
					}
				};
				timer.Start();
				// Blocks in the modal dialog until the action closes it. The timer is disposed
				// only after that.
				TestApp.View(form).ChangeColorSpaceFromView();
			}
		}

		static void Close(Form1 form)
		{
			// Clears the unsaved-style flag so closing the window asks nothing.
			ImageDataModel.Instanse.FCheckPSFileSave = false;
			TestApp.Close(form);
		}

		[Fact]
		public void AdobeRgbChosenInTheDialogReachesTheStatusAndTheAfterImage()
		{
			Form1 form = TestApp.Start();
			try
			{
				TestApp.Open(form, TestApp.MakeImage("setting.png", 40, Color.FromArgb(100, 150, 50)));
				TestApp.Settle();
				int raised = 0;
				EventHandler count = (s, e) => raised++;
				Setting setting = Dialog(form);
				// A single counter shared by all three events, so the later assertions show that
				// exactly one of them fired.
				setting.ChangeWorkColorSpace += count;
				setting.ChangeOutputProfileName += count;
				setting.SelectedOutputProfileSRGB += count;
				// Kept so the wait can notice when a new after-image replaces it.
				Bitmap shown = TestApp.Field<Bitmap>(form, "imagePanel2");

				InSettings(form, d => { Find<RadioButton>(d, "Adobe RGB").Checked = true; Find<Button>(d, "OK").PerformClick(); });
				Assert.Equal(2u, ImageDataModel.Instanse.ColorSpace);
				Assert.Equal(1, raised);
				Assert.Equal("Adobe RGB", TestApp.Field<ToolStripStatusLabel>(form, "colorSpaceLabel").Text);
				// A changed colour space produces a new after bitmap, which can take a while to
				// arrive.
				TestApp.Pump(() => TestApp.Field<Bitmap>(form, "imagePanel2") != shown, 20000);
				TestApp.Settle();
				Bitmap after = TestApp.Field<Bitmap>(form, "imagePanel2");
				Color c = after.GetPixel(after.Width / 2, after.Height / 2);
				Assert.True(Math.Abs(c.R - 66) <= 2 && Math.Abs(c.G - 151) <= 2 && Math.Abs(c.B - 33) <= 2, "Adobe RGB green shown on the sRGB monitor: " + c);

				// Cancel must leave the colour space at Adobe RGB, and OK with nothing changed
				// must raise no event. The count stays at 1.
				InSettings(form, d => { Find<RadioButton>(d, "sRGB").Checked = true; Find<Button>(d, "Cancel").PerformClick(); });
				InSettings(form, d => Find<Button>(d, "OK").PerformClick());
				Assert.Equal(1, raised);
				Assert.Equal(2u, ImageDataModel.Instanse.ColorSpace);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void MissingMonitorProfileFallsBackToSrgb()
		{
			string missing = Path.Combine(TestApp.Dir, "missing.icc");
			Form1 form = TestApp.Start();
			try
			{
				InSettings(form, d =>
				{
					Find<RadioButton>(d, "Profile file").Checked = true;
					// The dialog is expected to have exactly one text box, the profile path.
					All(d).OfType<TextBox>().Single().Text = missing;
					Find<Button>(d, "OK").PerformClick();
				});
				// The path is kept as the name, but with the file missing both the dialog and the
				// model fall back to sRGB.
				Assert.True(Dialog(form).FMonitorProfileIsSRGB);
				Assert.True(ImageDataModel.Instanse.FMonitorProfileIsSRGB);
				Assert.Equal(missing, ImageDataModel.Instanse.MonitorProfileName);
			}
			finally
			{
				Close(form);
			}

			// saved as a profile file that is gone by the next start
			Settings.Default.OutputProfileIsSRGB = false;
			// The next window starts while the missing path from the first part is still in place,
			// so both start-up paths must fall back too.
			form = TestApp.Start();
			try
			{
				Assert.True(Dialog(form).FMonitorProfileIsSRGB, "the dialog");
				Assert.True(ImageDataModel.Instanse.FMonitorProfileIsSRGB, "the display (MakeDisplayManageObject)");
			}
			finally
			{
				Close(form);
			}
		}
	}
}
