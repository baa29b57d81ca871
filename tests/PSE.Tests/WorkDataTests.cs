/*
 * Tests the colour conversions, the colour-entry list and its serialised form on the
 * PartialDataModel singleton, and the static image helpers on ViewController. The constructor and
 * Dispose both reset the working colour space to 1 and clear every entry, because all tests share
 * one model instance; Dispose also clears FCheckPSFileSave on the image model. Image builds 24bpp
 * bitmaps pixel by pixel, and Locked pins their memory so the helpers receive Scan0, width, height
 * and stride directly.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Xunit;
using Mode = PSE.PartialDataModel.ColorMode;
using HMode = PSE.PartialDataModel.ColorMode_HSL;

namespace PSE.Tests
{
	/// <summary>
	/// The native colour library (WorkData) through PartialDataModel and ViewController's image helpers.
	/// </summary>
	public class WorkDataTests : IDisposable
	{
		readonly PartialDataModel model = PartialDataModel.Instanse;

		public WorkDataTests()
		{
			ImageDataModel.Instanse.ColorSpace = 1u;
			model.DeleteAllData();
		}

		public void Dispose()
		{
			ImageDataModel.Instanse.ColorSpace = 1u;
			ImageDataModel.Instanse.FCheckPSFileSave = false;
			model.DeleteAllData();
		}

		static HSL Hsl(int h, int s, int l)
		{
			return new HSL { Hue = h, Saturation = s, Luminance = l };
		}

		static int[] Of(HSL h)
		{
			return new[] { h.Hue, h.Saturation, h.Luminance };
		}

		static int[] Of(PartialDataModel.PSE_LAB_POINT p)
		{
			return new[] { p.L, p.a, p.b };
		}

		static void Near(Color expected, Color actual, int tolerance)
		{
			Assert.True(TestApp.Near(expected, actual, tolerance), "expected " + expected + ", got " + actual);
		}

		// 24bpp bitmap of the given rows (widths not a multiple of 4: the stride is padded)
		static Bitmap Image(params Color[][] rows)
		{
			Bitmap bmp = new Bitmap(rows[0].Length, rows.Length, PixelFormat.Format24bppRgb);
			for (int y = 0; y < rows.Length; y++)
				for (int x = 0; x < rows[y].Length; x++)
					bmp.SetPixel(x, y, rows[y][x]);
			return bmp;
		}

		static void Locked(Bitmap bmp, Action<BitmapData> action)
		{
			// The whole bitmap is locked read-write as 24bpp; unlocking in finally keeps a failed
			// assertion from leaving it locked.
			BitmapData d = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
			try { action(d); } finally { bmp.UnlockBits(d); }
		}

		[Theory]
		[InlineData(255, 0, 0, 0, 100, 50)]
		[InlineData(0, 0, 255, 240, 100, 50)]
		[InlineData(128, 128, 128, 0, 0, 50)]
		[InlineData(100, 150, 50, 90, 50, 39)]
		public void RgbAndHslConvertBothWays(int r, int g, int b, int h, int s, int l)
		{
			// HSL must match exactly. For (100, 150, 50): max 150 and min 50 give L = 200 / 2 /
			// 255 = 39%, S = 100 / 200 = 50%, and since green is the maximum the hue is 60 * (50 -
			// 100) / 100 + 120 = 90. The way back is only required within 1 per channel because of
			// rounding.
			Assert.Equal(new[] { h, s, l }, Of(model.RGBToHSL(Color.FromArgb(r, g, b))));
			Near(Color.FromArgb(r, g, b), model.HSLToRGB(Hsl(h, s, l)), 1);
		}

		[Theory]
		[InlineData(1u, 53, 80, 67)]
		[InlineData(2u, 61, 90, 75)]
		public void LabFollowsTheWorkingColourSpace(uint colorSpace, int L, int a, int b)
		{
			ImageDataModel.Instanse.ColorSpace = colorSpace;
			// White gives (100, 0, 0) in both spaces, while red's Lab depends on the working space
			// set just above.
			Assert.Equal(new[] { 100, 0, 0 }, Of(model.RGBToLab(Color.White)));
			Assert.Equal(new[] { L, a, b }, Of(model.RGBToLab(Color.Red)));
			PartialDataModel.PSE_LAB_POINT red = model.HSLToLAB(Hsl(0, 100, 50));
			Assert.Equal(new[] { L, a, b }, Of(red));
			Near(Color.Red, model.LabToRGB(red), 2);
			HSL hsl = model.LABToHSL(red);
			// A hue near 0 may come back as 359, so both sides of the wrap are accepted.
			Assert.True((hsl.Hue <= 1 || hsl.Hue >= 359) && hsl.Saturation >= 98 && Math.Abs(hsl.Luminance - 50) <= 1, "hsl " + string.Join(",", Of(hsl)));
		}

		[Fact]
		public void PickedColourGetsTheDefaultRangeAndIsSelected()
		{
			Assert.False(model.AddColorData(Color.FromArgb(255, 0, 85)));
			Assert.Equal(0, model.SelectedIndex);
			// For (255, 0, 85) the maximum is red, so the hue is 60 * (0 - 85) / 255 = -20, giving
			// 340. The default range is base hue ±30 (310 to 370), with saturation and luminance
			// across 0 to 100.
			Assert.Equal(new[] { 340, 100, 50 }, Of(model.GetHSLData(Mode.kColorMode_BaseHSL)));
			Assert.Equal(new[] { 310, 0, 0 }, Of(model.GetHSLData(Mode.kColorMode_LowerHSL)));
			Assert.Equal(new[] { 10, 100, 100 }, Of(model.GetHSLData(Mode.kColorMode_UpperHSL)));
			Assert.Equal(new[] { 0, 0, 0 }, Of(model.GetHSLData(Mode.kColorMode_ReviseHSL)));
			// stored (and saved) upper hue is one turn down: 10, not 370
			Assert.Equal(10 << 16, model.MakeWorkPartialData()[10]);
		}

		[Theory]
		[InlineData(10, -20, 40)]
		[InlineData(329, 299, 359)]
		[InlineData(330, 300, 0)]
		[InlineData(345, 315, 15)]
		public void UpperHueOfABaseFrom330IsStoredOneTurnDown(int hue, int lower, int upper)
		{
			model.AddColorData(hue, 80, 50);
			int[] saved = model.MakeWorkPartialData();
			// Index 7 holds the lower hue and index 10 the upper hue, each shifted left 16. Only
			// an upper hue at 360 or more wraps: 345 + 30 = 375 is stored as 15, but 10 - 30 stays
			// -20.
			Assert.Equal(new[] { lower << 16, upper << 16 }, new[] { saved[7], saved[10] });
		}

		[Fact]
		public void UntouchedLastPickIsReplacedButEditedTypedOrUnselectedOnesAreKept()
		{
			Assert.False(model.AddColorData(Color.Red));
			// Lime replaces the untouched red pick, so the count stays at 1 and the hue is now
			// 120.
			Assert.True(model.AddColorData(Color.Lime));
			Assert.Equal(1, model.Count);
			Assert.Equal(120, model.GetHSLData(HMode.kColorMode_BaseHSL_Hue));
			Assert.False(model.AddColorData(200, 50, 50));	// typed: keeps the untouched pick
			Assert.Equal(2, model.Count);
			Assert.False(model.AddColorData(Color.Blue));	// the typed entry counts as edited
			model.SetHSLData(HMode.kColorMode_ReviseHSL_Luminance, 10);
			Assert.False(model.AddColorData(Color.Red));	// the edited pick stays
			Assert.Equal(4, model.Count);
			model.SelectedIndex = 0;
			Assert.False(model.AddColorData(Color.Lime));	// the untouched pick is not selected
			Assert.Equal(5, model.Count);
			// Entry 0 is selected, so the untouched pick is no longer the current one. Lime is
			// appended as the fifth entry, and the new entry becomes selected.
			Assert.Equal(4, model.SelectedIndex);
		}

		[Theory]
		[InlineData((int)HMode.kColorMode_BaseHSL_Hue, 350, 350)]
		[InlineData((int)HMode.kColorMode_BaseHSL_Hue, 10, 10)]
		[InlineData((int)HMode.kColorMode_BaseHSL_Hue, 30, 20)]
		[InlineData((int)HMode.kColorMode_BaseHSL_Hue, 330, 340)]
		[InlineData((int)HMode.kColorMode_BaseHSL_Sat, 95, 80)]
		[InlineData((int)HMode.kColorMode_BaseHSL_Sat, 5, 20)]
		[InlineData((int)HMode.kColorMode_BaseHSL_Luminance, 95, 90)]
		[InlineData((int)HMode.kColorMode_BaseHSL_Luminance, 2, 10)]
		public void BaseIsKeptInsideTheRange(int mode, int value, int expected)
		{
			model.AddColorData(0, 50, 50);
			model.SetHSLData(HMode.kColorMode_LowerHSL_Hue, 340);
			model.SetHSLData(HMode.kColorMode_UpperHSL_Hue, 20);
			model.SetHSLData(HMode.kColorMode_LowerHSL_Sat, 20);
			model.SetHSLData(HMode.kColorMode_UpperHSL_Sat, 80);
			model.SetHSLData(HMode.kColorMode_LowerHSL_Luminance, 10);
			model.SetHSLData(HMode.kColorMode_UpperHSL_Luminance, 90);
			// The range 340 to 20 wraps through 0, so a base hue of 30 is clamped to 20 and 330 to
			// 340. Saturation is clamped to 20 to 80 and luminance to 10 to 90.
			model.SetHSLData((HMode)mode, value);
			Assert.Equal(expected, model.GetHSLData((HMode)mode));
		}

		[Theory]
		[InlineData(20, 10, -10, 20, 10, -10)]
		[InlineData(0, 50, 0, 0, 40, 0)]
		[InlineData(0, -80, 0, 0, -60, 0)]
		[InlineData(0, 0, 80, 0, 0, 70)]
		[InlineData(0, 0, -50, 0, 0, -30)]
		[InlineData(200, 0, 0, 180, 0, 0)]
		[InlineData(-200, 0, 0, -180, 0, 0)]
		public void AdjustmentKeepsBasePlusChangeInRange(int h, int s, int l, int eh, int es, int el)
		{
			model.AddColorData(0, 60, 30);
			model.SetHSLData(Mode.kColorMode_ReviseHSL, h, s, l);
			// Base (0, 60, 30): each change is clamped so that base plus change stays in 0 to 100,
			// giving 60 + 50 = 110, which is limited to +40, and 30 - 50 = -20, which is limited
			// to -30. The hue change is clamped to ±180.
			Assert.Equal(new[] { eh, es, el }, Of(model.GetHSLData(Mode.kColorMode_ReviseHSL)));
		}

		[Fact]
		public void BaseEditLimitsTheAdjustmentAgain()
		{
			model.AddColorData(0, 60, 30);
			model.SetHSLData(Mode.kColorMode_ReviseHSL, 0, 30, 60);
			model.SetHSLData(HMode.kColorMode_BaseHSL_Luminance, 70);
			model.SetHSLData(HMode.kColorMode_BaseHSL_Sat, 90);
			Assert.Equal(new[] { 90, 70 }, new[] { model.GetHSLData(HMode.kColorMode_BaseHSL_Sat), model.GetHSLData(HMode.kColorMode_BaseHSL_Luminance) });
			// Raising the base luminance to 70 cuts the luminance change from 60 to 30, and
			// raising the base saturation to 90 cuts its change from 30 to 10, so each sum is 100.
			Assert.Equal(new[] { 0, 10, 30 }, Of(model.GetHSLData(Mode.kColorMode_ReviseHSL)));
		}

		[Fact]
		public void EntryIsReadInTheCurrentWorkingSpace()
		{
			model.AddColorData(Color.Red);
			ImageDataModel.Instanse.ColorSpace = 2u;
			// sRGB red is Adobe RGB (219, 0, 0)
			Assert.Equal(new[] { 0, 100, 43 }, Of(model.GetHSLData(Mode.kColorMode_BaseHSL)));
			Assert.Equal(43, model.GetHSLData(HMode.kColorMode_BaseHSL_Luminance));
			Assert.Equal(new[] { 330, 30 }, new[] { model.GetHSLData(HMode.kColorMode_LowerHSL_Hue), model.GetHSLData(HMode.kColorMode_UpperHSL_Hue) });
			model.SetHSLData(Mode.kColorMode_BaseHSL, 0, 100, 43);	// typed in the current space: stored as typed
			Assert.Equal(new[] { 0, 100, 43 }, Of(model.GetHSLData(Mode.kColorMode_BaseHSL)));
			ImageDataModel.Instanse.ColorSpace = 1u;
			// The value typed in space 2 is read back in space 1 as the original red (0, 100, 50).
			Assert.Equal(new[] { 0, 100, 50 }, Of(model.GetHSLData(Mode.kColorMode_BaseHSL)));
		}

		[Fact]
		public void EntriesConvertedToAdobeAndBackAreUnchanged()
		{
			model.AddColorData(100, 60, 40);
			model.SetHSLData(Mode.kColorMode_ReviseHSL, 10, 10, -10);
			Mode[] modes = { Mode.kColorMode_BaseHSL, Mode.kColorMode_LowerHSL, Mode.kColorMode_UpperHSL, Mode.kColorMode_ReviseHSL };
			HSL[] before = Array.ConvertAll(modes, m => model.GetHSLData(m));
			Action unchanged = () =>
			{
				for (int i = 0; i < modes.Length; i++)
				{
					int[] a = Of(before[i]), b = Of(model.GetHSLData(modes[i]));
					for (int k = 0; k < 3; k++)
						Assert.True(Math.Abs(a[k] - b[k]) <= 1, modes[i] + ": " + string.Join(",", a) + " became " + string.Join(",", b));
				}
			};
			model.HSLToHSLWithColorSpace(1u, 2u);
			ImageDataModel.Instanse.ColorSpace = 2u;
			// After the conversion the values read in space 2 must differ from the originals,
			// which shows the entries changed.
			Assert.NotEqual(Of(before[0]), Of(model.GetHSLData(Mode.kColorMode_BaseHSL)));
			ImageDataModel.Instanse.ColorSpace = 1u;
			unchanged();	// the entries say they hold Adobe RGB, so they are read back into sRGB
			model.HSLToHSLWithColorSpace(2u, 1u);
			unchanged();
		}

		[Fact]
		public void UncheckedBaseStyleEntriesAreNotCountedForTheColourTable()
		{
			model.AddColorData(0, 100, 50);
			model.AddColorData(180, 100, 50);
			int[] work = model.MakeWorkPartialData();
			// Index 1 of the work data is the first entry's check flag; BasePartialDataNum = 1
			// marks that entry as base-style.
			work[1] = 0;	// the first, a base-style entry, unchecked
			model.BasePartialDataNum = 1;
			model.SetWorkPartialData(work);
			int[] specific = model.MakeSpecificColorPartialInfoForPF3(1u), partial = model.MakePartialInfo(1u);
			// Only the checked entry is counted, so each table is two leading ints plus one entry:
			// 21 ints for the PF3 table and 17 for the partial info.
			Assert.Equal(new[] { 1, 2 + 21 }, new[] { specific[1], specific.Length });
			Assert.Equal(new[] { 1, 2 + 17 }, new[] { partial[1], partial.Length });
		}

		[Fact]
		public void OverlapIsFlaggedOnlyForEarlierCheckedEntriesThatHoldTheSelectedColours()
		{
			model.AddColorData(0, 100, 50);		// 0: holds red, checked
			model.AddColorData(10, 100, 50);	// 1: holds red, unchecked
			model.AddColorData(180, 100, 50);	// 2: cyan only
			model.AddColorData(5, 100, 50);		// 3: selected
			model.AddColorData(0, 100, 50);		// 4: later
			model.SelectedIndex = 1;
			model.Checked = false;
			model.SelectedIndex = 3;
			Color blue = Color.FromArgb(0, 0, 255), red = Color.FromArgb(255, 0, 0);
			using (Bitmap bmp = Image(new[] { blue, blue, blue, blue, blue }, new[] { blue, blue, blue, blue, red }))
			{
				// Only entry 0 is flagged: it is checked, comes before the selected entry 3 and
				// holds the red pixel that entry 3 also holds. Entry 1 is unchecked, entry 2 holds
				// neither colour, and entry 4 comes later. Blue lies outside entry 3's range.
				Assert.Equal(new[] { 1, 0, 0, 0, 0 }, model.CheckRepeatColorData(bmp));
			}
		}

		static Color Px(int x, int y)
		{
			// Each coordinate gets a distinct colour, so a pixel copied from the wrong place fails
			// the comparison.
			return Color.FromArgb(100 + y, 10 * x, 50);
		}

		[Fact]
		public void PartialCopiesAWindowAndIsBlackOutsideTheSource()
		{
			Color[][] rows = new Color[3][];
			for (int y = 0; y < 3; y++)
			{
				rows[y] = new Color[5];
				for (int x = 0; x < 5; x++) rows[y][x] = Px(x, y);
			}
			using (Bitmap src = Image(rows))
			using (Bitmap dst = new Bitmap(3, 3, PixelFormat.Format24bppRgb))
			{
				Locked(src, s => Locked(dst, d => ViewController.partial(d.Scan0, 3, 1, (uint)d.Width, (uint)d.Height, (uint)d.Stride,
					s.Scan0, (uint)s.Width, (uint)s.Height, (uint)s.Stride)));
				for (int y = 0; y < 3; y++)
					for (int x = 0; x < 3; x++)
						Assert.Equal((x + 3 < 5 && y + 1 < 3 ? Px(x + 3, y + 1) : Color.Black).ToArgb(), dst.GetPixel(x, y).ToArgb());
			}
		}

		[Fact]
		public void StretchExScalesToTheNearestSourcePixel()
		{
			using (Bitmap src = Image(new[] { Px(0, 0), Px(1, 0) }, new[] { Px(0, 1), Px(1, 1) }))
			using (Bitmap dst = new Bitmap(5, 5, PixelFormat.Format24bppRgb))
			{
				Locked(src, s => Locked(dst, d => ViewController.stretchEx(d.Scan0, (uint)d.Width, (uint)d.Height, (uint)d.Stride,
					s.Scan0, (uint)s.Width, (uint)s.Height, (uint)s.Stride)));
				for (int y = 0; y < 5; y++)
					for (int x = 0; x < 5; x++)
						Assert.Equal(Px(x < 2 ? 0 : 1, y < 2 ? 0 : 1).ToArgb(), dst.GetPixel(x, y).ToArgb());
			}
		}

		// expected per pixel: R red, B blue, g grey of (max+min)/2, . unchanged
		static void AssertPainted(Color[] pixels, string expected, Action<BitmapData> paint)
		{
			using (Bitmap bmp = Image(pixels, pixels))
			{
				Locked(bmp, paint);
				for (int y = 0; y < 2; y++)
					for (int x = 0; x < pixels.Length; x++)
					{
						Color p = pixels[x];
						// The +1 rounds the half up: (180, 40, 180) gives (180 + 40 + 1) / 2 =
						// 110.
						int grey = (Math.Max(p.R, Math.Max(p.G, p.B)) + Math.Min(p.R, Math.Min(p.G, p.B)) + 1) / 2;
						Color want = expected[x] == 'R' ? Color.FromArgb(255, 0, 0) : expected[x] == 'B' ? Color.FromArgb(0, 0, 255)
							: expected[x] == 'g' ? Color.FromArgb(grey, grey, grey) : p;
						Assert.True(want.ToArgb() == bmp.GetPixel(x, y).ToArgb(), "pixel " + x + "," + y + ": " + bmp.GetPixel(x, y));
					}
			}
		}

		[Theory]
		[InlineData(true, "RB...")]
		[InlineData(false, "RB.BR")]
		public void YAndRgbWarningsPaintOverMaxRedAndUnderMinBlue(bool luminance, string expected)
		{
			// The limits are 200 and 50. With RGB checks, (180, 40, 180) has a channel below 50
			// and turns blue, and (220, 160, 160) has a channel above 200 and turns red. With the
			// luminance check, those two pixels stay unchanged, while white and black are still
			// painted.
			Color[] pixels = { Color.FromArgb(255, 255, 255), Color.FromArgb(0, 0, 0), Color.FromArgb(128, 128, 128),
				Color.FromArgb(180, 40, 180), Color.FromArgb(220, 160, 160) };
			AssertPainted(pixels, expected, d =>
			{
				if (luminance) ViewController.YWarningImage(d.Width, d.Height, d.Stride, 200, 50, d.Scan0);
				else ViewController.RGBWarningImage(d.Width, d.Height, d.Stride, 200, 50, d.Scan0);
			});
		}

		[Theory]
		[InlineData(340, 20, 0, "...gg.")]
		[InlineData(50, 70, 0, "ggg.gg")]
		[InlineData(340, 20, 50, "...ggg")]
		public void HslWarningGreysPixelsOutsideTheRange(int lowerHue, int upperHue, int lowerSat, string expected)
		{
			// Hues are 0, 350 (60 * -43 / 255 = -10), exactly 20, 60, 180, and grey with
			// saturation 0. The range 340 to 20 keeps the first three with 20 included. A lower
			// saturation of 50 also greys the grey pixel, which is marked g even though greying
			// leaves its value the same.
			Color[] pixels = { Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 43), Color.FromArgb(255, 85, 0),
				Color.FromArgb(255, 255, 0), Color.FromArgb(0, 255, 255), Color.FromArgb(128, 128, 128) };
			AssertPainted(pixels, expected, d => ViewController.HSLWarningImage(d.Width, d.Height, d.Stride,
				Hsl(lowerHue, lowerSat, 0), Hsl(upperHue, 100, 100), d.Scan0));
		}
	}
}
