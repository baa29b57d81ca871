/*
 * Per-user application settings built on ApplicationSettingsBase. Each property reads and writes
 * its value through the base indexer under its own name, casting to the declared type, and uses
 * the DefaultSettingValue text when nothing is stored. Default returns one shared instance used by
 * the forms and controllers. Assignments change values in memory only; they reach storage when
 * Save is called, as CloseApp and ToolPallet.SavePSFile do.
 */
using System.Configuration;
using System.Drawing;

namespace PSE.Properties
{
	/// <summary>
	/// アプリケーション設定（ユーザーごとに保存）
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized wraps the instance so access through the indexer is thread-synchronized.
		/// </summary>
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		// 作業色空間 1 = sRGB, 2 = AdobeRGB
		[UserScopedSetting, DefaultSettingValue("1")]
		public uint WorkColorSpaceIsSRGB
		{
			// The cast unboxes, so the stored value must be exactly the declared type; the indexer
			// key must match the property name.
			get { return (uint)this["WorkColorSpaceIsSRGB"]; }
			set { this["WorkColorSpaceIsSRGB"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("True")]
		public bool OutputProfileIsSRGB
		{
			get { return (bool)this["OutputProfileIsSRGB"]; }
			set { this["OutputProfileIsSRGB"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("")]
		public string MonitorProfileName
		{
			get { return (string)this["MonitorProfileName"]; }
			set { this["MonitorProfileName"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("")]
		public string RAWFileInitialPath
		{
			get { return (string)this["RAWFileInitialPath"]; }
			set { this["RAWFileInitialPath"] = value; }
		}

		/// <summary>
		/// Written by ToolPallet.SavePSFile together with PF2Filename and the white balance and
		/// exposure values below.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("")]
		public string RawFilename
		{
			get { return (string)this["RawFilename"]; }
			set { this["RawFilename"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("")]
		public string PF2Filename
		{
			get { return (string)this["PF2Filename"]; }
			set { this["PF2Filename"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("True")]
		public bool ShowExplain
		{
			get { return (bool)this["ShowExplain"]; }
			set { this["ShowExplain"] = value; }
		}

		// ホワイトバランス 31 = 撮影時の設定
		[UserScopedSetting, DefaultSettingValue("31")]
		public int WhiteBalance
		{
			get { return (int)this["WhiteBalance"]; }
			set { this["WhiteBalance"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("5200")]
		public int ColorTemp
		{
			get { return (int)this["ColorTemp"]; }
			set { this["ColorTemp"] = value; }
		}

		/// <summary>
		/// Point defaults are parsed from "x, y" text, so "0, 0" is the origin.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("0, 0")]
		public Point WhiteBalanceClickPoint
		{
			get { return (Point)this["WhiteBalanceClickPoint"]; }
			set { this["WhiteBalanceClickPoint"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("0")]
		public double DigitalExposure
		{
			get { return (double)this["DigitalExposure"]; }
			set { this["DigitalExposure"] = value; }
		}

		// 警告表示
		[UserScopedSetting, DefaultSettingValue("True")]
		public bool WarningRadioButtonIsY
		{
			get { return (bool)this["WarningRadioButtonIsY"]; }
			set { this["WarningRadioButtonIsY"] = value; }
		}

		/// <summary>
		/// NavigatorForm clamps these warning limits into 0..255 when it shows them.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("250")]
		public int Y_MaxValue
		{
			get { return (int)this["Y_MaxValue"]; }
			set { this["Y_MaxValue"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("5")]
		public int Y_MinValue
		{
			get { return (int)this["Y_MinValue"]; }
			set { this["Y_MinValue"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("250")]
		public int RGB_MaxValue
		{
			get { return (int)this["RGB_MaxValue"]; }
			set { this["RGB_MaxValue"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("5")]
		public int RGB_MinValue
		{
			get { return (int)this["RGB_MinValue"]; }
			set { this["RGB_MinValue"] = value; }
		}

		// 子ウインドウの位置
		[UserScopedSetting, DefaultSettingValue("1060, 20")]
		public Point ToolPalletLocation
		{
			get { return (Point)this["ToolPalletLocation"]; }
			set { this["ToolPalletLocation"] = value; }
		}

		/// <summary>
		/// Read in NavigatorForm.OnLoad, when the window is first shown.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("760, 400")]
		public Point NavigatorLocation
		{
			get { return (Point)this["NavigatorLocation"]; }
			set { this["NavigatorLocation"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("1020, 20")]
		public Point WBFormLocation
		{
			get { return (Point)this["WBFormLocation"]; }
			set { this["WBFormLocation"] = value; }
		}
	}
}
