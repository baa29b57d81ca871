/*
 * Tests display colour matching on small 24 bpp bitmaps by passing them through ColorManagement's
 * Bitmap, BitmapData and single-Color forms and comparing each pixel within a tolerance of 1. Each
 * test opens the profiles with ICCProfileOpen before applying anything and calls FileClose at the
 * end. Expected colours come either from the source pixel unchanged or from a fixed colour when
 * every pixel is the same.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Xunit;

namespace PSE.Tests
{
	/// <summary>
	/// Display colour matching: ColorManagement with the Ucs32P replacement (LittleCMS) and the profiles next to PSE.exe.
	/// </summary>
	public class ColorManagementTests
	{
		static readonly Color Green = Color.FromArgb(100, 150, 50), Pink = Color.FromArgb(250, 20, 130);

		// width 5: the 24bpp stride (16) is padded; three rows, one pixel odd
		static Bitmap Image(Color c, Color odd)
		{
			Bitmap bmp = new Bitmap(5, 3, PixelFormat.Format24bppRgb);
			for (int y = 0; y < bmp.Height; y++)
				for (int x = 0; x < bmp.Width; x++)
					bmp.SetPixel(x, y, x == 2 && y == 1 ? odd : c);
			return bmp;
		}

		static void AllNear(Bitmap expected, Bitmap actual, Func<Color, Color> map)
		{
			for (int y = 0; y < expected.Height; y++)
				for (int x = 0; x < expected.Width; x++)
				{
					// map turns each source pixel into its expected result: identity where nothing
					// should change, or a constant where the whole image is one colour.
					Color e = map(expected.GetPixel(x, y)), a = actual.GetPixel(x, y);
					Assert.True(TestApp.Near(e, a, 1), "pixel " + x + "," + y + ": expected " + e + ", got " + a);
				}
		}

		public ColorManagementTests()
		{
			// xUnit builds a new instance for every test, so this runs before each test builds its
			// ColorManagement.
			TestApp.SetEntryAssembly();
		}

		static ColorManagement Open(ColorManagement cm)
		{
			cm.ICCProfileOpen();
			return cm;
		}

		[Fact]
		public void SrgbImageOnAnSrgbMonitorIsUnchanged()
		{
			ColorManagement cm = Open(new ColorManagement(1u, 1u));
			using (Bitmap src = Image(Green, Pink))
			using (Bitmap dst = cm.ApplyColorManagement(src))
			{
				AllNear(src, dst, c => c);
			}
			cm.FileClose();
		}

		[Fact]
		public void AdobeRgbImageIsMatchedToSrgbOnEveryRow()
		{
			ColorManagement cm = Open(new ColorManagement(2u, 1u));
			using (Bitmap src = Image(Green, Green))
			using (Bitmap dst = cm.ApplyColorManagement(src))
			{
				// Every pixel is Green, so one fixed expected colour (66, 151, 33) serves the
				// whole bitmap.
				AllNear(src, dst, c => Color.FromArgb(66, 151, 33));
			}
			cm.FileClose();
		}

		[Fact]
		public void BitmapDataAndColourFormsAgreeWithTheBitmapForm()
		{
			ColorManagement cm = Open(new ColorManagement(2u, 1u));
			using (Bitmap src = Image(Green, Pink))
			using (Bitmap viaBitmap = cm.ApplyColorManagement(src))
			using (Bitmap viaData = new Bitmap(5, 3, PixelFormat.Format24bppRgb))
			{
				Rectangle all = new Rectangle(0, 0, 5, 3);
				BitmapData s = src.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
				BitmapData d = viaData.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
				bool ok = cm.ApplyColorManagement(s, d);
				// Both bitmaps are unlocked before any assertion, so a failing Assert never leaves
				// them locked.
				src.UnlockBits(s);
				viaData.UnlockBits(d);
				Assert.True(ok);
				AllNear(viaBitmap, viaData, c => c);
				// The single-Color form must give exactly the ARGB the Bitmap form gave for pixel
				// (0,0), which is Green.
				Assert.Equal(viaBitmap.GetPixel(0, 0).ToArgb(), cm.ApplyColorManagement(Green).ToArgb());
			}
			cm.FileClose();
		}

		[Fact]
		public void MissingMonitorProfileGivesAnUnmatchedCopy()
		{
			ColorManagement cm = Open(new ColorManagement(1u, "/nonexistent.icc"));
			using (Bitmap src = Image(Green, Pink))
			using (Bitmap dst = cm.ApplyColorManagement(src))
			using (Bitmap other = new Bitmap(5, 3, PixelFormat.Format24bppRgb))
			{
				Assert.NotSame(src, dst);
				AllNear(src, dst, c => c);
				Rectangle all = new Rectangle(0, 0, 5, 3);
				BitmapData s = src.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
				BitmapData d = other.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
				bool ok = cm.ApplyColorManagement(s, d);
				src.UnlockBits(s);
				other.UnlockBits(d);
				// With an unreadable monitor profile, the Bitmap form still returns a separate,
				// unchanged copy, while the BitmapData form reports failure.
				Assert.False(ok);	// ViewController then shows the unmatched strip
			}
			cm.FileClose();
		}
	}
}
