/*
 * Checks the 3000-entry colour table that MLibComunicator.CreateProfile builds from the picked and
 * defined colours in PartialDataModel and from the contrast, saturation and tone in
 * ImageDataModel. Apply samples the table trilinearly as a grid of 10 nodes per axis, and Hsl and
 * HueShift turn the result into hue, saturation and lightness so each test can compare a colour
 * before and after. The three models are process-wide singletons, so the constructor and Dispose
 * both reset them. One test drives the request queue and the Run loop on its own thread, and the
 * last one checks the files DebugOutput writes beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MLibCSWrapper;
using Xunit;
using HMode = PSE.PartialDataModel.ColorMode_HSL;

namespace PSE.Tests
{
	/// <summary>
	/// The colour table: MLibComunicator (request queue, thread), Utility's curves, MLib's grid, DebugOutput's files.
	/// </summary>
	public class ColorTableTests : IDisposable
	{
		/// <summary>
		/// Shared instances: anything a test sets here is still set in the next test unless Dispose
		/// clears it.
		/// </summary>
		readonly MLibComunicator mlib = MLibComunicator.Instanse;
		readonly PartialDataModel parts = PartialDataModel.Instanse;
		readonly ImageDataModel image = ImageDataModel.Instanse;
		static readonly Color Orange = Color.FromArgb(200, 130, 60), Red = Color.FromArgb(200, 90, 60);

		public ColorTableTests()
		{
			// Dispose is called first as well, so a test starts with no picked colours and zero
			// adjustments even if an earlier test or window left some behind.
			Dispose();
		}

		public void Dispose()
		{
			parts.DeleteAllData();
			image.ColorSpace = 1u;
			image.Contrast = image.ColorSaturation = image.ColorTone = 0;
			// Clears the unsaved-style flag that the edits may have set, so a later window close
			// is not met by the save question.
			image.FCheckPSFileSave = false;
		}

		// what the 10-grid table does to a colour: trilinear between its nodes, 0..1
		double[] Apply(Color c)
		{
			double[] p = { c.R / 255.0, c.G / 255.0, c.B / 255.0 }, f = new double[3], v = new double[3];
			int[] i0 = new int[3];
			for (int k = 0; k < 3; k++)
			{
				// A channel value of 200 gives 200/255 × 9 = 7.06, so i0 = 7 and f = 0.06.
				// Math.Min turns 255 (exactly 9) into 8 with f = 1, so the upper node i0 + 1 never
				// passes node 9.
				i0[k] = Math.Min((int)(p[k] * 9), 8);
				f[k] = p[k] * 9 - i0[k];
			}
			for (int ch = 0; ch < 3; ch++)
				for (int n = 0; n < 8; n++)
				{
					// Bit 2 of n selects the upper red node, bit 1 the upper green node and bit 0
					// the upper blue node. For example, n = 5 is corner {1, 0, 1}.
					int[] d = { n >> 2 & 1, n >> 1 & 1, n & 1 };
					double w = 1;
					// The weight is f on an upper node and 1 − f on a lower one. The eight corner
					// weights sum to 1.
					for (int k = 0; k < 3; k++) w *= d[k] == 1 ? f[k] : 1 - f[k];
					// Lucky holds one block of 1000 entries per channel, indexed red node × 100 +
					// green node × 10 + blue node. Dividing by 65535 scales each entry to 0..1.
					v[ch] += w * mlib.Lucky[ch * 1000 + ((i0[0] + d[0]) * 10 + i0[1] + d[1]) * 10 + i0[2] + d[2]] / 65535.0;
				}
			return v;
		}

		// hue (degrees), saturation, lightness (0..1)
		static double[] Hsl(double[] c)
		{
			double max = Math.Max(c[0], Math.Max(c[1], c[2])), min = Math.Min(c[0], Math.Min(c[1], c[2])), d = max - min, l = (max + min) / 2;
			// For Orange (200, 130, 60) red is largest, d = 0.549 and (g − b) / d = 0.5, so 60 ×
			// 6.5 = 390 % 360 = 30. The +6 and % 360 keep hues with red largest non-negative.
			double h = d == 0 ? 0 : max == c[0] ? 60 * ((c[1] - c[2]) / d + 6) % 360 : max == c[1] ? 60 * ((c[2] - c[0]) / d + 2) : 60 * ((c[0] - c[1]) / d + 4);
			// A grey (d = 0) gets hue 0 and saturation 0, which avoids dividing by zero.
			return new[] { h, d == 0 ? 0 : d / (1 - Math.Abs(2 * l - 1)), l };
		}

		static double[] Hsl(Color c)
		{
			return Hsl(new[] { c.R / 255.0, c.G / 255.0, c.B / 255.0 });
		}

		double HueShift(Color c)
		{
			// Adding 540 before % 360 and subtracting 180 wraps the difference into −180..180. A
			// hue moving from 350 to 10 gives (10 − 350 + 540) % 360 − 180 = 20, not −340.
			return (Hsl(Apply(c))[0] - Hsl(c)[0] + 540) % 360 - 180;
		}

		void Unchanged(Color c)
		{
			double[] v = Apply(c);
			// The three channel errors are summed on the 0..255 scale, so the colour must come
			// back within one level in total.
			Assert.True(Math.Abs(v[0] * 255 - c.R) + Math.Abs(v[1] * 255 - c.G) + Math.Abs(v[2] * 255 - c.B) < 1, c + " changed");
		}

		static void Near(double expected, double actual, double tolerance, string what)
		{
			Assert.True(Math.Abs(expected - actual) <= tolerance, what + ": expected " + expected.ToString("0.###") + ", got " + actual.ToString("0.###"));
		}

		[Fact]
		public void UntouchedTableIsTheIdentity()
		{
			mlib.CreateProfile();
			for (int i = 0; i < 3000; i++)
			{
				// Entry i lies in channel block i / 1000, and that channel's node is the matching
				// decimal digit of i. For i = 1234 the channel is green and the green digit is 3,
				// so the test expects 3 × 65535 / 9 = 21845.
				int node = new[] { i / 100 % 10, i / 10 % 10, i % 10 }[i / 1000];
				Near(node * 65535 / 9.0, mlib.Lucky[i], 1, "entry " + i);
			}
		}

		[Fact]
		public void PickedColourTurnsItsHueAndTheFirstCheckedEntryWins()
		{
			// Two entries for the same colour with opposite hue turns, so the result shows which
			// entry is applied.
			parts.AddColorData(Red);
			parts.SetHSLData(HMode.kColorMode_ReviseHSL_Hue, 30);
			parts.AddColorData(Red);
			parts.SetHSLData(HMode.kColorMode_ReviseHSL_Hue, -30);
			mlib.CreateProfile();
			// With both entries checked the first one's +30 is expected, with 5 degrees of slack
			// for the grid's interpolation.
			Near(30, HueShift(Red), 5, "first entry");
			Unchanged(Color.Blue);
			// Unchecking entry 0 leaves only the second entry's −30 to apply.
			parts.SelectedIndex = 0;
			parts.Checked = false;
			mlib.CreateProfile();
			Near(-30, HueShift(Red), 5, "first unchecked");
			parts.SelectedIndex = 1;
			parts.Checked = false;
			mlib.CreateProfile();
			// With both entries unchecked, red goes back through the identity.
			Unchanged(Red);
		}

		[Fact]
		public void ContrastSteepensTheToneCurve()
		{
			image.Contrast = 4;
			mlib.CreateProfile();
			// 64/255 is about 0.25, so the steeper curve must pull it below 0.2. At 191 the curve
			// must push it above 0.8.
			Assert.True(Apply(Color.FromArgb(64, 64, 64))[0] < 0.2, "dark grey gets darker: " + Apply(Color.FromArgb(64, 64, 64))[0]);
			Assert.True(Apply(Color.FromArgb(191, 191, 191))[0] > 0.8, "light grey gets lighter: " + Apply(Color.FromArgb(191, 191, 191))[0]);
			// Mid grey stays at 0.5 within 0.01 because it lies where the curve pivots.
			Near(0.5, Apply(Color.FromArgb(128, 128, 128))[1], 0.01, "mid grey");
		}

		// saturation 10 % a step; tone 2 degrees a step, + towards yellow (Utility.MakeGammaTable)
		[Theory]
		[InlineData(4, 0)]
		[InlineData(-4, 0)]
		[InlineData(0, 4)]
		[InlineData(0, -4)]
		public void SaturationAndToneMoveAMidColour(int saturation, int tone)
		{
			image.ColorSaturation = saturation;
			image.ColorTone = tone;
			mlib.CreateProfile();
			// Saturation 4 scales orange's saturation (about 0.56) by 1.4 to about 0.78, and −4
			// scales it by 0.6 to about 0.34.
			Near(Hsl(Orange)[1] * (1 + 0.1 * saturation), Hsl(Apply(Orange))[1], 0.02, "saturation");
			// Tone 4 is expected to turn orange by 8 degrees and −4 by −8 degrees.
			Near(2 * tone, HueShift(Orange), 1.5, "hue shift of orange (hue 30)");
		}

		[Fact]
		public void DefinedBlueAdjustmentDesaturatesBlueOnly()
		{
			// Defined colour index 4 is blue, as the style file test's combo comment also shows.
			parts.SelectedIndexDefColor = 4;
			parts.SetHSLDataForDefColor(PartialDataModel.ColorMode.kColorMode_ReviseHSL, 0, -50, 0);
			mlib.CreateProfile();
			// Pure blue starts at saturation 1, so −50 is expected to give 0.5.
			Near(0.5, Hsl(Apply(Color.Blue))[1], 0.02, "blue");
			// Violet (128, 0, 255) has hue 270, between blue (240) and magenta (300). There it
			// gets only part of the change, so its saturation falls from 1 to about 0.75.
			Near(0.75, Hsl(Apply(Color.FromArgb(128, 0, 255)))[1], 0.03, "violet, at the smooth edge");
			// Cyan and red lie outside blue's range and must pass through unchanged.
			Unchanged(Color.Cyan);
			Unchanged(Color.Red);
		}

		[Fact]
		public void WaitingRequestsMergeAndTheThreadComputesThem()
		{
			// Each completed calculation adds the fAllGenzo flag it reports. The lock is needed
			// because the event is raised on the Run thread.
			List<bool> events = new List<bool>();
			MLibComunicator.TerminateCalcLuckyEventHandler handler = (s, fAllGenzo) => { lock (events) events.Add(fAllGenzo); };
			Func<int> count = () => { lock (events) return events.Count; };
			Thread.Sleep(200);	// a Run loop a closed window left ends
			mlib.TerminateCalcLucky += handler;
			// Run keeps looping while FThreadLoop is true. The finally block clears it so the
			// thread can end.
			mlib.FThreadLoop = true;
			Thread thread = new Thread(mlib.Run);
			try
			{
				// The first request is queued from another thread, and both requests wait in the
				// queue because the Run thread has not started yet.
				Thread other = new Thread(() => mlib.EnQueue(new LuckyQue { FAllGenzo = true }));
				other.Start();
				other.Join();
				// The saturation is changed after the first request but before anything is
				// computed, so the single calculation is expected to use −4.
				image.ColorSaturation = -4;
				mlib.EnQueue(new LuckyQue());
				thread.Start();
				// The wait ends at the first event. The sleep after it gives a second, unwanted
				// event time to arrive before the list is checked.
				TestApp.Pump(() => count() == 1, 5000);
				Thread.Sleep(300);
				// The merged calculation is expected to report true, the fAllGenzo of the earlier
				// request.
				Assert.Equal(new[] { true }, events);
				// 0.6 = 1 + 0.1 × (−4), the newest saturation.
				Near(Hsl(Orange)[1] * 0.6, Hsl(Apply(Orange))[1], 0.02, "values of the newest request");

				image.ColorSaturation = 0;
				mlib.EnQueue(new LuckyQue());
				TestApp.Pump(() => count() == 2, 5000);
				// A request queued alone with the default flag reports false.
				Assert.False(events[1]);
				Unchanged(Orange);
			}
			finally
			{
				mlib.TerminateCalcLucky -= handler;
				mlib.FThreadLoop = false;
			}
			// The thread is joined only after the loop flag is cleared in finally, so a failed
			// assertion still stops the loop.
			Assert.True(thread.Join(2000), "the thread ends");
		}

		[Theory]
		[InlineData(1u, 'S')]
		[InlineData(2u, 'A')]
		public void LutFilesAreWrittenOnlyWhileTheViewerWindowIsOpen(uint colorSpace, char space)
		{
			// Application.ExecutablePath has to point at the test executable, so both files are
			// written beside it.
			TestApp.SetEntryAssembly();
			string dir = Path.GetDirectoryName(Application.ExecutablePath);
			string lut = Path.Combine(dir, "3DLUT33G.dat"), lucky = Path.Combine(dir, "LUCKY10G.dat");
			// Both calls use the identical arguments: once with no viewer window open and once
			// with it open.
			Action output = () => DebugOutput.DebugOutputLUT(mlib, new Utility(), parts, image, new Utility().MakeTable3_20(), colorSpace);
			// Leftovers from an earlier run are removed so File.Exists tests only this run's
			// output.
			File.Delete(lut);
			File.Delete(lucky);
			try
			{
				output();
				Assert.False(File.Exists(lut) || File.Exists(lucky), "written without the viewer");
				// DebugOutput finds the viewer by this exact window title.
				using (Form viewer = new Form { Text = "3DLUTView -Sync PSE-" })
				{
					viewer.Show();
					// The window is shown first, and the write waits until FindWindow can see it.
					TestApp.Pump(() => DebugOutput.FindWindow(null, viewer.Text) != 0, 2000);
					output();
				}
				// The test waits until the window has gone, so the next case starts without a
				// viewer.
				TestApp.Pump(() => DebugOutput.FindWindow(null, "3DLUTView -Sync PSE-") == 0, 2000);
				byte[] a = File.ReadAllBytes(lut), b = File.ReadAllBytes(lucky);
				Assert.Equal("3DLUT\0" + space + "!", Encoding.ASCII.GetString(a, 0, 8));
				// An 8-byte header, then 33 × 33 × 33 nodes of three 4-byte channels: 8 + 431244 =
				// 431252 bytes.
				Assert.Equal(8 + 33 * 33 * 33 * 3 * 4, a.Length);
				Assert.Equal("LUCKY\0" + space + "\n", Encoding.ASCII.GetString(b, 0, 8));
				// An 8-byte header followed by the 3000 table entries of 4 bytes each: 12008
				// bytes.
				Assert.Equal(8 + 3000 * 4, b.Length);
				// the identity at node (max, max/2, 0) of 33 and (max, max/3, 0) of 10: channels side by side
				int at = 8 + ((32 * 33 + 16) * 33) * 12;
				Near(65535, BitConverter.ToInt32(a, at), 1, "LUT r");
				Near(65535 / 2.0, BitConverter.ToInt32(a, at + 4), 1, "LUT g");
				Near(0, BitConverter.ToInt32(a, at + 8), 0, "LUT b");
				// 930 = (9 × 10 + 3) × 10 + 0 is node (9, 3, 0). Its green channel is 3/9 × 65535
				// = 21845. The file stores the channels side by side, unlike Lucky's blocks per
				// channel.
				at = 8 + 930 * 12;
				Assert.Equal(new[] { 65535, 21845, 0 }, new[] { BitConverter.ToInt32(b, at), BitConverter.ToInt32(b, at + 4), BitConverter.ToInt32(b, at + 8) });
			}
			finally
			{
				File.Delete(lut);
				File.Delete(lucky);
			}
		}
	}
}
