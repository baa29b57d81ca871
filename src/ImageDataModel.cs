/*
 * Holds, as one shared instance, the open image's file, picture-style values with their values at
 * opening, white balance and exposure, colour space and display flags.
 */
using System.Drawing;

namespace PSE
{
	/// <summary>
	/// 開いている画像と表示の状態（ピクチャースタイル、ホワイトバランス、表示フラグ）
	/// </summary>
	internal sealed class ImageDataModel
	{
		/// <summary>
		/// The only instance; the private constructor keeps others from being made, so all users
		/// share its state.
		/// </summary>
		public static readonly ImageDataModel Instanse = new ImageDataModel();

		// ファイル
		public string Filename { get; set; }
		public uint ModelID { get; set; }

		// ピクチャースタイル
		public uint PictureStyle { get; set; }
		public int Sharpness { get; set; }
		public int Contrast { get; set; }
		public int ColorSaturation { get; set; }
		public int ColorTone { get; set; }
		public uint Fineness { get; set; }
		public uint Threshold { get; set; }
		public bool IsFineDetailSupported { get; set; }
		public bool IsNewPSInitParam { get; set; }
		public bool FSelectedPictureStyleIsMadeInSelnevel { get; set; }

		// 画像を開いた時の値（リセット用）
		public uint InitialPictureStyle { get; set; }
		public int InitialSharpness { get; set; }
		public int InitialContrast { get; set; }
		public int InitialColorSaturation { get; set; }
		public int InitialColorTone { get; set; }
		public uint InitialFineness { get; set; }
		public uint InitialThreshold { get; set; }

		// ホワイトバランス・デジタル露出
		public int WhiteBalance { get; set; }
		/// <summary>
		/// Public field behind WhiteBalanceColorTemp; writing either changes the same value, which
		/// starts at 5200.
		/// </summary>
		public int whiteBalanceColorTemp = 5200;
		public int WhiteBalanceColorTemp
		{
			get { return whiteBalanceColorTemp; }
			set { whiteBalanceColorTemp = value; }
		}
		public Point ClickWBPoint { get; set; }
		public double DigitalExposure { get; set; }

		// 色空間 1 = sRGB, 2 = AdobeRGB
		public uint ColorSpace { get; set; }
		// 値の表示 0 = HSL, 1 = RGB, 2 = Lab
		public int ColorSpaceIndex { get; set; }
		public bool FMonitorProfileIsSRGB { get; set; }
		public string MonitorProfileName { get; set; }
		public ColorManagement DisplayManage { get; set; }

		// 状態
		public bool FBeforeEdit { get; set; }
		public bool FCheckPSFileSave { get; set; }
		public bool FClickWB { get; set; }
		public bool FColorPick { get; set; }
		public bool FJustAfterFit { get; set; }
		public bool FPushShiftButton { get; set; }
		public bool FReviseMoveL { get; set; }
		public bool FToolPalletDisp { get; set; }
		public bool FTmpToolPalletDisp { get; set; }
		public bool FNavigatorDisp { get; set; }

		/// <summary>
		/// Starting state: colour space 1 (sRGB), WhiteBalance 31, navigator shown; every other
		/// member keeps its default of zero, false or null.
		/// </summary>
		private ImageDataModel()
		{
			ColorSpace = 1u;
			WhiteBalance = 31;
			FNavigatorDisp = true;
		}
	}
}
