// Plain stand-in for the RAW development engine.
// It develops ordinary image files (PNG, JPEG, BMP, TIFF, GIF) read in place of RAW files:
// orientation, crop and scale, white balance, digital exposure, the colour table and sharpness, nothing else.

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace EDSDKLib
{
	public class DPPGENZO
	{
		public const uint S_OK = 0;
		public const uint E_FILE_OPEN = 1;
		public const uint E_FILE_FORMAT = 34;

		// as-shot colour temperature the presets are relative to
		const double AsShotTemp = 5200;

		// sRGB 8-bit value -> linear light
		static readonly double[] decode = BuildDecode();

		static double[] BuildDecode()
		{
			double[] t = new double[256];
			for (int v = 0; v < 256; v++)
			{
				double s = v / 255.0;
				t[v] = s <= 0.04045 ? s / 12.92 : Math.Pow((s + 0.055) / 1.055, 2.4);
			}
			return t;
		}

		// linear light -> sRGB 8-bit value
		static byte Encode(double l)
		{
			if (l <= 0)
			{
				return 0;
			}
			if (l >= 1)
			{
				return 255;
			}
			double s = l <= 0.0031308 ? 12.92 * l : 1.055 * Math.Pow(l, 1 / 2.4) - 0.055;
			return (byte)(s * 255 + 0.5);
		}

		public static uint Genzo(EdsImage image, uint orientation, Rectangle srcRect, Size destSize, Parameter param, out Bitmap bmp)
		{
			bmp = null;
			if (image == null || srcRect.Width <= 0 || srcRect.Height <= 0 || destSize.Width <= 0 || destSize.Height <= 0)
			{
				return E_FILE_FORMAT;
			}
			// drawn into a 32 bpp ARGB bitmap first: a 24 bpp bitmap that has been a drawing target
			// cannot be turned later (RotateFlip) under libgdiplus
			Bitmap scaled;
			double[] gains;
			lock (image.Sync)
			{
				Bitmap src = image.Oriented(orientation);
				Rectangle clip = Rectangle.Intersect(srcRect, new Rectangle(Point.Empty, src.Size));
				if (clip.Width <= 0 || clip.Height <= 0)
				{
					return E_FILE_FORMAT;
				}
				// the clipped part keeps its place and scale inside destSize
				double sx = (double)destSize.Width / srcRect.Width;
				double sy = (double)destSize.Height / srcRect.Height;
				int x0 = (int)Math.Round((clip.Left - srcRect.Left) * sx);
				int y0 = (int)Math.Round((clip.Top - srcRect.Top) * sy);
				int x1 = (int)Math.Round((clip.Right - srcRect.Left) * sx);
				int y1 = (int)Math.Round((clip.Bottom - srcRect.Top) * sy);
				scaled = new Bitmap(destSize.Width, destSize.Height, PixelFormat.Format32bppArgb);
				using (Graphics g = Graphics.FromImage(scaled))
				{
					g.InterpolationMode = InterpolationMode.HighQualityBicubic;
					g.PixelOffsetMode = PixelOffsetMode.HighQuality;
					g.DrawImage(src, new Rectangle(x0, y0, x1 - x0, y1 - y0), clip.X, clip.Y, clip.Width, clip.Height, GraphicsUnit.Pixel);
				}
				gains = WhiteBalanceGains(image, param);
			}
			bmp = Develop(scaled, gains, param);
			scaled.Dispose();
			return S_OK;
		}

		static double[] WhiteBalanceGains(EdsImage image, Parameter param)
		{
			switch (param.WhiteBalance)
			{
				case 0:
					return NeutralGains(GreyWorld(image));
				case -1:
					return NeutralGains(Patch(image.Stored, param.ClickWBPoint));
				case 1:
					return TempGains(5200);
				case 2:
					return TempGains(6000);
				case 3:
					return TempGains(3200);
				case 4:
					return TempGains(4000);
				case 5:
					return TempGains(6300);
				case 8:
					return TempGains(7000);
				case 9:
					return TempGains(param.ColorTemp);
				default:
					return new double[] { 1, 1, 1 };
			}
		}

		// gains that make the given linear colour neutral
		static double[] NeutralGains(double[] m)
		{
			if (m[0] <= 0 || m[2] <= 0)
			{
				return new double[] { 1, 1, 1 };
			}
			return new double[] { m[1] / m[0], 1, m[1] / m[2] };
		}

		// (white of the as-shot temperature) / (white of t), normalised to G
		static double[] TempGains(double t)
		{
			double[] w = BlackBody(AsShotTemp);
			double[] v = BlackBody(t);
			double g = w[1] / v[1];
			return new double[] { w[0] / v[0] / g, 1, w[2] / v[2] / g };
		}

		// relative black-body radiance (Planck) at representative R, G, B wavelengths
		static double[] BlackBody(double t)
		{
			double[] lambda = { 610e-9, 550e-9, 465e-9 };
			double[] w = new double[3];
			for (int c = 0; c < 3; c++)
			{
				w[c] = 1 / (Math.Pow(lambda[c] / 550e-9, 5) * (Math.Exp(1.4388e-2 / (lambda[c] * t)) - 1));
			}
			return w;
		}

		// mean linear R, G, B of a downsampled copy of the stored image, once per image
		static double[] GreyWorld(EdsImage image)
		{
			if (image.GreyMean == null)
			{
				Bitmap s = image.Stored;
				double k = Math.Min(1.0, 256.0 / Math.Max(s.Width, s.Height));
				int w = Math.Max(1, (int)(s.Width * k));
				int h = Math.Max(1, (int)(s.Height * k));
				using (Bitmap small = new Bitmap(w, h, PixelFormat.Format32bppArgb))
				{
					using (Graphics g = Graphics.FromImage(small))
					{
						g.InterpolationMode = InterpolationMode.HighQualityBilinear;
						g.DrawImage(s, new Rectangle(0, 0, w, h));
					}
					image.GreyMean = Mean(small, new Rectangle(0, 0, w, h));
				}
			}
			return image.GreyMean;
		}

		// mean linear R, G, B of the 5x5 patch at p (clamped to the image)
		static double[] Patch(Bitmap s, Point p)
		{
			int x = Math.Min(Math.Max(p.X, 0), s.Width - 1);
			int y = Math.Min(Math.Max(p.Y, 0), s.Height - 1);
			Rectangle r = Rectangle.Intersect(new Rectangle(x - 2, y - 2, 5, 5), new Rectangle(Point.Empty, s.Size));
			return Mean(s, r);
		}

		static unsafe double[] Mean(Bitmap bmp, Rectangle r)
		{
			double[] sum = new double[3];
			BitmapData d = bmp.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				for (int y = 0; y < r.Height; y++)
				{
					byte* p = (byte*)d.Scan0 + (long)y * d.Stride;
					for (int x = 0; x < r.Width; x++, p += 4)
					{
						sum[0] += decode[p[2]];
						sum[1] += decode[p[1]];
						sum[2] += decode[p[0]];
					}
				}
			}
			finally
			{
				bmp.UnlockBits(d);
			}
			double n = (double)r.Width * r.Height;
			return new double[] { sum[0] / n, sum[1] / n, sum[2] / n };
		}

		// white balance and exposure in linear light, then the colour table, per pixel of src into a new 24 bpp bitmap, then sharpness
		static unsafe Bitmap Develop(Bitmap src, double[] gains, Parameter param)
		{
			double ev = Math.Pow(2, param.DigitalExposure);
			byte[][] curve = new byte[3][];
			for (int c = 0; c < 3; c++)
			{
				curve[c] = new byte[256];
				for (int v = 0; v < 256; v++)
				{
					curve[c][v] = Encode(decode[v] * gains[c] * ev);
				}
			}
			byte[] cr = curve[0], cg = curve[1], cb = curve[2];

			ushort[] table = param.ColorTable;
			int n = param.GridNum;
			int[] cell = new int[256];
			float[] frac = new float[256];
			if (table != null)
			{
				for (int v = 0; v < 256; v++)
				{
					float pos = v * (n - 1) / 255f;
					cell[v] = Math.Min((int)pos, n - 2);
					frac[v] = pos - cell[v];
				}
			}
			int n3 = n * n * n, nn = n * n;

			Rectangle rect = new Rectangle(0, 0, src.Width, src.Height);
			Bitmap bmp = new Bitmap(rect.Width, rect.Height, PixelFormat.Format24bppRgb);
			BitmapData s = src.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			BitmapData d = bmp.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			try
			{
				for (int y = 0; y < rect.Height; y++)
				{
					byte* q = (byte*)s.Scan0 + (long)y * s.Stride;
					byte* p = (byte*)d.Scan0 + (long)y * d.Stride;
					for (int x = 0; x < rect.Width; x++, p += 3, q += 3)
					{
						byte r = cr[q[2]], g = cg[q[1]], b = cb[q[0]];
						if (table != null)
						{
							float fr = frac[r], fg = frac[g], fb = frac[b];
							int o = (cell[r] * n + cell[g]) * n + cell[b];
							for (int c = 0; c < 3; c++, o += n3)
							{
								float c00 = table[o] + (table[o + 1] - table[o]) * fb;
								float c01 = table[o + n] + (table[o + n + 1] - table[o + n]) * fb;
								float c10 = table[o + nn] + (table[o + nn + 1] - table[o + nn]) * fb;
								float c11 = table[o + nn + n] + (table[o + nn + n + 1] - table[o + nn + n]) * fb;
								float c0 = c00 + (c01 - c00) * fg;
								float c1 = c10 + (c11 - c10) * fg;
								float v = (c0 + (c1 - c0) * fr) * 255f / 65535f + 0.5f;
								p[2 - c] = v <= 0 ? (byte)0 : v >= 255 ? (byte)255 : (byte)v;
							}
						}
						else
						{
							p[2] = r;
							p[1] = g;
							p[0] = b;
						}
					}
				}
				Sharpen(d, param.Sharpness);
			}
			finally
			{
				src.UnlockBits(s);
				bmp.UnlockBits(d);
			}
			return bmp;
		}

		// unsharp mask over each pixel's 3x3 neighbourhood, stronger with the value, none at 0; done on
		// the still locked pixels, as locking the developed 24 bpp bitmap again to write corrupts libgdiplus's heap
		static unsafe void Sharpen(BitmapData d, int sharpness)
		{
			if (sharpness <= 0)
			{
				return;
			}
			double k = sharpness / 4.0;
			int w = d.Width, h = d.Height;
			byte[] src = new byte[d.Stride * h];
			Marshal.Copy(d.Scan0, src, 0, src.Length);
			for (int y = 0; y < h; y++)
			{
				byte* p = (byte*)d.Scan0 + (long)y * d.Stride;
				for (int x = 0; x < w * 3; x++)
				{
					int sum = 0, count = 0;
					for (int j = Math.Max(y - 1, 0); j <= Math.Min(y + 1, h - 1); j++)
					{
						for (int i = Math.Max(x / 3 - 1, 0); i <= Math.Min(x / 3 + 1, w - 1); i++, count++)
						{
							sum += src[j * d.Stride + i * 3 + x % 3];
						}
					}
					int c = src[y * d.Stride + x];
					double v = c + k * (c - (double)sum / count) + 0.5;
					p[x] = v <= 0 ? (byte)0 : v >= 255 ? (byte)255 : (byte)v;
				}
			}
		}
	}
}
