// Plain stand-in for the RAW development engine's parameter set: what one development uses.
// The engine reads ordinary image files (PNG, JPEG, BMP, TIFF, GIF) in place of RAW files.

using System.Drawing;

namespace EDSDKLib
{
	public class Parameter
	{
		public int WhiteBalance { get; }
		public int ColorTemp { get; }
		public Point ClickWBPoint { get; }
		public double DigitalExposure { get; }
		// 0 (none) .. 7
		public int Sharpness { get; }
		// ushort[3*n^3], index c*n^3 + (r*n+g)*n + b, values 0..65535; null = no table
		public ushort[] ColorTable { get; }
		public int GridNum { get; }

		public Parameter(int whiteBalance, int colorTemp, Point clickWBPoint, double digitalExposure, int sharpness, ushort[] colorTable, int gridNum)
		{
			WhiteBalance = whiteBalance;
			ColorTemp = colorTemp;
			ClickWBPoint = clickWBPoint;
			DigitalExposure = digitalExposure;
			Sharpness = sharpness;
			ColorTable = colorTable;
			GridNum = gridNum;
		}
	}
}
