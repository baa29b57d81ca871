// Plain stand-in for the camera SDK's file stream.
// It opens an ordinary image file (PNG, JPEG, BMP, TIFF, GIF) in place of a RAW file.

using System;
using System.IO;

namespace EDSDKLib
{
	public class EdsStream : IDisposable
	{
		internal readonly FileStream Stream;

		public EdsStream(string fileName)
		{
			Stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public void Dispose()
		{
			Stream.Dispose();
		}
	}
}
