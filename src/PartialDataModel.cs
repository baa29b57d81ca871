/*
 * Keeps the user's partial color adjustment entries, a list of leading base entries and six preset
 * hue entries, and converts them between UI whole units and the packed int arrays the native color
 * routines consume. Each entry holds base, lower, upper and adjustment HSL values in 16.16 fixed
 * point, tagged with the color space they were computed in. Getters convert a copy to the image
 * model's current color space, and setters convert the entry itself, before rounding down to whole
 * units or scaling up from them. Most per-entry members act on the entry at SelectedIndex, so a
 * valid selection must exist before they are called. The Make methods flatten entries into arrays
 * whose header and per-entry stride differ by format, and the Set*WorkPartialData methods rebuild
 * the lists from arrays laid out as the matching Make method writes them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PSE
{
	internal sealed class PartialDataModel
	{
		/// <summary>
		/// Shared instance; its lists are created and the presets filled by the constructor below.
		/// </summary>
		public static readonly PartialDataModel Instanse = new PartialDataModel();
		/// <summary>
		/// Read on each call for its current ColorSpace, which decides whether entry values are
		/// converted before use, and written through FCheckPSFileSave when data changes.
		/// </summary>
		private ImageDataModel imageDataModel = ImageDataModel.Instanse;


		/// <summary>
		/// One adjustment entry. Because it is a struct held in List&lt;T&gt;, the indexer returns
		/// a copy: every edit in this class reads the entry, changes the copy and writes it back to
		/// the same index, and skipping the write-back loses the change.
		/// </summary>
		private struct ColorData
		{
			/// <summary>
			/// Base, limits and adjustment are stored in 16.16 fixed point; lowerHSL.Hue can be
			/// negative, e.g. -20 degrees for a base of 10, to express a window that wraps past 0.
			/// </summary>
			public HSL	baseHSL;
			public HSL	upperHSL;
			public HSL 	lowerHSL;
			public HSL	reviseHSL;
			/// <summary>
			/// Kept in whole units rather than fixed point: the presets set it without UpHSL and
			/// the PF3 packers copy it unchanged.
			/// </summary>
			public HSL	smoothHSL;
			/// <summary>
			/// Only checked entries are packed by MakePartialInfo and the PF3 packers;
			/// MakePartialInfoAllItem packs every entry.
			/// </summary>
			public bool	isChecked;
			/// <summary>
			/// False for an entry added from a color or through the two-argument AddColorData until
			/// it is edited; IsDeleteItemBeforeAddItem lets the next add replace such an entry when
			/// it is the selected last one.
			/// </summary>
			public bool	OnceChange;
			/// <summary>
			/// Color space the fixed-point values are expressed in, passed to the native converter
			/// as the source space; readers convert a copy when it differs from the image model's,
			/// setters convert the entry and update this field.
			/// </summary>
			public uint	colorSpace;
		}

		/// <summary>
		/// User entries; SelectedIndex indexes this list.
		/// </summary>
		private List<ColorData> colorDataList;
		/// <summary>
		/// Entries packed and serialized ahead of the user entries; BasePartialDataNum gives how
		/// many there are.
		/// </summary>
		private List<ColorData> baseColorDataList;
		/// <summary>
		/// Six preset hue entries, indexed by SelectedIndexDefColor.
		/// </summary>
		private List<ColorData> definedColorDataList;

		/// <summary>
		/// 部分調整バー.
		/// </summary>
		private enum PSE_ENUM_DATA_MEAN
		{
			/// <summary>
			/// These values are written into the packed arrays as the tag in front of each hue,
			/// saturation, luminance triple, so their numbers must stay as they are.
			/// </summary>
			kPseDataMeaning_BaseValue = 0,		///< 基準色.
			kPseDataMeaning_LowerLimit,			///< 下限色.
			kPseDataMeaning_UpperLimit,			///< 上限色.
			kPseDataMeaning_ChangedAmount,		///< 調整量色.
			kPseDataMeaning_TargetValue,		///< 調整ターゲット色.
			kPseDataMeaning_SmoothValue,		///< 境界色.
		}

		/// <summary>
		/// 色相面上の部分調整の対象設定モード
		/// </summary>
		public enum ColorMode
		{
			/// <summary>
			/// Base through Revise are 0 to 3 in this order; the checks 0 &lt;= mode &lt;=
			/// kColorMode_ReviseHSL in the getters and setters rely on it, which leaves
			/// kColorMode_SmoothHSL (4) outside them.
			/// </summary>
			kColorMode_BaseHSL,		///< HSLテーブルの基準色相の時.
			kColorMode_UpperHSL,	///< HSLテーブルの上限色相の時.
			kColorMode_LowerHSL,	///< HSLテーブルの下限色相の時.
			kColorMode_ReviseHSL,	///< HSLテーブルの調整量色相の時.
			kColorMode_SmoothHSL,	///< 境界色相の時.
		}

		/// <summary>
		/// HSL面上の部分調整の対象設定モード.
		/// </summary>
		public enum ColorMode_HSL
		{
			/// <summary>
			/// Cast to int and passed to the native limit routines as the input type, so the
			/// numeric order is part of that interface.
			/// </summary>
			kColorMode_BaseHSL_Hue = 0,		///< HSLテーブルの基準色相.
			kColorMode_BaseHSL_Sat,			///< HSLテーブルの基準彩度.
			kColorMode_BaseHSL_Luminance,	///< HSLテーブルの基準輝度.
			kColorMode_LowerHSL_Hue,		///< HSLテーブルの下限色相.
			kColorMode_LowerHSL_Sat,		///< HSLテーブルの下限彩度.
			kColorMode_LowerHSL_Luminance,	///< HSLテーブルの下限輝度.
			kColorMode_UpperHSL_Hue,		///< HSLテーブルの上限色相.
			kColorMode_UpperHSL_Sat,		///< HSLテーブルの上限彩度.
			kColorMode_UpperHSL_Luminance,	///< HSLテーブルの上限輝度.
			kColorMode_ReviseHSL_Hue,		///< HSLテーブルの調整量色相.
			kColorMode_ReviseHSL_Sat,		///< HSLテーブルの調整量彩度.
			kColorMode_ReviseHSL_Luminance,	///< HSLテーブルの調整量輝度.
			kColorMode_SmoothHSL_Hue,		///< 境界色相.
			kColorMode_SmoothHSL_Sat,		///< 境界彩度.
			kColorMode_SmoothHSL_Luminance	///< 境界輝度.
		}

		private enum PSE_ENUM_PARTIAL_METHOD
		{
			kPsePartialMethod_Type1 = 0,	///< 色相面上の部分調整.
			kPsePartialMethod_Type2,		///< HSL面上の部分調整.
			kPsePartialMethod_SixAxis,		///< ６軸補正.
		}

		/// <summary>
		/// 部分調整データ構造体.
		/// </summary>
		public struct PSE_WORK_PARTIAL_INFO
		{
			/// <summary>
			/// 調整データの保有数.
			/// </summary>
			int DataSetNum;

			/// <summary>
			/// 部分調整データ構造体.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
			PSE_WORK_PARTIAL_DATA_SET	DataSetList;
		}
		
		/// <summary>
		/// 各項目の制御を保持する構造体
		/// </summary>
		public struct PSE_WORK_PARTIAL_DATA_SET
		{
			/// <summary>
			///  チェックボックスの制御.
			///	 0はチェックされていない（調整は行わない）状態。 1はチェックが付いている（調整が行われる）状態.
			/// </summary>
			int		check;

			/// <summary>
			/// 表示色の制御.
			/// 0は表示色を削除する。1は表示色を表示する。
			/// </summary>
			int		display;

			/// <summary>
			/// enableは理由があって廃止になった.
			/// 0は無効。1は有効
			/// </summary>
			int		enable;

			/// <summary>
			/// Labの値.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			PSE_LAB_POINT []	DataList;
		}

		
		/// <summary>
		/// 部分調整項目の最大サイズ
		/// </summary>
		private int	kMaxItemCount = 100;

		/// <summary>
		/// Index into colorDataList, or -1 for none; the setter does not check the range, and every
		/// member that reads the selected entry indexes the list with it directly.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return selectedIndex;
			}

			set
			{
				selectedIndex = value;
			}
		}

		/// <summary>
		/// True for any set index, even one past the end; only -1 counts as no entry.
		/// </summary>
		public bool FPartialData
		{
			get
			{
				if (selectedIndex == -1)
				{
					return false;
				}
				else
				{
					return true;
				}
				
			}
		}

		public int Count
		{
			get
			{
				return colorDataList.Count;
			}
		}

		/// <summary>
		/// Index into definedColorDataList used by SetHSLDataForDefColor and GetHSLDataForDefColor;
		/// it starts at -1, so those two throw from the list indexer until it is set, or reset to 0
		/// by DeleteAllData or SetWorkPartialData.
		/// </summary>
		public int SelectedIndexDefColor
		{
			get
			{
				return selectedIndexDefColor;
			}

			set
			{
				selectedIndexDefColor = value;
			}
		}

		public int CountDefColor
		{
			get
			{
				return definedColorDataList.Count;
			}
		}

		/// <summary>
		/// Number of leading records that belong to baseColorDataList: SetWorkPartialData and
		/// SetWorkPartialDataForPF3 split incoming records with it, so it must be set before they
		/// are called, and the packers loop up to it over baseColorDataList.
		/// </summary>
		public int BasePartialDataNum
		{
			get
			{
				return basePartialDataNum;
			}
			set
			{
				basePartialDataNum = value;
			}
		}

		private int selectedIndex = -1;
		private int selectedIndexDefColor = -1;
		private int basePartialDataNum = 0;
		/// <summary>
		/// Defaults for a new entry: lower limit at saturation and luminance 0, upper at 100, and a
		/// hue window of kDefaultHue degrees on each side of the base.
		/// </summary>
		private int kDefaultLowerSaturation = 0;
		private int kDefaultLowerLuminance = 0;
		private int kDefaultHue = 30;
		private int kDefaultUpperSaturation = 100;
		private int kDefaultUpperLuminance = 100;
		
		/// <summary>
		/// Number of fractional bits in the stored values: one whole unit is 1 &lt;&lt; 16 = 65536,
		/// so 30 degrees is stored as 1966080.
		/// </summary>
		private int kColorAccuracy = 16;

		/// <summary>
		/// Clamp ranges applied by the Down conversions after rounding back to whole units.
		/// </summary>
		private int kMinSaturation = 0;
		private int kMaxSaturation = 100;
		private int kMinHue = 0;
		private int kMaxHue = 359;
		private int kMinLuminance = 0;
		private int kMaxLuminance = 100;
		private int kMinL = 0;
		private int	kMaxL = 100;
		private int	kMina = -128;
		private int	kMaxa =  128;
		private int kMinb = -128;
		private int	kMaxb =  128;
		private int kMinRGB = 0;
		private int kMaxRGB = 255;

		/// <summary>
		/// Exchanged with the native converters in the same 16.16 fixed point as the HSL values,
		/// via UpRGB and DownRGB.
		/// </summary>
		public struct PSE_RGB_POINT
		{
			public int		R;
			public int		G;
			public int		B;
		}

		/// <summary>
		/// LABデータ構造体
		/// </summary>
		public struct PSE_LAB_POINT
		{
			/// <summary>
			/// Fixed point when exchanged with the native routines, whole units after DownLab.
			/// </summary>
			public int	L;
			public int	a;
			public int	b;
		}

		/// <summary>
		/// Starts with no user or base entries and no selection, then fills the six preset hue
		/// entries.
		/// </summary>
		public PartialDataModel()
		{
			colorDataList = new List<ColorData>();
			baseColorDataList = new List<ColorData>();
			definedColorDataList = new List<ColorData>();
			
			InitDefinedColorList();
		}

		/// <summary>
		/// These limiters take whole-unit HSL values: callers pass DownHSL results and the mode
		/// cast from ColorMode_HSL.
		/// </summary>
		[DllImport("WorkData.dll")]
		public static extern int LimitInputValueOnHS(int inPutColorType, int inPutColorValue, HSL baseHSL, HSL lowerHSL, HSL upperHSL);
		[DllImport("WorkData.dll")]
		public static extern void LimitChangeValue(int inPutColorType,bool bPriorityToL, HSL baseHSL, HSL lowerHSL, HSL upperHSL, ref HSL ioChangeHSL);
		[DllImport("WorkData.dll")]
		public static extern void LimitHSLColor(ref HSL ioHSL, int bPriorityToL);

		[DllImport("MLib.dll")]
		public static extern void MLIBconvertRGBtoLABforDotNet(uint in_R,uint in_G,uint in_B,int in_RGBBit,int in_ColorSpace,ref PSE_LAB_POINT out_LABPoint);

		/// <summary>
		/// どちらかが0の場合は、0が返ってくる。
		/// </summary>
		/// <param name="mode"></param>
		/// <returns></returns>
		public int GetHSLData(ColorMode_HSL mode)
		{
			// Reads copies of the selected entry's values, so the conversion below changes only
			// these locals and the stored entry keeps its own color space.
			HSL tmpBaseHSL = colorDataList[selectedIndex].baseHSL;
			HSL tmpUpperHSL = colorDataList[selectedIndex].upperHSL;
			HSL tmpLowerHSL = colorDataList[selectedIndex].lowerHSL;
			HSL tmpReviseHSL = colorDataList[selectedIndex].reviseHSL;

			// When the entry was computed in another color space, the copies are converted to the
			// current one before rounding, so the caller sees values for the image's present
			// space.
			if(colorDataList[selectedIndex].colorSpace != imageDataModel.ColorSpace)
			{
				HSLSettoHSLSetWithHighAccuracy((int)colorDataList[selectedIndex].colorSpace,(int)imageDataModel.ColorSpace,
					ref tmpBaseHSL,ref tmpLowerHSL,ref tmpUpperHSL,ref tmpReviseHSL);
			}
				
			// Base and limit components go through DownHSL, which wraps hue into 0..359 and
			// clamps; the adjustment goes through DownHSLWithRevise, which keeps the sign, so an
			// adjustment of -5 degrees stays -5. Smooth modes match no case and fall through to 0.
			switch (mode)
			{
				case ColorMode_HSL.kColorMode_BaseHSL_Hue:							///< HSLテーブルの基準色相.
					return DownHSL(tmpBaseHSL).Hue;
					
				case ColorMode_HSL.kColorMode_UpperHSL_Hue:							///< HSLテーブルの上限色相.
					return DownHSL(tmpUpperHSL).Hue;
					
				case ColorMode_HSL.kColorMode_LowerHSL_Hue:							///< HSLテーブルの下限色相.
					return DownHSL(tmpLowerHSL).Hue;

				case ColorMode_HSL.kColorMode_ReviseHSL_Hue:						///< HSLテーブルの調整量色相.
					return DownHSLWithRevise(tmpReviseHSL).Hue;
						
				case ColorMode_HSL.kColorMode_BaseHSL_Sat:
					return DownHSL(tmpBaseHSL).Saturation;
					
				case ColorMode_HSL.kColorMode_UpperHSL_Sat:
					return DownHSL(tmpUpperHSL).Saturation;

				case ColorMode_HSL.kColorMode_LowerHSL_Sat:
					return DownHSL(tmpLowerHSL).Saturation;

				case ColorMode_HSL.kColorMode_ReviseHSL_Sat:
					return DownHSLWithRevise(tmpReviseHSL).Saturation;
						
				case ColorMode_HSL.kColorMode_BaseHSL_Luminance:
					return DownHSL(tmpBaseHSL).Luminance;
					
				case ColorMode_HSL.kColorMode_UpperHSL_Luminance:
					return DownHSL(tmpUpperHSL).Luminance;

				case ColorMode_HSL.kColorMode_LowerHSL_Luminance:
					return DownHSL(tmpLowerHSL).Luminance;

				case ColorMode_HSL.kColorMode_ReviseHSL_Luminance:
					return DownHSLWithRevise(tmpReviseHSL).Luminance;
			}
			return 0;
		}

		/// <summary>
		/// Same conversion as the single-component overload but returns a whole HSL;
		/// kColorMode_SmoothHSL fails the range check and yields a default HSL with every component
		/// 0.
		/// </summary>
		public HSL GetHSLData(ColorMode mode)
		{
			if (0 <= mode && ColorMode.kColorMode_ReviseHSL >= mode)
			{
				HSL tmpBaseHSL = colorDataList[selectedIndex].baseHSL;
				HSL tmpUpperHSL = colorDataList[selectedIndex].upperHSL;
				HSL tmpLowerHSL = colorDataList[selectedIndex].lowerHSL;
				HSL tmpReviseHSL = colorDataList[selectedIndex].reviseHSL;

				if(colorDataList[selectedIndex].colorSpace != imageDataModel.ColorSpace)
				{
					HSLSettoHSLSetWithHighAccuracy((int)colorDataList[selectedIndex].colorSpace,(int)imageDataModel.ColorSpace,
						ref tmpBaseHSL,ref tmpLowerHSL,ref tmpUpperHSL,ref tmpReviseHSL);
				}
				
				switch (mode)
				{
					case ColorMode.kColorMode_BaseHSL :
						return DownHSL(tmpBaseHSL);
					
					case ColorMode.kColorMode_UpperHSL :
						return DownHSL(tmpUpperHSL);
					
					case ColorMode.kColorMode_LowerHSL :
						return DownHSL(tmpLowerHSL);

					case ColorMode.kColorMode_ReviseHSL :
						return DownHSLWithRevise(tmpReviseHSL);
				}
			}
			return new HSL();			
		}


		/// <summary>
		/// Like GetHSLData(ColorMode) but returns the converted values still in fixed point, which
		/// GetRGBData and GetLabData feed straight to the native converters so the only rounding
		/// happens in DownRGB or DownLab.
		/// </summary>
		public HSL GetHSLDataWithHighAccuracy(ColorMode mode)
		{
			if (0 <= mode && ColorMode.kColorMode_ReviseHSL >= mode)
			{
				HSL tmpBaseHSL = colorDataList[selectedIndex].baseHSL;
				HSL tmpUpperHSL = colorDataList[selectedIndex].upperHSL;
				HSL tmpLowerHSL = colorDataList[selectedIndex].lowerHSL;
				HSL tmpReviseHSL = colorDataList[selectedIndex].reviseHSL;

				if(colorDataList[selectedIndex].colorSpace != imageDataModel.ColorSpace)
				{
					HSLSettoHSLSetWithHighAccuracy((int)colorDataList[selectedIndex].colorSpace,(int)imageDataModel.ColorSpace,
						ref tmpBaseHSL,ref tmpLowerHSL,ref tmpUpperHSL,ref tmpReviseHSL);
				}
				
				switch (mode)
				{
					case ColorMode.kColorMode_BaseHSL :
						return tmpBaseHSL;
					
					case ColorMode.kColorMode_UpperHSL :
						return tmpUpperHSL;
					
					case ColorMode.kColorMode_LowerHSL :
						return tmpLowerHSL;

					case ColorMode.kColorMode_ReviseHSL :
						return tmpReviseHSL;
				}
			}

			return new HSL();			
		}

		/// <summary>
		/// Color of the selected entry's base value in the current color space, rounded and clamped
		/// to 0..255 by DownRGB.
		/// </summary>
		public Color GetRGBData()
		{
			PSE_RGB_POINT rgbPoint = new PSE_RGB_POINT();
			HSLtoRGBWithHighAccuracy(GetHSLDataWithHighAccuracy(ColorMode.kColorMode_BaseHSL), ref rgbPoint);
			return DownRGB(rgbPoint);
		}

		/// <summary>
		/// Same as GetRGBData but for any index, with no selection needed; the index must be in
		/// range.
		/// </summary>
		public Color GetRGBData(int index)
		{
			HSL tmpBaseHSL = colorDataList[index].baseHSL;
			HSL tmpUpperHSL = colorDataList[index].upperHSL;
			HSL tmpLowerHSL = colorDataList[index].lowerHSL;
			HSL tmpReviseHSL = colorDataList[index].reviseHSL;

			if(colorDataList[index].colorSpace != imageDataModel.ColorSpace)
			{
				HSLSettoHSLSetWithHighAccuracy((int)colorDataList[index].colorSpace,(int)imageDataModel.ColorSpace,
					ref tmpBaseHSL,ref tmpLowerHSL,ref tmpUpperHSL,ref tmpReviseHSL);
			}

			PSE_RGB_POINT rgbPoint = new PSE_RGB_POINT();
			HSLtoRGBWithHighAccuracy(tmpBaseHSL, ref rgbPoint);
			return DownRGB(rgbPoint);
		}

		public bool GetChecked(int index)
		{
			return colorDataList[index].isChecked;
		}

		/// <summary>
		/// Lab of the selected base color computed in the image model's current color space, then
		/// rounded and clamped by DownLab.
		/// </summary>
		public PSE_LAB_POINT GetLabData()
		{
			PSE_LAB_POINT labPoint = new PSE_LAB_POINT();
			HSLtoLabWithHighAccuracy((int)imageDataModel.ColorSpace, GetHSLDataWithHighAccuracy(ColorMode.kColorMode_BaseHSL), ref labPoint);
			return DownLab(labPoint);
		}

		/// <summary>
		/// 与えられた引数が０～３ならば、対応したHSLデータが更新される。
		/// 調整量(Revise)モードの場合引数は各値のChangedAmount。
		/// それ以外ならBaseValue。
		/// </summary>
		public void SetHSLData(ColorMode mode, int inVal1, int inVal2, int inVal3)
		{
			// Set before the range check, so a kColorMode_SmoothHSL call, which changes nothing,
			// still marks the data as needing saving.
			imageDataModel.FCheckPSFileSave = true;

			// Becomes the luminance-priority flag handed to LimitChangeValue; only the adjustment
			// case changes it.
			uint boolInit = 0;
			if (0 <= mode && ColorMode.kColorMode_ReviseHSL >= mode)
			{
				ColorData	data = colorDataList[selectedIndex];

				// 現像モデルの色空間（colorSpace）を使って、データ処理空間の色空間データをpartialDataに設定する.
				// The input is in the current space, so the entry is converted before it is written.
				if(data.colorSpace != imageDataModel.ColorSpace)
				{
					HSLSettoHSLSetWithHighAccuracy((int)data.colorSpace,(int)imageDataModel.ColorSpace,
						ref data.baseHSL,ref data.lowerHSL,ref data.upperHSL,ref data.reviseHSL);

					data.colorSpace = imageDataModel.ColorSpace;
				}

				//HSLに入力値入力値（inVal)を設定
				HSL	hsl = new HSL();
				hsl.Hue = inVal1; 
				hsl.Saturation = inVal2;
				hsl.Luminance = inVal3;
				// The whole-unit input is scaled to fixed point, e.g. 30 degrees becomes 1966080;
				// base and limit modes store it as is, without limiting.
				HSL changedHSL = UpHSL(hsl);

				// 入力値をセットする
				switch (mode)
				{
					case ColorMode.kColorMode_BaseHSL:		// ベースHSL
						data.baseHSL.Hue = changedHSL.Hue;
						data.baseHSL.Saturation = changedHSL.Saturation;
						data.baseHSL.Luminance = changedHSL.Luminance;
						break;
					case ColorMode.kColorMode_UpperHSL:		// アッパーHSL
						data.upperHSL.Hue = changedHSL.Hue;
						data.upperHSL.Saturation = changedHSL.Saturation;
						data.upperHSL.Luminance = changedHSL.Luminance;
						break;
					case ColorMode.kColorMode_LowerHSL:		// ロワーHSL
						data.lowerHSL.Hue = changedHSL.Hue;
						data.lowerHSL.Saturation = changedHSL.Saturation;
						data.lowerHSL.Luminance = changedHSL.Luminance;
						break;
					case ColorMode.kColorMode_ReviseHSL:	// リバイズHSL
					{
						// The native limiter is told which component the user changed, and hue
						// is the default when nothing differs.
						int inputType = (int)ColorMode_HSL.kColorMode_ReviseHSL_Hue;
						boolInit = 0;

						// 色相の入力ならば色相を優先して補正
						if (data.reviseHSL.Hue != changedHSL.Hue)
						{
							// Components are compared in fixed point, so a stored adjustment with
							// a fraction left by a color space conversion counts as changed even
							// when the whole-unit input matches it; hue is tested first and wins
							// when several differ.
							inputType = (int)ColorMode_HSL.kColorMode_ReviseHSL_Hue;
							boolInit = 0;
						}
						// 彩度が入力された場合は輝度を優先する.
						else if( data.reviseHSL.Saturation != changedHSL.Saturation )
						{
							inputType = (int)ColorMode_HSL.kColorMode_ReviseHSL_Sat;

							// With Shift held or the image model's FReviseMoveL set, a saturation
							// edit is limited with luminance priority; otherwise without it.
							if(imageDataModel.FPushShiftButton || imageDataModel.FReviseMoveL)
							{
								boolInit = 1;
							}
							else
							{
								boolInit = 0;
							}

						}
						// 輝度が入力された場合は初期化.
						else if( data.reviseHSL.Luminance != changedHSL.Luminance )
						{
							inputType = (int)ColorMode_HSL.kColorMode_ReviseHSL_Luminance;

							// A luminance edit is the reverse: luminance priority unless Shift is
							// held.
							if(imageDataModel.FPushShiftButton)
							{
								boolInit = 0;
							}
							else
							{
								boolInit = 1;
							}

						}

						// The limiter gets the whole-unit input in hsl and the entry's base and
						// limits rounded by DownHSL, and may rewrite hsl; the result is scaled
						// back up, so the stored adjustment is a whole number of units.
						LimitChangeValue(inputType,(boolInit==1),
							DownHSL(data.baseHSL), DownHSL(data.lowerHSL), DownHSL(data.upperHSL), ref hsl);

						changedHSL = UpHSL(hsl);
						data.reviseHSL.Hue = changedHSL.Hue;
						data.reviseHSL.Saturation = changedHSL.Saturation;
						data.reviseHSL.Luminance = changedHSL.Luminance;
						break;
					}
				}

				// 2014/09/09 between mモードおよび、色相面上の部分調整ではOnceChange = trueとする.
				// 手動で変更して、デフォルトに戻した場合は手動で入力した値のみ残すための処理
				data.OnceChange = true;
				// Writes the changed copy back; without this the list keeps the old struct value.
				colorDataList[selectedIndex] = data;
			}

			return;
		}

		/// <summary>
		/// Compares the raw fixed-point hues of the selected entry, so a lower hue stored below
		/// zero, such as -20 degrees for a base of 10, counts as smaller than any non-negative
		/// upper hue.
		/// </summary>
		private bool IsUpperHueBiggerThanLowerHue()
		{
			HSL upperHSL = colorDataList[selectedIndex].upperHSL;
			HSL lowerHSL = colorDataList[selectedIndex].lowerHSL;
			if (upperHSL.Hue > lowerHSL.Hue)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same raw fixed-point comparison, between the selected entry's upper and base hue.
		/// </summary>
		private bool IsUpperHueBiggerThanBaseHue()
		{
			HSL upperHSL = colorDataList[selectedIndex].upperHSL;
			HSL baseHSL = colorDataList[selectedIndex].baseHSL;
			if (upperHSL.Hue > baseHSL.Hue)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// LIBRARY_FUNC (void) MLIBlimitHSLColor(PSE_HSL_POINT* ioHSL,uint32 bPriorityToL);
		/// 色相・彩度・輝度を色として表現できる下限を処理を実行する
		/// ヒューと彩度→輝度優先
		/// 
		/// </summary>
		/// <param name="hue"></param>
		/// <param name="sat"></param>
		/// <param name="l"></param>
		/// <param name="fL"></param>
		/// <returns></returns>
		public int LimitHSLColor(int hue, int sat, int l, int fL)
		{
			// Wraps the native limiter for whole-unit values: with fL equal to 1 it returns the
			// resulting saturation, otherwise the resulting luminance, matching how SetHSLData
			// below passes 1 after setting luminance and 0 after setting saturation.
			HSL inHSL = new HSL();
			inHSL.Hue = hue;
			inHSL.Saturation = sat;
			inHSL.Luminance = l;

			LimitHSLColor(ref inHSL, fL);

			if (1 == fL)
			{
				return inHSL.Saturation;
			}
			return inHSL.Luminance;
		}


		/// <summary>
		/// HSL面上の部分調整の値を設定する.
		/// </summary>
		/// <param name="mode"></param>
		/// <param name="inVal"></param>
		public void SetHSLData(ColorMode_HSL mode, int inVal)
		{
			// Unlike the getters, the stored entry itself is converted and retagged with the
			// current color space, so later reads of it need no conversion.
			imageDataModel.FCheckPSFileSave = true;

			ColorData	data = colorDataList[selectedIndex];

			if(data.colorSpace != imageDataModel.ColorSpace)
			{
				HSLSettoHSLSetWithHighAccuracy((int)data.colorSpace,(int)imageDataModel.ColorSpace,
					ref data.baseHSL,ref data.lowerHSL,ref data.upperHSL,ref data.reviseHSL);

				data.colorSpace = imageDataModel.ColorSpace;
			}
			
			// Works in whole units: DownHSL wraps and clamps the base and limits, so a lower hue
			// stored as -20 degrees is written back below as 340.
			HSL tmpBaseHSL = DownHSL(data.baseHSL);
			HSL tmpUpperHSL = DownHSL(data.upperHSL);
			HSL tmpLowerHSL = DownHSL(data.lowerHSL);
			HSL tmpReviseHSL = DownHSLWithRevise(data.reviseHSL);

			if (mode == ColorMode_HSL.kColorMode_BaseHSL_Hue || ColorMode_HSL.kColorMode_BaseHSL_Sat == mode 
				|| ColorMode_HSL.kColorMode_BaseHSL_Luminance  == mode)
			{
				// Only the three base modes are limited here, with the native routine checking
				// inVal against the entry's current base and limits; the other modes take inVal as
				// given in the switch below.
				inVal = LimitInputValueOnHS((int)mode, inVal, tmpBaseHSL, tmpLowerHSL,tmpUpperHSL );

				if (ColorMode_HSL.kColorMode_BaseHSL_Sat == mode)
				{
					// 制御の鬼
					tmpBaseHSL.Saturation = inVal;
					// After a saturation change the limiter is called with 0, adjusting luminance;
					// if the base luminance then leaves the lower-to-upper range, the limit on
					// that side moves one unit past it, e.g. base 20 with lower 25 makes lower 19.
					LimitHSLColor(ref tmpBaseHSL, 0);

					if (tmpBaseHSL.Luminance < tmpLowerHSL.Luminance)
					{
						tmpLowerHSL.Luminance = tmpBaseHSL.Luminance - 1;
					}
					else if (tmpBaseHSL.Luminance > tmpUpperHSL.Luminance)
					{
						tmpUpperHSL.Luminance = tmpBaseHSL.Luminance + 1;
					}
				}
				else if (ColorMode_HSL.kColorMode_BaseHSL_Luminance == mode)
				{
					// 制御の鬼.
					tmpBaseHSL.Luminance = inVal;
					// After a luminance change the limiter is called with 1, adjusting saturation;
					// only the lower saturation limit is pushed, to one below the base.
					LimitHSLColor(ref tmpBaseHSL, 1);
					// アッパーの下限は等しい色でも認める
					if (tmpBaseHSL.Saturation < tmpLowerHSL.Saturation)
					{
						tmpLowerHSL.Saturation = tmpBaseHSL.Saturation - 1;
					}
				}
				else
				{
					tmpBaseHSL.Hue = inVal;
				}
			}

			// Base modes were handled above and match no case here.
			switch (mode)
			{
					case ColorMode_HSL.kColorMode_UpperHSL_Hue:						///< HSLテーブルの上限色相.
						tmpUpperHSL.Hue = inVal;
						break;

					case ColorMode_HSL.kColorMode_LowerHSL_Hue:						///< HSLテーブルの下限色相.
						tmpLowerHSL.Hue = inVal;
						break;

					case ColorMode_HSL.kColorMode_ReviseHSL_Hue:					///< HSLテーブルの調整量色相.
						tmpReviseHSL.Hue = inVal;
						break;
						
					case ColorMode_HSL.kColorMode_UpperHSL_Sat:						
						tmpUpperHSL.Saturation = inVal;
						break;

					case ColorMode_HSL.kColorMode_LowerHSL_Sat:				
						tmpLowerHSL.Saturation = inVal;
						break;

					case ColorMode_HSL.kColorMode_ReviseHSL_Sat:			
						tmpReviseHSL.Saturation = inVal;
						break;
						
					case ColorMode_HSL.kColorMode_UpperHSL_Luminance:						
						tmpUpperHSL.Luminance = inVal;
						break;

					case ColorMode_HSL.kColorMode_LowerHSL_Luminance:
						tmpLowerHSL.Luminance = inVal;
						break;

					case ColorMode_HSL.kColorMode_ReviseHSL_Luminance:
						tmpReviseHSL.Luminance = inVal;
						break;
			}


			// All four values are stored back from whole units, so this edit also rounds away any
			// fraction in the other three values of the entry.
			data.baseHSL = UpHSL(tmpBaseHSL);
			data.upperHSL = UpHSL(tmpUpperHSL);
			data.lowerHSL = UpHSL(tmpLowerHSL);
			data.reviseHSL = UpHSL(tmpReviseHSL);
			data.OnceChange = true;
			colorDataList[selectedIndex] = data;

			// Re-applies the adjustment through the mode-based setter. Since data.reviseHSL now
			// equals the scaled inputs, no component differs there, so it limits with the hue
			// input type and no luminance priority against the new base and limits, then stores
			// the result.
			SetHSLData(ColorMode.kColorMode_ReviseHSL,
				tmpReviseHSL.Hue,tmpReviseHSL.Saturation,tmpReviseHSL.Luminance);
		}

		/// <summary>
		/// Read-modify-write of the selected entry; unlike the setters above, the save flag is not
		/// set here.
		/// </summary>
		public bool Checked
		{
			get
			{
				return colorDataList[selectedIndex].isChecked;
			}

			set
			{
				ColorData	data = colorDataList[selectedIndex];
				data.isChecked = value;
				colorDataList[selectedIndex] = data;
			}
		}

		/// <summary>
		/// Converts whole-unit RGB 0..255 through fixed point; the HSL and RGB conversions take no
		/// color space, while the Lab ones below use the image model's current one.
		/// </summary>
		public HSL RGBToHSL(Color col)
		{
			HSL tmpHSL = new HSL();
			RGBtoHSLWithHighAccuracy(UpRGB(col), ref tmpHSL);
			return DownHSL(tmpHSL);
		}

		public PSE_LAB_POINT RGBToLab(Color col)
		{
			PSE_LAB_POINT tmpLab = new PSE_LAB_POINT();
			RGBtoLabWithHighAccuracy((int)imageDataModel.ColorSpace, UpRGB(col), ref tmpLab);
			return DownLab(tmpLab);
		}
		public Color HSLToRGB(HSL hsl)
		{
			PSE_RGB_POINT tmpRGB = new PSE_RGB_POINT();
			HSLtoRGBWithHighAccuracy(UpHSL(hsl), ref tmpRGB);
			return DownRGB(tmpRGB);
		}

		public HSL LABToHSL(PSE_LAB_POINT lab)
		{
			HSL	tmpHSL = new HSL();
			LabtoHSLWithHighAccuracy((int)imageDataModel.ColorSpace, UpLab(lab), ref tmpHSL);
			return DownHSL(tmpHSL);
		}

		public Color LabToRGB(PSE_LAB_POINT lab)
		{
			PSE_RGB_POINT tmpRGB = new PSE_RGB_POINT();
			LabtoRGBWithHighAccuracy((int)imageDataModel.ColorSpace, UpLab(lab), ref tmpRGB);
			return DownRGB(tmpRGB);
		}

		public PSE_LAB_POINT HSLToLAB(HSL hsl)
		{
			PSE_LAB_POINT tmpLab = new PSE_LAB_POINT();
			HSLtoLabWithHighAccuracy((int)imageDataModel.ColorSpace, UpHSL(hsl),ref tmpLab);
			return DownLab(tmpLab);
		}

		[DllImport("WorkData.dll", EntryPoint = "HSLSettoHSLSetWithHighAccuracy")]
		public static extern void HSLSettoHSLSetWithHighAccuracy(int srcColorSpace, int dstColorSpace,ref HSL baseHSL,ref HSL lowerHSL,ref HSL upperHSL,ref HSL changeHSL);
		[DllImport("WorkData.dll", EntryPoint = "HSLtoRGBWithHighAccuracy")]
		public static extern void HSLtoRGBWithHighAccuracy(HSL inHSL, ref PSE_RGB_POINT outRGB);
		[DllImport("WorkData.dll", EntryPoint = "HSLtoLabWithHighAccuracy")]
		public static extern void HSLtoLabWithHighAccuracy(int inColorSpace, HSL inHSL, ref PSE_LAB_POINT outLab);
		[DllImport("WorkData.dll", EntryPoint = "RGBtoHSLWithHighAccuracy")]
		public static extern void RGBtoHSLWithHighAccuracy(PSE_RGB_POINT inRGB, ref HSL outHSL);
		[DllImport("WorkData.dll", EntryPoint = "RGBtoLabWithHighAccuracy")]
		public static extern void RGBtoLabWithHighAccuracy(int inColorSpace, PSE_RGB_POINT inRGB, ref PSE_LAB_POINT outLab);
		[DllImport("WorkData.dll", EntryPoint = "LabtoHSLWithHighAccuracy")]
		public static extern void LabtoHSLWithHighAccuracy(int inColorSpace, PSE_LAB_POINT inLab, ref HSL outHSL);
		[DllImport("WorkData.dll", EntryPoint = "LabtoRGBWithHighAccuracy")]
		public static extern void LabtoRGBWithHighAccuracy(int inColorSpace, PSE_LAB_POINT inLab, ref PSE_RGB_POINT outRGB);

		/// <summary>
		/// 色補正の時にMlibに比較する値がUIに表示されている各色の設定から調整量を求めているので、調整量から比較する値を求めている。
		/// </summary>
		/// <param name="baseHSL"></param>
		/// <param name="lowerHSL"></param>
		/// <param name="upperHSL"></param>
		/// <param name="changeHSL"></param>
		[DllImport("WorkData.dll", EntryPoint = "convertUIValueToMlibValue")]
		public static extern void convertUIValueToMlibValue(ref HSL baseHSL, ref HSL lowerHSL, ref HSL upperHSL, ref HSL changeHSL);

		/// <summary>
		/// Image に含まれる色のうち、 カレントの部分調整色よりも優先度が高い色に属する画素
		/// </summary>
		/// <param name="w"></param>
		/// <param name="h"></param>
		/// <param name="stride"></param>
		/// <param name="buffer"></param>
		/// <param name="partialInfo"></param>
		[DllImport("WorkData.dll")]
		public static extern void conflictWarningImage(int w,int h,int stride,
			IntPtr buffer,IntPtr partialInfo, int index, int[] outConflictIndexList);
		[DllImport("WorkData.dll")]
		public static extern void conflictWarningImageEx(int w,int h,int stride,
			IntPtr buffer,IntPtr partialInfo,int[] inCheckOnOffList, int index, int[] outConflictIndexList);
		
		/// <summary>
		/// Locks the whole bitmap as 24-bit RGB and passes its pixels, every entry packed by
		/// MakePartialInfoAllItem whether checked or not, a 1/0 checked list and the selected index
		/// to the native routine, which fills one int per user entry.
		/// </summary>
		public int[] CheckRepeatColorData(Bitmap bmp)
		{
				// One result slot and one check flag per user entry, both indexed like
				// colorDataList.
				int[] outRepColorIndex = new int[colorDataList.Count];
				int[] inCheckOnOffList = new int[colorDataList.Count];
				
				// Read
				BitmapData d=bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite,PixelFormat.Format24bppRgb);

				
				// 処理用の部分調整設定パラメータを取得する
				int[] workPartialInfo           = MakePartialInfoAllItem(imageDataModel.ColorSpace);
				// The packed array is copied into unmanaged memory for the native call and freed
				// right after it, before the bitmap is unlocked.
				IntPtr	nativeWorkPartialInfo   = Marshal.AllocHGlobal(sizeof(int) * workPartialInfo.Length);
				Marshal.Copy(workPartialInfo, 0, nativeWorkPartialInfo, workPartialInfo.Length);
				
				for(int i=0; i<colorDataList.Count ;i++)
				{
					if(colorDataList[i].isChecked == true)
					{
						inCheckOnOffList[i] = 1;
					}
					else
					{
						inCheckOnOffList[i] = 0;
					}
				}
				
				conflictWarningImageEx(d.Width, 
					d.Height, 
					d.Stride, 
					d.Scan0,
                    nativeWorkPartialInfo,
					inCheckOnOffList,
					selectedIndex,
					outRepColorIndex);

				Marshal.FreeHGlobal(nativeWorkPartialInfo);

				// Finalize
				bmp.UnlockBits(d);

				return outRepColorIndex;			
		}

		/// <summary>
		/// Below 100 entries adding is always allowed; at exactly 100 it is allowed only when the
		/// next add would replace the untouched selected last entry, so the count stays at 100.
		/// </summary>
		public bool EnableAddItem()
		{
			if (colorDataList.Count < kMaxItemCount)
			{
				//項目が一杯になる前はtrue
				return true;
			}
			else if (colorDataList.Count == kMaxItemCount)
			{
				// 項目が一杯でも削除できるなら
				return IsDeleteItemBeforeAddItem(); 
			}

			// 一杯以上
			return false;
		}

		/// <summary>
		/// Builds a new entry around the color's HSL in the current color space with the default
		/// hue window, the full saturation and luminance range, zero adjustment, checked and not
		/// yet edited, then selects it. Returns true when the untouched selected last entry was
		/// replaced.
		/// </summary>
		public bool AddColorData(Color rgb)
		{
			bool isItemDeleted = false;
			ColorData	data = new ColorData();

			HSL tmpHSL = new HSL();
			RGBtoHSLWithHighAccuracy(UpRGB(rgb), ref tmpHSL);

			data.baseHSL = tmpHSL;

			int revisedHue = data.baseHSL.Hue;
			// Bases at 330 degrees or more compute the upper limit from base minus 360, so the
			// window does not pass 360: a base of 340 gives upper 10 and lower 310, while a base
			// of 10 gives upper 40 and lower -20.
			if (((revisedHue >> kColorAccuracy) >= 330)) 
			{
				revisedHue -= 360 << kColorAccuracy;
			}

			data.upperHSL.Hue        = revisedHue + (kDefaultHue << kColorAccuracy);
			data.upperHSL.Saturation = kDefaultUpperSaturation << kColorAccuracy;
			data.upperHSL.Luminance  = kDefaultUpperLuminance << kColorAccuracy;
			data.lowerHSL.Hue        = data.baseHSL.Hue - (kDefaultHue << kColorAccuracy);
			data.lowerHSL.Saturation = kDefaultLowerSaturation << kColorAccuracy;
			data.lowerHSL.Luminance  = kDefaultLowerLuminance << kColorAccuracy;

			data.reviseHSL.Hue        = 0;
			data.reviseHSL.Saturation = 0;
			data.reviseHSL.Luminance  = 0;

			data.smoothHSL.Hue        = 0;
			data.smoothHSL.Saturation = 0;
			data.smoothHSL.Luminance  = 0;

			data.isChecked = true;
			data.OnceChange = false;
			data.colorSpace = imageDataModel.ColorSpace;

			// Decided before adding: an untouched selected last entry is removed so the new one
			// takes its place, and the selection moves to the new entry.
			isItemDeleted = IsDeleteItemBeforeAddItem();

			if (isItemDeleted)
			{
				colorDataList.RemoveAt(colorDataList.Count - 1);
			}

			colorDataList.Add(data);
			selectedIndex = (colorDataList.Count-1);

			imageDataModel.FCheckPSFileSave = true;

			return isItemDeleted;
		}

		/// <summary>
		/// Same construction from whole-unit HSL. When fOnceChenged is true the new entry counts as
		/// edited, an untouched last entry is kept rather than replaced, and the return value is
		/// false.
		/// </summary>
		private bool AddData(int hue,int saturation,int luminance,bool fOnceChenged)
		{

			bool isItemDeleted = false;
			ColorData	data = new ColorData();

			HSL tmpHSL = new HSL();
			tmpHSL.Hue = hue;
			tmpHSL.Saturation = saturation;
			tmpHSL.Luminance = luminance;

			data.baseHSL = UpHSL(tmpHSL);

			int revisedHue = data.baseHSL.Hue;
			if (((revisedHue >> kColorAccuracy) >= 330)) 
			{
				revisedHue -= 360 << kColorAccuracy;
			}

			data.upperHSL.Hue        = revisedHue + (kDefaultHue << kColorAccuracy);
			data.upperHSL.Saturation = kDefaultUpperSaturation << kColorAccuracy;
			data.upperHSL.Luminance  = kDefaultUpperLuminance << kColorAccuracy;
			data.lowerHSL.Hue        = data.baseHSL.Hue - (kDefaultHue << kColorAccuracy);
			data.lowerHSL.Saturation = kDefaultLowerSaturation << kColorAccuracy;
			data.lowerHSL.Luminance  = kDefaultLowerLuminance << kColorAccuracy;

			data.reviseHSL.Hue        = 0;
			data.reviseHSL.Saturation = 0;
			data.reviseHSL.Luminance  = 0;

			data.isChecked = true;
			data.OnceChange = fOnceChenged;
			data.colorSpace = imageDataModel.ColorSpace;

			data.smoothHSL.Hue        = 0;
			data.smoothHSL.Saturation = 0;
			data.smoothHSL.Luminance  = 0;

			isItemDeleted = IsDeleteItemBeforeAddItem();

			if (isItemDeleted == true && fOnceChenged == false)	// ＯｎｃｅＣｈａｎｇｅで削除の場合は、削除しない
			{
				colorDataList.RemoveAt(colorDataList.Count - 1);
			}

			colorDataList.Add(data);
			selectedIndex = (colorDataList.Count-1);

			imageDataModel.FCheckPSFileSave = true;

			if ((isItemDeleted == true) && (fOnceChenged == false))	// ＯｎｃｅＣｈａｎｇｅで削除の場合は、削除しない
			{
				return true ;
			}
			else
			{
				return false;
			}
		}

		
		/// <summary>
		/// Adds an entry that counts as already edited, so the next add cannot replace it.
		/// </summary>
		public bool AddColorData(int hue,int saturation,int luminance)
		{
			return AddData(hue,saturation,luminance,true);
		}

		/// <summary>
		/// Adds at luminance 50 as an untouched entry, which the next add may replace.
		/// </summary>
		public bool AddColorData(int hue,int saturation)
		{
			return AddData(hue,saturation,50,false);
		}

		

		/// <summary>
		/// After removal, deleting index 0 selects the new first entry or nothing; otherwise the
		/// selection moves only when it points one past the new end, e.g. five entries with index 4
		/// selected, deleting index 2 leaves four and moves the selection to 3. Other selections
		/// keep their number, which may now name a different entry.
		/// </summary>
		public void DeleteColorData(int index)
		{
			colorDataList.RemoveAt(index);

			if(index == 0)
			{
				if(colorDataList.Count == 0)
				{
					selectedIndex = -1;	// 項目なし
				}
				else
				{
					selectedIndex = 0;
				}
			}
			else 
			{
				if(selectedIndex == colorDataList.Count)
				{
					selectedIndex = (colorDataList.Count-1);
				}
			}

			imageDataModel.FCheckPSFileSave = true;

			return;
		}

		/// <summary>
		/// 部分調整の初期情報取得
		/// </summary>
		/// <returns></returns>
		public int[] MakeZeroPartialInfo()
		{
			// Same two-int header as MakePartialInfo with no entries: format 0, count 0.
			int[] workPartialInfo = new int[2];
			workPartialInfo[0] = 0;
			workPartialInfo[1] = 0;
			return workPartialInfo;
		}

		/// <summary>
		/// HSL TO HSL with color space(Y709 to Y601)
		/// </summary>
		/// <param name="b_colorSpace"></param>
		/// <param name="a_colorSpace"></param>
		public void HSLToHSLWithColorSpace(uint b_colorSpace, uint a_colorSpace)
		{
			// Converts each user entry in place from b_colorSpace to a_colorSpace and retags it,
			// taking the source space from the argument rather than the entry's own field; base
			// and preset lists are left alone.
			for (int i = 0; i < colorDataList.Count; i++)
			{
				ColorData data = colorDataList[i];

				HSLSettoHSLSetWithHighAccuracy((int)b_colorSpace, (int)a_colorSpace, ref data.baseHSL, ref data.lowerHSL, ref data.upperHSL, ref data.reviseHSL);
				data.colorSpace = a_colorSpace;

				colorDataList[i] = data;
			}
		}

		/// <summary>
		/// Mlib用の部分調整データを作成する.
		/// </summary>
		/// <returns></returns>
		public int[] MakePartialInfo(uint colorSpace)
		{
			// Packs checked entries: header [0] = 0 and [1] = entry count, then 17 ints per entry,
			// base entries first. Three checked entries give 2 + 3 * 17 = 53 ints.
			int[] workPartialInfo = null;
			if (colorDataList != null)
			{
				// Only the base entries that the loop below writes are counted.
				int count = 0;
				for (int i = 0; i < basePartialDataNum; i++)
				{
					if(imageDataModel.FSelectedPictureStyleIsMadeInSelnevel && baseColorDataList[i].isChecked)
					{
						count++;
					}
				}

				for (int i = 0; i < colorDataList.Count; i++)
				{
					ColorData data = colorDataList[i];
					if(data.isChecked == true)
					{
						count++;
					}
				}

				workPartialInfo = new int[2 + (count * 17)];
				workPartialInfo[0] = 0;
				workPartialInfo[1] = count;

				int baseCount = 0;
				
				// Base entries are packed only when the image model's
				// FSelectedPictureStyleIsMadeInSelnevel flag is set, the same condition the
				// counting loop uses.
				if(imageDataModel.FSelectedPictureStyleIsMadeInSelnevel)
				{
					baseCount = basePartialDataNum;
				}
				
				int j = 2;
				// Indices below baseCount read baseColorDataList, the rest read colorDataList
				// shifted by baseCount.
				for (int i = 0; i < (colorDataList.Count + baseCount); i++)
				{
					// Canon仕上がりスタイルの部分調整情報を格納
					ColorData data;
					if(i < baseCount)
					{
						data = baseColorDataList[i];
					}
					else
					{
						data = colorDataList[i - baseCount];
					}


					if(data.isChecked == true)
					{
						// Converts the local copy to the requested space; the stored entry is
						// unchanged.
						if(colorSpace != data.colorSpace)
						{
							HSLSettoHSLSetWithHighAccuracy((int)data.colorSpace,(int)colorSpace,
								ref data.baseHSL,ref data.lowerHSL,ref data.upperHSL,ref data.reviseHSL);
						}

						HSL tmpBaseHSL = DownHSL(data.baseHSL);
						HSL tmpUpperHSL = DownHSL(data.upperHSL);
						HSL tmpLowerHSL = DownHSL(data.lowerHSL);
						HSL tmpReviseHSL = DownHSLWithRevise(data.reviseHSL);

						// The whole-unit values go through the native routine, which may rewrite
						// all four before they are packed.
						convertUIValueToMlibValue(ref tmpBaseHSL, ref tmpLowerHSL, ref tmpUpperHSL, ref tmpReviseHSL);

						// 高精度(data.reviseHSL)から取得した値を精度を落として、Mlibに渡す値に変更する
						workPartialInfo[j] = 4;
						// BaseHSL
						workPartialInfo[j + 1] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_BaseValue;
						workPartialInfo[j + 2] = tmpBaseHSL.Hue;
						workPartialInfo[j + 3] = tmpBaseHSL.Saturation;
						workPartialInfo[j + 4] = tmpBaseHSL.Luminance;
						// LowerHSL
						workPartialInfo[j + 5] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_LowerLimit;
						workPartialInfo[j + 6] = tmpLowerHSL.Hue;
						workPartialInfo[j + 7] = tmpLowerHSL.Saturation;
						workPartialInfo[j + 8] = tmpLowerHSL.Luminance;
						// UpperHSL
						workPartialInfo[j + 9] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_UpperLimit;
						workPartialInfo[j + 10] = tmpUpperHSL.Hue;
						workPartialInfo[j + 11] = tmpUpperHSL.Saturation;
						workPartialInfo[j + 12] = tmpUpperHSL.Luminance;
						// ReviseHSL
						workPartialInfo[j + 13] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_ChangedAmount;
						workPartialInfo[j + 14] = tmpReviseHSL.Hue;
						workPartialInfo[j + 15] = tmpReviseHSL.Saturation;
						workPartialInfo[j + 16] = tmpReviseHSL.Luminance;
						// Advances past 17 ints: the leading 4, then four groups of a tag plus
						// hue, saturation and luminance for base, lower, upper and adjustment.
						j += 17;
					}
				}
			}
			return workPartialInfo;
		}

		/// <summary>
		/// Mlib用のPF3用の定義済み部分調整データを作成する.
		/// </summary>
		/// <returns></returns>
		public int[] MakeDefinedColorPartialInfoForPF3(uint colorSpace)
		{
			// Packs checked preset entries with header [0] = 2 and 21 ints each, adding the smooth
			// triple; unlike the other packers it does no color space conversion and no
			// convertUIValueToMlibValue call, so values go out as stored, rounded to whole units.
			int[] workPartialInfo = null;

			if (definedColorDataList != null)
			{
				int count = 0;
				for (int i = 0; i < definedColorDataList.Count; i++)
				{
					ColorData data = definedColorDataList[i];
					if(data.isChecked == true)
					{
						count++;
					}
				}

				workPartialInfo = new int[2 + (count * 21)];
				workPartialInfo[0] = 2;	// PF3用
				workPartialInfo[1] = count;

				int j = 2;
				for (int i = 0; i < definedColorDataList.Count; i++)
				{
					ColorData data = definedColorDataList[i];
					if(data.isChecked == true)
					{
						// 部分調整データは、定義済み色相部分調整モードにPF3が対応したのでPF3の設定をそのまま使用する.
						HSL tmpBaseHSL = DownHSL(data.baseHSL);
						HSL tmpUpperHSL = DownHSL(data.upperHSL);
						HSL tmpLowerHSL = DownHSL(data.lowerHSL);
						HSL tmpReviseHSL = DownHSLWithRevise(data.reviseHSL);
						// Smooth values are copied as stored, in whole units, without DownHSL.
						HSL tmpSmoothHSL = data.smoothHSL;


						// 高精度(data.reviseHSL)から取得した値を精度を落として、Mlibに渡す値に変更する
						workPartialInfo[j] = 5;
						// BaseHSL
						workPartialInfo[j + 1] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_BaseValue;
						workPartialInfo[j + 2] = tmpBaseHSL.Hue;
						workPartialInfo[j + 3] = tmpBaseHSL.Saturation;
						workPartialInfo[j + 4] = tmpBaseHSL.Luminance;
						// LowerHSL
						workPartialInfo[j + 5] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_LowerLimit;
						workPartialInfo[j + 6] = tmpLowerHSL.Hue;
						workPartialInfo[j + 7] = tmpLowerHSL.Saturation;
						workPartialInfo[j + 8] = tmpLowerHSL.Luminance;
						// UpperHSL
						workPartialInfo[j + 9] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_UpperLimit;
						workPartialInfo[j + 10] = tmpUpperHSL.Hue;
						workPartialInfo[j + 11] = tmpUpperHSL.Saturation;
						workPartialInfo[j + 12] = tmpUpperHSL.Luminance;
						// ReviseHSL
						workPartialInfo[j + 13] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_ChangedAmount;
						workPartialInfo[j + 14] = tmpReviseHSL.Hue;
						workPartialInfo[j + 15] = tmpReviseHSL.Saturation;
						workPartialInfo[j + 16] = tmpReviseHSL.Luminance;
						// SmoothHSL
						workPartialInfo[j + 17] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_SmoothValue;
						workPartialInfo[j + 18] = tmpSmoothHSL.Hue;
						workPartialInfo[j + 19] = tmpSmoothHSL.Saturation;
						workPartialInfo[j + 20] = tmpSmoothHSL.Luminance;
						// 21 ints: a leading 5 and five groups of a tag plus hue, saturation and
						// luminance.
						j += 21;
					}
				}
			}
			return workPartialInfo;
		}

		/// <summary>
		/// Mlib用の部分調整データを作成する.
		/// 一つでも部分調整のチェックがONならば、部分調整情報を取得
		/// 注意：実行モデル用 PSE_WORK_PARTIAL_INFO の構造体とは意味が違う。
		/// </summary>
		/// <returns></returns>
		public int[] MakeSpecificColorPartialInfoForPF3(uint colorSpace)
		{
			// Header [0] = 1; packs checked base entries, without the
			// FSelectedPictureStyleIsMadeInSelnevel condition MakePartialInfo applies, then
			// checked user entries, 21 ints each including the smooth triple, after converting
			// copies to colorSpace and passing them through convertUIValueToMlibValue.
			int[] workPartialInfo = null;
			int count = 0;
			// Unchecked base entries are not written below, so they are not counted.
			for (int i = 0; i < basePartialDataNum; i++)
			{
				if(baseColorDataList[i].isChecked)
				{
					count++;
				}
			}
			for (int i = 0; i < colorDataList.Count; i++)
			{
				ColorData data = colorDataList[i];
				if(data.isChecked == true)
				{
					count++;
				}
			}

			workPartialInfo = new int[2 + (count * 21)];
			workPartialInfo[0] = 1;	// PF3用
			workPartialInfo[1] = count;

			int j = 2;
			// Canon仕上がりスタイル情報用の部分調整データの作成も行う.
			for (int i = 0; i < (colorDataList.Count + basePartialDataNum); i++)
			{
				// Canon仕上がりスタイルの部分調整情報を格納
				ColorData data;
				if(i < basePartialDataNum)
				{
					data = baseColorDataList[i];
				}
				else
				{
					data = colorDataList[i - basePartialDataNum];
				}

				if(data.isChecked)
				{
					if(colorSpace != data.colorSpace)
					{
						HSLSettoHSLSetWithHighAccuracy((int)data.colorSpace,(int)colorSpace,
							ref data.baseHSL,ref data.lowerHSL,ref data.upperHSL,ref data.reviseHSL);
					}

					HSL tmpBaseHSL = DownHSL(data.baseHSL);
					HSL tmpUpperHSL = DownHSL(data.upperHSL);
					HSL tmpLowerHSL = DownHSL(data.lowerHSL);
					HSL tmpReviseHSL = DownHSLWithRevise(data.reviseHSL);
					HSL tmpSmoothHSL = data.smoothHSL;

					convertUIValueToMlibValue(ref tmpBaseHSL, ref tmpLowerHSL, ref tmpUpperHSL, ref tmpReviseHSL);

					// 高精度(data.reviseHSL)から取得した値を精度を落として、Mlibに渡す値に変更する
					workPartialInfo[j] = 5;
					// BaseHSL
					workPartialInfo[j + 1] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_BaseValue;
					workPartialInfo[j + 2] = tmpBaseHSL.Hue;
					workPartialInfo[j + 3] = tmpBaseHSL.Saturation;
					workPartialInfo[j + 4] = tmpBaseHSL.Luminance;
					// LowerHSL
					workPartialInfo[j + 5] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_LowerLimit;
					workPartialInfo[j + 6] = tmpLowerHSL.Hue;
					workPartialInfo[j + 7] = tmpLowerHSL.Saturation;
					workPartialInfo[j + 8] = tmpLowerHSL.Luminance;
					// UpperHSL
					workPartialInfo[j + 9] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_UpperLimit;
					workPartialInfo[j + 10] = tmpUpperHSL.Hue;
					workPartialInfo[j + 11] = tmpUpperHSL.Saturation;
					workPartialInfo[j + 12] = tmpUpperHSL.Luminance;
					// ReviseHSL
					workPartialInfo[j + 13] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_ChangedAmount;
					workPartialInfo[j + 14] = tmpReviseHSL.Hue;
					workPartialInfo[j + 15] = tmpReviseHSL.Saturation;
					workPartialInfo[j + 16] = tmpReviseHSL.Luminance;
					// SmoothHSL
					workPartialInfo[j + 17] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_SmoothValue;
					workPartialInfo[j + 18] = tmpSmoothHSL.Hue;
					workPartialInfo[j + 19] = tmpSmoothHSL.Saturation;
					workPartialInfo[j + 20] = tmpSmoothHSL.Luminance;
					j += 21;
				}
			}

			return workPartialInfo;
		}

		/// <summary>
		/// Mlib用の部分調整データを作成する.
		/// </summary>
		/// <returns></returns>
		public int[] MakePartialInfoAllItem(uint colorSpace)
		{
			// Like MakePartialInfo but packs every user entry whether checked or not and no base
			// entries, so record i matches colorDataList[i], which lets CheckRepeatColorData line
			// its checked list up with the records.
			int[] workPartialInfo = null;
			if (colorDataList != null)
			{
				int count = colorDataList.Count;
				workPartialInfo = new int[2 + (count * 17)];
				workPartialInfo[0] = 0;
				workPartialInfo[1] = count;
				int j = 2;
				for (int i = 0; i < colorDataList.Count; i++)
				{
					ColorData data = colorDataList[i];

					if(colorSpace != data.colorSpace)
					{
						HSLSettoHSLSetWithHighAccuracy((int)data.colorSpace,(int)colorSpace,
							ref data.baseHSL,ref data.lowerHSL,ref data.upperHSL,ref data.reviseHSL);
					}

					HSL tmpBaseHSL = DownHSL(data.baseHSL);
					HSL tmpUpperHSL = DownHSL(data.upperHSL);
					HSL tmpLowerHSL = DownHSL(data.lowerHSL);
					HSL tmpReviseHSL = DownHSLWithRevise(data.reviseHSL);

					convertUIValueToMlibValue(ref tmpBaseHSL, ref tmpLowerHSL, ref tmpUpperHSL, ref tmpReviseHSL);

					// 高精度(data.reviseHSL)から取得した値を精度を落として、Mlibに渡す値に変更する
					workPartialInfo[j] = 4;
					// BaseHSL
					workPartialInfo[j + 1] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_BaseValue;
					workPartialInfo[j + 2] = tmpBaseHSL.Hue;
					workPartialInfo[j + 3] = tmpBaseHSL.Saturation;
					workPartialInfo[j + 4] = tmpBaseHSL.Luminance;
					// LowerHSL
					workPartialInfo[j + 5] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_LowerLimit;
					workPartialInfo[j + 6] = tmpLowerHSL.Hue;
					workPartialInfo[j + 7] = tmpLowerHSL.Saturation;
					workPartialInfo[j + 8] = tmpLowerHSL.Luminance;
					// UpperHSL
					workPartialInfo[j + 9] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_UpperLimit;
					workPartialInfo[j + 10] = tmpUpperHSL.Hue;
					workPartialInfo[j + 11] = tmpUpperHSL.Saturation;
					workPartialInfo[j + 12] = tmpUpperHSL.Luminance;
					// ReviseHSL
					workPartialInfo[j + 13] = (int)PSE_ENUM_DATA_MEAN.kPseDataMeaning_ChangedAmount;
					workPartialInfo[j + 14] = tmpReviseHSL.Hue;
					workPartialInfo[j + 15] = tmpReviseHSL.Saturation;
					workPartialInfo[j + 16] = tmpReviseHSL.Luminance;
					j += 17;
				}
			}
			return workPartialInfo;
		}

		/// <summary>
		/// 部分調整画面のパラメータを取得する
		/// </summary>
		/// <returns></returns>
		public int[] MakeWorkPartialData()
		{
			// 部分調整画面のデータを作成
			int	baseCount = 0;		// Canon用の基準部分調整数
			// Serializes entries at full fixed-point precision: [0] = count, then 15 ints each:
			// checked flag, a constant 1, color space, and the twelve raw values of base, lower,
			// upper and adjustment. Base entries lead and appear only when
			// FSelectedPictureStyleIsMadeInSelnevel is set; smooth values are not included.
			if(imageDataModel.FSelectedPictureStyleIsMadeInSelnevel)
			{
				baseCount = basePartialDataNum;
			}

			int count = colorDataList.Count + baseCount;
			int[] workPartialData = new int[1 + count * 15];
			workPartialData[0] = count;
			if ((colorDataList != null) && (baseColorDataList != null))
			{
				
				int j = 1;
				for (int i = 0; i < count; i++)
				{
					// Canon仕上がりスタイルの部分調整情報を格納
					ColorData data;
					if(i < baseCount)
					{
						data = baseColorDataList[i];
					}
					else
					{
						data = colorDataList[i - baseCount];
						// Side effect: each user entry is marked as edited, so after this call the
						// next add cannot replace any of them.
						data.OnceChange = true;	// 特に必要はないかも
						colorDataList[i - baseCount] = data;
					}

					if (data.isChecked == true)
					{
						workPartialData[j] = 1;
					}
					else
					{
						workPartialData[j] = 0;
					}

					workPartialData[j + 1] = 1;
					// ColorSpace
					workPartialData[j + 2] = (int)data.colorSpace;
					// BaseHSL
					workPartialData[j + 3] = data.baseHSL.Hue;
					workPartialData[j + 4] = data.baseHSL.Saturation;
					workPartialData[j + 5] = data.baseHSL.Luminance;
					// LowerHSL
					workPartialData[j + 6] = data.lowerHSL.Hue;
					workPartialData[j + 7] = data.lowerHSL.Saturation;
					workPartialData[j + 8] = data.lowerHSL.Luminance;
					// UpperHSL
					workPartialData[j + 9] = data.upperHSL.Hue;
					workPartialData[j + 10] = data.upperHSL.Saturation;
					workPartialData[j + 11] = data.upperHSL.Luminance;
					// ReviseHSL
					workPartialData[j + 12] = data.reviseHSL.Hue;
					workPartialData[j + 13] = data.reviseHSL.Saturation;
					workPartialData[j + 14] = data.reviseHSL.Luminance;
					j += 15;
				}
			}				
			return workPartialData;
		}


		// 部分調整設定データ復帰用
		public void DeleteAllData()
		{
			// Empties the user and base lists, clears the selection and restores the six presets
			// with the first preset selected.
			while (colorDataList.Count != 0)
			{
				colorDataList.RemoveAt(0);
			}
			while (baseColorDataList.Count != 0)
			{
				baseColorDataList.RemoveAt(0);
			}
			basePartialDataNum = 0;

			selectedIndex = -1;	// 項目なし
			
			definedColorDataList.Clear();
			InitDefinedColorList();
			selectedIndexDefColor = 0;
		}

		public void SetWorkPartialData(int[] workData)
		{
			// Rebuilds from the MakeWorkPartialData layout: presets are reset, each record is
			// marked as edited, the constant at j + 1 is skipped and smooth values are zeroed. The
			// first BasePartialDataNum records go to the base list, so that property must already
			// hold the number the array was written with.
			definedColorDataList.Clear();
			InitDefinedColorList();
			selectedIndexDefColor = 0;
			// いったんクリア
			while (colorDataList.Count != 0)
			{
				colorDataList.RemoveAt(0);
			}
			while (baseColorDataList.Count != 0)
			{
				baseColorDataList.RemoveAt(0);
			}

			int count = workData[0];
			if (0 != count)
			{
				int j = 1;
				for (int i = 0; i < count; i++)
				{
					ColorData data = new ColorData();
					data.OnceChange = true;
					if (workData[j] == 1)
					{
						data.isChecked = true;
					}
					else
					{
						data.isChecked = false;
					}

					// ColorSpace
					data.colorSpace = (uint)workData[j + 2];
					// BaseHSL
					data.baseHSL.Hue = workData[j + 3];
					data.baseHSL.Saturation = workData[j + 4];
					data.baseHSL.Luminance = workData[j + 5];					
					// LowerHSL
					data.lowerHSL.Hue = workData[j + 6];
					data.lowerHSL.Saturation = workData[j + 7];
					data.lowerHSL.Luminance = workData[j + 8];
					// UpperHSL
					data.upperHSL.Hue  = workData[j + 9];
					data.upperHSL.Saturation = workData[j + 10];
					data.upperHSL.Luminance = workData[j + 11];
					// ReviseHSL
					data.reviseHSL.Hue = workData[j + 12];
					data.reviseHSL.Saturation = workData[j + 13];
					data.reviseHSL.Luminance = workData[j + 14];
					// SmoothHSL
					data.smoothHSL.Hue = 0;
					data.smoothHSL.Saturation = 0;
					data.smoothHSL.Luminance = 0;

					// Canon仕上がりスタイルの部分調整情報を格納
					if(i < basePartialDataNum)
					{
						baseColorDataList.Add(data);
					}
					else
					{
						colorDataList.Add(data);
					}
					j += 15;
				}
			}

			// Selects the first user entry if there is one.
			if (colorDataList.Count == 0)
			{
				selectedIndex = -1;	// 項目なし
			}
			else
			{
				selectedIndex = 0;
			}
		}

		/// <summary>
		/// PF3の場合から再設定する
		/// </summary>
		/// <returns></returns>
		public int[] MakeWorkPartialDataForPF3()
		{
			// 部分調整画面のデータを作成
			int	countDefColor = definedColorDataList.Count;		// 定義済み色相部分調整数
			// PF3 layout: [0] = total count, [1] = preset count, then 18 ints per entry, presets
			// first, then base entries (only with FSelectedPictureStyleIsMadeInSelnevel set), then
			// user entries; the last three ints hold the smooth values. Six presets, one base and
			// two user entries give 2 + 9 * 18 = 164 ints.
			int	baseCount = 0;		// Canon用の基準部分調整数
			if(imageDataModel.FSelectedPictureStyleIsMadeInSelnevel)
			{
				baseCount = basePartialDataNum;
			}

			int count = colorDataList.Count + baseCount + countDefColor;
			int[] workPartialData = new int[2 + count * 18];
			workPartialData[0] = count;
			workPartialData[1] = countDefColor;
			if ((colorDataList != null) && (baseColorDataList != null) && (definedColorDataList != null))
			{
				
				int j = 2;
				for (int i = 0; i < count; i++)
				{
					// Canon仕上がりスタイルの部分調整情報を格納
					ColorData data;
					if(i < countDefColor)
					{
						data = definedColorDataList[i];
					}
					else if(i < countDefColor + baseCount)
					{
						data = baseColorDataList[i - countDefColor];
					}
					else
					{
						data = colorDataList[i - baseCount - countDefColor];
						data.OnceChange = true;	// 特に必要はないかも
						colorDataList[i - baseCount - countDefColor] = data;
					}

					if (data.isChecked == true)
					{
						workPartialData[j] = 1;
					}
					else
					{
						workPartialData[j] = 0;
					}

					workPartialData[j + 1] = 1;
					// ColorSpace
					workPartialData[j + 2] = (int)data.colorSpace;
					// BaseHSL
					workPartialData[j + 3] = data.baseHSL.Hue;
					workPartialData[j + 4] = data.baseHSL.Saturation;
					workPartialData[j + 5] = data.baseHSL.Luminance;
					// LowerHSL
					workPartialData[j + 6] = data.lowerHSL.Hue;
					workPartialData[j + 7] = data.lowerHSL.Saturation;
					workPartialData[j + 8] = data.lowerHSL.Luminance;
					// UpperHSL
					workPartialData[j + 9] = data.upperHSL.Hue;
					workPartialData[j + 10] = data.upperHSL.Saturation;
					workPartialData[j + 11] = data.upperHSL.Luminance;
					// ReviseHSL
					workPartialData[j + 12] = data.reviseHSL.Hue;
					workPartialData[j + 13] = data.reviseHSL.Saturation;
					workPartialData[j + 14] = data.reviseHSL.Luminance;
					// SmoothHSL
					workPartialData[j + 15] = data.smoothHSL.Hue;
					workPartialData[j + 16] = data.smoothHSL.Saturation;
					workPartialData[j + 17] = data.smoothHSL.Luminance;
					j += 18;
				}
			}				
			return workPartialData;
		}

		public void SetWorkPartialDataForPF3(int[] workData)
		{
			// Rebuilds all three lists from the PF3 layout: the first [1] records become presets,
			// the next BasePartialDataNum become base entries and the rest user entries. Presets
			// are not re-created, so a preset count of 0 leaves the preset list empty, and
			// SelectedIndexDefColor keeps its value.
			baseColorDataList.Clear();
			colorDataList.Clear();
			definedColorDataList.Clear();

			int count = workData[0];
			int countDefColor = workData[1];
			if (0 != count)
			{
				int j = 2;
				for (int i = 0; i < count; i++)
				{
					ColorData data = new ColorData();
					data.OnceChange = true;
					if (workData[j] == 1)
					{
						data.isChecked = true;
					}
					else
					{
						data.isChecked = false;
					}

					// ColorSpace
					data.colorSpace = (uint)workData[j + 2];
					// BaseHSL
					data.baseHSL.Hue = workData[j + 3];
					data.baseHSL.Saturation = workData[j + 4];
					data.baseHSL.Luminance = workData[j + 5];					
					// LowerHSL
					data.lowerHSL.Hue = workData[j + 6];
					data.lowerHSL.Saturation = workData[j + 7];
					data.lowerHSL.Luminance = workData[j + 8];
					// UpperHSL
					data.upperHSL.Hue  = workData[j + 9];
					data.upperHSL.Saturation = workData[j + 10];
					data.upperHSL.Luminance = workData[j + 11];
					// ReviseHSL
					data.reviseHSL.Hue = workData[j + 12];
					data.reviseHSL.Saturation = workData[j + 13];
					data.reviseHSL.Luminance = workData[j + 14];
					// SmoothHSL
					data.smoothHSL.Hue = workData[j + 15];
					data.smoothHSL.Saturation = workData[j + 16];
					data.smoothHSL.Luminance = workData[j + 17];

					if(i < countDefColor)
					{
						definedColorDataList.Add(data);
					}
					else if(i < basePartialDataNum + countDefColor)
					{
						// Canon仕上がりスタイルの部分調整情報を格納
						baseColorDataList.Add(data);
					}
					else
					{
						colorDataList.Add(data);
					}
					j += 18;
				}
			}

			if (colorDataList.Count == 0)
			{
				selectedIndex = -1;	// 項目なし
			}
			else
			{
				selectedIndex = 0;
			}
		}

		// 定義済み色相部分調整初期化
		private void InitDefinedColorList()
		{
			// 0,60,120,180,240,300
			for(int i = 0;i < 6;i++)
			{
				// Preset i is centered on 60 * i degrees with a window of 30 on each side and the
				// full saturation and luminance range; preset 0 has lower hue -30, kept negative
				// in storage and read back as 330 through DownHSL.
				ColorData	data = new ColorData();
				data.colorSpace = 2;	// Y601の				
				data.isChecked = true;
				data.OnceChange = false;

				data.baseHSL = new HSL();
				data.baseHSL.Hue        = 60 * i;
				data.baseHSL.Saturation = 50;
				data.baseHSL.Luminance  = 50;
				data.baseHSL = UpHSL(data.baseHSL);

				data.reviseHSL = new HSL();
				data.reviseHSL.Hue        = 0 ;
				data.reviseHSL.Saturation = 0;
				data.reviseHSL.Luminance  = 0;
				data.reviseHSL = UpHSL(data.reviseHSL);

				data.lowerHSL = new HSL();
				data.lowerHSL.Hue        = -30 + (60 * i);
				data.lowerHSL.Saturation = 0;
				data.lowerHSL.Luminance  = 0;
				data.lowerHSL = UpHSL(data.lowerHSL);

				data.upperHSL = new HSL();
				data.upperHSL.Hue        = 30  + (60 * i);
				data.upperHSL.Saturation = 100;
				data.upperHSL.Luminance  = 100;
				data.upperHSL = UpHSL(data.upperHSL);

				data.smoothHSL = new HSL();
				// Smooth hue 20 is stored unscaled, matching how the PF3 packers copy smooth
				// values.
				data.smoothHSL.Hue        = 20 ;
				data.smoothHSL.Saturation = 0;
				data.smoothHSL.Luminance  = 0;

				definedColorDataList.Add(data);
			}
		}

		/// <summary>
		/// 指定の定義済み色相部分調整次項目にデフォルト値（ルミナンス変化部分調整を追加前））を設定する.
		/// </summary>
		public void SetHSLDataForDefColorAtIndex(ColorMode mode, HSL inVal, int index)
		{
			SetHSLDataForDefColorAtIndex(mode, inVal.Hue, inVal.Saturation, inVal.Luminance, index);
		}

		/// 指定の定義済み色相部分調整次項目にデフォルト値（ルミナンス変化部分調整を追加前））を設定する.
		public void SetHSLDataForDefColorAtIndex(ColorMode mode, int inVal1, int inVal2, int inVal3, int index)
		{
			// Indices at or past the end are ignored before the save flag is set; a negative index
			// throws from the list indexer. Values are scaled up and stored without limiting, and
			// kColorMode_SmoothHSL matches no case, so the entry is written back unchanged.
			if(index >= definedColorDataList.Count)
			{
				return;
			}

			HSL hsl = new HSL();
			hsl.Hue = inVal1;
			hsl.Saturation = inVal2;
			hsl.Luminance = inVal3;
			HSL changedHSL = UpHSL(hsl);
				
			imageDataModel.FCheckPSFileSave = true;

			ColorData	data = definedColorDataList[index];
			// 入力値をセットする
			switch (mode)
			{
				case ColorMode.kColorMode_BaseHSL:		// ベースHSL
					data.baseHSL.Hue = changedHSL.Hue;
					data.baseHSL.Saturation = changedHSL.Saturation;
					data.baseHSL.Luminance = changedHSL.Luminance;
					break;
				case ColorMode.kColorMode_LowerHSL:		// ロワーHSL
					data.lowerHSL.Hue = changedHSL.Hue;
					data.lowerHSL.Saturation = changedHSL.Saturation;
					data.lowerHSL.Luminance = changedHSL.Luminance;
					break;
				case ColorMode.kColorMode_UpperHSL:
					data.upperHSL.Hue = changedHSL.Hue;
					data.upperHSL.Saturation = changedHSL.Saturation;
					data.upperHSL.Luminance = changedHSL.Luminance;
					break;
				case ColorMode.kColorMode_ReviseHSL:
					data.reviseHSL.Hue = changedHSL.Hue;
					data.reviseHSL.Saturation = changedHSL.Saturation;
					data.reviseHSL.Luminance = changedHSL.Luminance;
					break;
			}

			definedColorDataList[index] = data;

			return;
		}


		/// <summary>
		/// 定義済み色相部分調整にデフォルト値（ルミナンス変化部分調整を追加前）を設定する.
		/// </summary>
		public void SetHSLDataForDefColor(ColorMode mode, HSL inVal)
		{
			SetHSLDataForDefColor(mode, inVal.Hue, inVal.Saturation, inVal.Luminance);
		}

		/// <summary>
		/// 定義済み色相部分調整にデフォルト値（ルミナンス変化部分調整を追加前）を設定する.
		/// </summary>
		public void SetHSLDataForDefColor(ColorMode mode, int inVal1, int inVal2, int inVal3)
		{
			// Same as the indexed version but for SelectedIndexDefColor, with no range check, so
			// an out-of-range selection throws.
			HSL tmpHSL = new HSL();
			tmpHSL.Hue = inVal1;
			tmpHSL.Saturation = inVal2;
			tmpHSL.Luminance = inVal3;
			HSL changedHSL = UpHSL(tmpHSL);
				
			imageDataModel.FCheckPSFileSave = true;

			ColorData	data = definedColorDataList[selectedIndexDefColor];
			// 入力値をセットする
			switch (mode)
			{
				case ColorMode.kColorMode_BaseHSL:		// ベースHSL
					data.baseHSL.Hue = changedHSL.Hue;
					data.baseHSL.Saturation = changedHSL.Saturation;
					data.baseHSL.Luminance = changedHSL.Luminance;
					break;
				case ColorMode.kColorMode_LowerHSL:		// ロワーHSL
					data.lowerHSL.Hue = changedHSL.Hue;
					data.lowerHSL.Saturation = changedHSL.Saturation;
					data.lowerHSL.Luminance = changedHSL.Luminance;
					break;
				case ColorMode.kColorMode_UpperHSL:
					data.upperHSL.Hue = changedHSL.Hue;
					data.upperHSL.Saturation = changedHSL.Saturation;
					data.upperHSL.Luminance = changedHSL.Luminance;
					break;
				case ColorMode.kColorMode_ReviseHSL:
					data.reviseHSL.Hue = changedHSL.Hue;
					data.reviseHSL.Saturation = changedHSL.Saturation;
					data.reviseHSL.Luminance = changedHSL.Luminance;
					break;
			}

			definedColorDataList[selectedIndexDefColor] = data;

			return;
		}

		public HSL GetHSLDataForDefColorAtIndex(ColorMode mode, int index)
		{
			HSL hsl = new HSL();

			// An index at or past the end returns 10000 in every component, a value DownHSL never
			// yields since it clamps hue to 359 and the others to 100.
			if(index >= definedColorDataList.Count)
			{
				hsl.Hue = 10000;
				hsl.Saturation = 10000;
				hsl.Luminance = 10000;
				return hsl;
			}

			ColorData	data = definedColorDataList[index];

			switch (mode)
			{
				case ColorMode.kColorMode_BaseHSL :
					hsl = DownHSL(data.baseHSL);
					break;
				case ColorMode.kColorMode_LowerHSL :
					hsl = DownHSL(data.lowerHSL);
					break;
				case ColorMode.kColorMode_UpperHSL :
					hsl = DownHSL(data.upperHSL);
					break;
				case ColorMode.kColorMode_ReviseHSL :
					hsl = DownHSLWithRevise(data.reviseHSL);
					break;
			}

			return hsl;				
		}

		public HSL GetHSLDataForDefColor(ColorMode mode)
		{
			// kColorMode_SmoothHSL matches no case and returns a default HSL.
			HSL hsl = new HSL();

			ColorData	data = definedColorDataList[selectedIndexDefColor];
			switch (mode)
			{
				case ColorMode.kColorMode_BaseHSL :
					hsl = DownHSL(data.baseHSL);
					break;
				case ColorMode.kColorMode_LowerHSL :
					hsl = DownHSL(data.lowerHSL);
					break;
				case ColorMode.kColorMode_UpperHSL:
					hsl = DownHSL(data.upperHSL);
					break;
				case ColorMode.kColorMode_ReviseHSL :
					hsl = DownHSLWithRevise(data.reviseHSL);
					break;
			}
			return hsl;				
		}


		private bool IsDeleteItemBeforeAddItem()
		{
			// True only when the selection is the last user entry and that entry is not yet
			// edited; with no selection the result is false.
			if(selectedIndex != -1)
			{
				// 最後に選択されていた項目
				int editingIndex = colorDataList.Count - 1;

				if (selectedIndex == editingIndex && colorDataList[editingIndex].OnceChange == false)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Rounds to the nearest whole unit by adding half a unit (32768) before the shift, e.g.
		/// 30.5 degrees stored as 1998848 becomes 31. The arithmetic shift floors negatives, so -30
		/// stays -30 and wraps to 330; after one wrap step either way, hue is clamped to 0..359 and
		/// the others to 0..100.
		/// </summary>
		private HSL DownHSL(HSL hsl)
		{
			HSL tmpHSL = new HSL();
			tmpHSL.Hue = (((hsl.Hue + (1<<(kColorAccuracy-1)))) >> kColorAccuracy);
			tmpHSL.Saturation = (((hsl.Saturation + (1<<(kColorAccuracy-1)))) >> kColorAccuracy);
			tmpHSL.Luminance = (((hsl.Luminance + (1<<(kColorAccuracy-1)))) >> kColorAccuracy);
			// 色相は-180から180の範囲の値ならば、修正（なければ入らない）
			if( tmpHSL.Hue < 0 )
			{
				tmpHSL.Hue = tmpHSL.Hue + 360;
			}
			if(tmpHSL.Hue >= 360 )
			{
				tmpHSL.Hue = tmpHSL.Hue - 360 ;
			}

			// 色相
			tmpHSL.Hue = Math.Min(Math.Max(kMinHue, tmpHSL.Hue), kMaxHue);
			// 彩度
			tmpHSL.Saturation = Math.Min(Math.Max(kMinSaturation, tmpHSL.Saturation), kMaxSaturation);
			// 輝度
			tmpHSL.Luminance = Math.Min(Math.Max(kMinLuminance, tmpHSL.Luminance), kMaxLuminance);

			return tmpHSL;
		}

		/// <summary>
		/// Same rounding with no wrap or clamp, because adjustment amounts are signed: -5 degrees
		/// stored as -327680 rounds back to -5.
		/// </summary>
		private HSL DownHSLWithRevise(HSL hsl)
		{
			HSL tmpHSL = new HSL();
			tmpHSL.Hue = (((hsl.Hue + (1<<(kColorAccuracy-1)))) >> kColorAccuracy);
			tmpHSL.Saturation = (((hsl.Saturation + (1<<(kColorAccuracy-1)))) >> kColorAccuracy);
			tmpHSL.Luminance = (((hsl.Luminance + (1<<(kColorAccuracy-1)))) >> kColorAccuracy);
			return tmpHSL;
		}

		/// <summary>
		/// Shifts whole units left 16 bits; 359 becomes 23527424, well inside int range.
		/// </summary>
		private HSL UpHSL(HSL hsl)
		{
			HSL tmpHSL = new HSL();
			tmpHSL.Hue = ((hsl.Hue << kColorAccuracy));
			tmpHSL.Saturation = ((hsl.Saturation << kColorAccuracy));
			tmpHSL.Luminance = ((hsl.Luminance << kColorAccuracy));
			return tmpHSL;
		}

		/// <summary>
		/// Each 0..255 channel is shifted into fixed point, so 255 becomes 16711680.
		/// </summary>
		private PSE_RGB_POINT UpRGB(Color color)
		{
			PSE_RGB_POINT tmpRGB = new PSE_RGB_POINT();
			tmpRGB.R = ((color.R << kColorAccuracy));
			tmpRGB.G = ((color.G << kColorAccuracy));
			tmpRGB.B = ((color.B << kColorAccuracy));
			return tmpRGB;
		}

		/// <summary>
		/// Rounds like DownHSL, then clamps each channel to 0..255 before building the Color.
		/// </summary>
		private Color DownRGB(PSE_RGB_POINT rgb)
		{

			int	r = ((rgb.R + (1<<(kColorAccuracy-1)))) >> kColorAccuracy;
			int	g = ((rgb.G + (1<<(kColorAccuracy-1)))) >> kColorAccuracy;
			int	b = ((rgb.B + (1<<(kColorAccuracy-1)))) >> kColorAccuracy;
			r = Math.Min(Math.Max(kMinRGB, r), kMaxRGB);
			g = Math.Min(Math.Max(kMinRGB, g), kMaxRGB);
			b = Math.Min(Math.Max(kMinRGB, b), kMaxRGB);
			return Color.FromArgb(r,g,b);
		}

		/// <summary>
		/// Left shift keeps the sign, so a = -128 becomes -8388608.
		/// </summary>
		private PSE_LAB_POINT UpLab(PSE_LAB_POINT lab)
		{
			PSE_LAB_POINT tmpLab = new PSE_LAB_POINT();
			tmpLab.L = ((lab.L << kColorAccuracy));
			tmpLab.a = ((lab.a << kColorAccuracy));
			tmpLab.b = ((lab.b << kColorAccuracy));
			return tmpLab;
		}

		/// <summary>
		/// Rounds like DownHSL, then clamps L to 0..100 and a and b to -128..128.
		/// </summary>
		private PSE_LAB_POINT DownLab(PSE_LAB_POINT lab)
		{
			PSE_LAB_POINT	tempLab = new PSE_LAB_POINT();
			tempLab.L = ((lab.L + (1<<(kColorAccuracy-1)))) >> kColorAccuracy;
			tempLab.a = ((lab.a + (1<<(kColorAccuracy-1)))) >> kColorAccuracy;
			tempLab.b = ((lab.b + (1<<(kColorAccuracy-1)))) >> kColorAccuracy;

			tempLab.L = Math.Min(Math.Max(kMinL, tempLab.L), kMaxL);
			tempLab.a = Math.Min(Math.Max(kMina, tempLab.a), kMaxa);
			tempLab.b = Math.Min(Math.Max(kMinb, tempLab.b), kMaxb);

			return tempLab;
		}
	}
}
