// Plain stand-in for the camera SDK: constants and structures used by the program.
// It reads ordinary image files (PNG, JPEG, BMP, TIFF, GIF) in place of RAW files.

namespace EDSDKLib
{
	public class EDSDK
	{
		public const uint EDS_ERR_OK = 0;

		public const uint PropID_Orientation = 0x0112;

		public enum EdsImageSource
		{
			FullView = 0,
			RawFullView = 4
		}

		public enum EdsDataType
		{
			Unknown = 0,
			UInt8 = 1,
			UInt32 = 2
		}

		public struct EdsPictureStyleDesc
		{
			public int contrast;
			public int sharpness;
			public int saturation;
			public int colorTone;
			public uint fineness;
			public uint threshold;
		}

		public struct EdsMultipleExposureInfo
		{
			public uint MultipleExposure;
		}
	}
}
