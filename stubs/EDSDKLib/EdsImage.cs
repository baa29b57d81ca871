// Plain stand-in for the camera SDK's image object.
// It decodes an ordinary image file (PNG, JPEG, BMP, TIFF, GIF) in place of a RAW file and
// answers property queries from the file's EXIF tags.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace EDSDKLib
{
	public class EdsImage : IDisposable
	{
		const uint NotThere = 10;

		readonly object sync = new object();
		readonly Dictionary<int, PropertyItem> tags = new Dictionary<int, PropertyItem>();
		readonly Dictionary<uint, Bitmap> oriented = new Dictionary<uint, Bitmap>();
		Bitmap stored;

		// mean linear R, G, B of the stored image (auto white balance), set by DPPGENZO under Sync
		internal double[] GreyMean;

		public EdsImage(EdsStream stream)
		{
			stream.Stream.Position = 0;
			bool jpeg;
			using (Image img = Image.FromStream(stream.Stream, false, true))
			{
				ReadTags(img);
				jpeg = img.RawFormat.Guid == ImageFormat.Jpeg.Guid;
				stored = new Bitmap(img);
			}
			char order = (jpeg && tags.Count == 0) ? ExifByteOrder(stream.Stream) : '\0';
			if (order != '\0')
			{
				// some System.Drawing implementations read JPEG EXIF only from a file opened by name
				using (Image img = Image.FromFile(stream.Stream.Name))
				{
					ReadTags(img);
				}
				// those values come in the file's byte order; keep them little-endian
				if (order == 'M')
				{
					foreach (PropertyItem item in tags.Values)
					{
						Swap(item);
					}
				}
			}
		}

		// 'I' or 'M' for the byte order of the JPEG's EXIF block, '\0' when it has none
		static char ExifByteOrder(Stream s)
		{
			byte[] h = new byte[8];
			s.Position = 2;
			while (s.Read(h, 0, 4) == 4 && h[0] == 0xFF && h[1] != 0xDA)
			{
				long next = s.Position - 2 + ((h[2] << 8) | h[3]);
				if (h[1] == 0xE1 && s.Read(h, 0, 8) == 8 && h[0] == 'E' && h[1] == 'x' && h[2] == 'i' && h[3] == 'f')
				{
					return (char)h[6];
				}
				s.Position = next;
			}
			return '\0';
		}

		static void Swap(PropertyItem item)
		{
			int size = (item.Type == 3 || item.Type == 8) ? 2 : (item.Type == 4 || item.Type == 5 || item.Type == 9 || item.Type == 10) ? 4 : 1;
			byte[] v = item.Value;
			for (int i = 0; i + size <= v.Length; i += size)
			{
				Array.Reverse(v, i, size);
			}
			item.Value = v;
		}

		void ReadTags(Image img)
		{
			foreach (PropertyItem item in img.PropertyItems)
			{
				tags[item.Id] = item;
			}
		}

		public Size Size
		{
			get
			{
				lock (sync)
				{
					return stored.Size;
				}
			}
		}

		internal object Sync
		{
			get { return sync; }
		}

		// the stored (orientation 1) bitmap; use under Sync
		internal Bitmap Stored
		{
			get { return stored; }
		}

		// the image turned for display by EXIF orientation 3, 6 or 8; use under Sync
		internal Bitmap Oriented(uint orientation)
		{
			RotateFlipType turn;
			switch (orientation)
			{
				case 3:
					turn = RotateFlipType.Rotate180FlipNone;
					break;
				case 6:
					turn = RotateFlipType.Rotate90FlipNone;
					break;
				case 8:
					turn = RotateFlipType.Rotate270FlipNone;
					break;
				default:
					return stored;
			}
			Bitmap bmp;
			if (!oriented.TryGetValue(orientation, out bmp))
			{
				bmp = new Bitmap(stored);
				bmp.RotateFlip(turn);
				oriented[orientation] = bmp;
			}
			return bmp;
		}

		PropertyItem Find(uint propID)
		{
			PropertyItem item;
			if (propID < 0x10000 && tags.TryGetValue((int)propID, out item) && item.Value != null)
			{
				return item;
			}
			return null;
		}

		public uint GetProperty(uint propID, int param, out uint data)
		{
			data = 0;
			PropertyItem item = Find(propID);
			if (item != null && item.Type == 3 && item.Value.Length >= 2)
			{
				data = BitConverter.ToUInt16(item.Value, 0);
				return EDSDK.EDS_ERR_OK;
			}
			if (item != null && item.Type == 4 && item.Value.Length >= 4)
			{
				data = BitConverter.ToUInt32(item.Value, 0);
				return EDSDK.EDS_ERR_OK;
			}
			return NotThere;
		}

		public uint GetProperty(uint propID, int param, ref byte[] data)
		{
			PropertyItem item = Find(propID);
			if (item == null)
			{
				return NotThere;
			}
			data = (byte[])item.Value.Clone();
			return EDSDK.EDS_ERR_OK;
		}

		public uint GetProperty(uint propID, int param, ref EDSDK.EdsMultipleExposureInfo data)
		{
			return NotThere;
		}

		public uint GetProperty(uint propID, int param, ref EDSDK.EdsPictureStyleDesc data)
		{
			return NotThere;
		}

		// SHORT and LONG tags are UInt32 (GetProperty out uint), all others UInt8 (raw bytes);
		// size is the tag's byte count
		public uint GetPropertySize(uint propID, int param, out EDSDK.EdsDataType dataType, out int size)
		{
			PropertyItem item = Find(propID);
			if (item == null)
			{
				dataType = EDSDK.EdsDataType.Unknown;
				size = 0;
				return NotThere;
			}
			dataType = (item.Type == 3 || item.Type == 4) ? EDSDK.EdsDataType.UInt32 : EDSDK.EdsDataType.UInt8;
			size = item.Value.Length;
			return EDSDK.EDS_ERR_OK;
		}

		public void Dispose()
		{
			lock (sync)
			{
				foreach (Bitmap bmp in oriented.Values)
				{
					bmp.Dispose();
				}
				oriented.Clear();
				if (stored != null)
				{
					stored.Dispose();
					stored = null;
				}
			}
		}
	}
}
