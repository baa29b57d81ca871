/*
 * Builds the gamma lookup tables and the identity 3×20 matrix handed to MLib, reading Contrast,
 * ColorSaturation and ColorTone from the shared ImageDataModel. Every table is created in
 * MakeTable, and FillCurves can then overwrite a range of its curves.
 */
using System;

namespace PSE
{
	/// <summary>
	/// MLib に渡すガンマテーブルと変換行列を作る
	/// </summary>
	internal class Utility
	{
		private const int kPointNum = 256;
		private ImageDataModel imageDataModel = ImageDataModel.Instanse;

		/// <summary>
		/// MAKER_RGB_GAMMA: コントラストのトーンカーブ（RGB 3本）
		/// USER_RGB_GAMMA: ユーザーガンマ（RGB 3本、編集手段がないので直線）
		/// LAB_GAMMA: 輝度・彩度・色相 × 6色相（赤,黄,緑,シアン,青,マゼンタ）の 18本、curve = 成分 * 6 + 色相.
		///   色相のカーブは各色相の中心から -30～+30 度のずれを 0～1 で表す
		/// </summary>
		public MLibComunicator.PSE_GAMMA_LUT MakeGammaTable(GammaType type)
		{
			switch (type)
			{
				// The sine term is zero at both ends, so black and white stay fixed; with Contrast
				// 4, x = 0.25 gives 0.15, stored as 9830.
				case GammaType.MAKER_RGB_GAMMA:
					// コントラスト -4～+4 : S 字カーブ
					return MakeTable(3, x => x - 0.025 * imageDataModel.Contrast * Math.Sin(2.0 * Math.PI * x));
				case GammaType.LAB_GAMMA:
				{
					// Curves 0-5 stay straight, 6-11 scale saturation and 12-17 shift hue; with
					// ColorTone 4, input 0.5 becomes about 0.633.
					MLibComunicator.PSE_GAMMA_LUT table = MakeTable(18, x => x);
					// 彩度 -4～+4 : 1段 10%
					FillCurves(ref table, 6, 6, x => x * (1.0 + 0.1 * imageDataModel.ColorSaturation));
					// 色調 -4～+4 : 1段 2度（+ で黄側、- で赤側）
					FillCurves(ref table, 12, 6, x => x + imageDataModel.ColorTone * 2.0 / 60.0);
					return table;
				}
				default:
					return MakeLinearGammaTable();
			}
		}

		public MLibComunicator.PSE_GAMMA_LUT MakeLinearGammaTable()
		{
			return MakeTable(3, x => x);
		}

		/// <summary>
		/// 3行 × 20項の多項式行列（4096 = 1）. 基準スタイルの行列を持たないので単位行列
		/// </summary>
		public int[] MakeTable3_20()
		{
			int[] table = new int[3 * 20];
			// Each row puts 4096 on its own coefficient, at index row * 20 + row.
			table[0] = 4096;
			table[20 + 1] = 4096;
			table[40 + 2] = 4096;
			return table;
		}

		private MLibComunicator.PSE_GAMMA_LUT MakeTable(int curveNum, Func<double, double> curve)
		{
			MLibComunicator.PSE_GAMMA_LUT table = new MLibComunicator.PSE_GAMMA_LUT();
			table.curve_num = curveNum;
			table.point_num = kPointNum;
			// 4608 holds 18 curves of 256 points, so a three-curve table leaves the rest zero.
			table.table = new ushort[4608];
			FillCurves(ref table, 0, curveNum, curve);
			return table;
		}

		private void FillCurves(ref MLibComunicator.PSE_GAMMA_LUT table, int first, int count, Func<double, double> curve)
		{
			for (int k = first; k < first + count; k++)
			{
				for (int i = 0; i < kPointNum; i++)
				{
					// Input runs 0 to 1 over the points; output is clamped, so saturation +4 puts
					// every point above about 0.714 at 65535.
					double y = Math.Min(Math.Max(curve(i / (double)(kPointNum - 1)), 0.0), 1.0);
					table.table[k * kPointNum + i] = (ushort)Math.Round(y * 65535.0);
				}
			}
		}
	}
}
