/*
 * Opens one image file through EDSDK, fixes its display orientation and size, and holds the
 * buffers developed from it. Initialize must run first: it creates the EdsStream, the EdsImage and
 * the six MyImage buffers that ImageRotation, the half-image accessors and GetHistGram use.
 */
using System.Drawing;
using System.Drawing.Imaging;
using EDSDKLib;

namespace PSE
{
	/// <summary>
	/// 開いている画像ファイル一つ分（EDS のオブジェクトと現像結果）
	/// </summary>
	public class ImageDocument
	{
		private string filename;

		public EdsStream EdsStream { get; private set; }
		public EdsImage EdsImage { get; private set; }
		// 補正後の現像にも同じ EdsImage を使う
		public EdsImage EdsPartialImage { get; private set; }
		// EXIF の向き 1, 3, 6, 8
		public uint Orientation { get; private set; }
		// 表示する向きでの大きさ
		public Size ImageSize { get; private set; }

		public MyImage DppGenzoImage { get; private set; }
		public MyImage DppGenzoPartialImage { get; private set; }
		public MyImage ThumbnailImage { get; private set; }
		public MyImage ThumbnailPartialImage { get; private set; }
		public MyImage BeforeProfileHalfImage { get; private set; }
		public MyImage AfterProfileHalfImage { get; private set; }

		public ImageDocument(string filename)
		{
			this.filename = filename;
		}

		/// <summary>
		/// 画像を開いて向き・大きさ・プロパティを読む. 開けない時は DPPGENZO のエラーコード
		/// </summary>
		public uint Initialize()
		{
			// Each failure returns its own code; when the image cannot be read, the stream already
			// opened is disposed first.
			try
			{
				EdsStream = new EdsStream(filename);
			}
			catch
			{
				return DPPGENZO.E_FILE_OPEN;
			}
			try
			{
				EdsImage = new EdsImage(EdsStream);
			}
			catch
			{
				EdsStream.Dispose();
				return DPPGENZO.E_FILE_FORMAT;
			}
			EdsPartialImage = EdsImage;

			uint orientation;
			// A failed read or any value other than 3, 6 or 8 falls back to 1, so Orientation is
			// always a value ImageRotation finds in its order.
			if (EdsImage.GetProperty(EDSDK.PropID_Orientation, 0, out orientation) != EDSDK.EDS_ERR_OK
				|| (orientation != 3 && orientation != 6 && orientation != 8))
			{
				orientation = 1;
			}
			Orientation = orientation;
			Size size = EdsImage.Size;
			// 6 and 8 are quarter turns, so a 6000 x 4000 image becomes 4000 x 6000.
			if (orientation == 6 || orientation == 8)
			{
				size = new Size(size.Height, size.Width);
			}
			ImageSize = size;

			DppGenzoImage = new MyImage((uint)size.Width, (uint)size.Height);
			DppGenzoPartialImage = new MyImage((uint)size.Width, (uint)size.Height);
			ThumbnailImage = new MyImage((uint)size.Width, (uint)size.Height);
			ThumbnailPartialImage = new MyImage((uint)size.Width, (uint)size.Height);
			// Half buffers use integer division: 4001 x 3001 gives 2000 x 1500.
			BeforeProfileHalfImage = new MyImage((uint)size.Width / 2, (uint)size.Height / 2);
			AfterProfileHalfImage = new MyImage((uint)size.Width / 2, (uint)size.Height / 2);

			new ImageProperty().LoadProperty(EdsImage);
			return DPPGENZO.S_OK;
		}

		/// <summary>
		/// 90度回転. 左: 1→8→3→6→1、右: 1→6→3→8→1
		/// </summary>
		public void ImageRotation(bool fLeft)
		{
			// Steps one place along the cycle: turning left from 1 gives 8, right gives 6. Width
			// and height swap every time, and every buffer is turned the same way.
			uint[] order = fLeft ? new uint[] { 1, 8, 3, 6 } : new uint[] { 1, 6, 3, 8 };
			Orientation = order[(System.Array.IndexOf(order, Orientation) + 1) % 4];
			ImageSize = new Size(ImageSize.Height, ImageSize.Width);

			foreach (MyImage image in new MyImage[] { DppGenzoImage, DppGenzoPartialImage, ThumbnailImage,
				ThumbnailPartialImage, BeforeProfileHalfImage, AfterProfileHalfImage })
			{
				image.Orientation(fLeft);
			}
		}

		public Bitmap GetHalfImage()
		{
			return BeforeProfileHalfImage.Bmp;
		}

		public Bitmap GetHalfPartialImage()
		{
			return AfterProfileHalfImage.Bmp;
		}

		public void DeleteHalfImage()
		{
			BeforeProfileHalfImage.Bmp = null;
		}

		public void DeleteHalfPartialImage()
		{
			AfterProfileHalfImage.Bmp = null;
		}

		/// <summary>
		/// 補正後サムネイルのヒストグラム [R, G, B, 輝度][256]
		/// </summary>
		public int[][] GetHistGram()
		{
			// Returns four zeroed 256-entry arrays when there is no thumbnail.
			int[][] hist = new int[4][];
			for (int c = 0; c < 4; c++)
			{
				hist[c] = new int[256];
			}
			Bitmap bmp = ThumbnailPartialImage.Bmp;
			if (bmp == null)
			{
				return hist;
			}
			// Pixels are copied out and the bits unlocked before counting. In 24bpp data the bytes
			// run B, G, R, so i + 2 is red; rows step by Stride, which can include padding. Luma
			// weights 299, 587 and 114 sum to 1000, with 500 added for rounding: white gives
			// (255000 + 500) / 1000 = 255, still inside the array.
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			byte[] pixels = new byte[data.Stride * data.Height];
			System.Runtime.InteropServices.Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
			bmp.UnlockBits(data);
			for (int y = 0; y < data.Height; y++)
			{
				for (int x = 0; x < data.Width; x++)
				{
					int i = y * data.Stride + x * 3;
					hist[0][pixels[i + 2]]++;
					hist[1][pixels[i + 1]]++;
					hist[2][pixels[i]]++;
					hist[3][(299 * pixels[i + 2] + 587 * pixels[i + 1] + 114 * pixels[i] + 500) / 1000]++;
				}
			}
			return hist;
		}
	}
}
