/*
 * Reads and writes a style file as plain text lines of key=value. Save gathers the current picture
 * style fields from ImageDataModel, the partial adjustment array from PartialDataModel (in the
 * layout chosen by the .pf3 extension), and, when present, the Lucky table with its point count.
 * Load parses every required key into locals first and only then assigns to the models, so a
 * missing key or bad number throws before anything changes. GetCaptionAndCopyRight uses the same
 * reader; ToolPallet calls it before Load to reject over-long texts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PSE
{
	/// <summary>
	/// ピクチャースタイルファイル（このプログラムの形式: 1行に「キー=値」）の読み書き.
	/// .pf2 は部分調整を MakeWorkPartialData の並びで、.pf3 は MakeWorkPartialDataForPF3 の並び（定義済み色相付き）で持つ
	/// </summary>
	internal sealed class PF2FileParser
	{
		/// <summary>
		/// Shared single instance, used by ToolPallet.
		/// </summary>
		public static readonly PF2FileParser Instanse = new PF2FileParser();

		// キャプションと著作権の最大文字数
		private const int kMaxTextLength = 31;

		private PartialDataModel partialDataModel = PartialDataModel.Instanse;
		private ImageDataModel imageDataModel = ImageDataModel.Instanse;

		/// <summary>
		/// キャプションと著作権を読む. どちらかが 31 文字を超えたら lenOverFlow = 1
		/// </summary>
		public void GetCaptionAndCopyRight(string filename, ref string caption, ref string copyright, ref int lenOverFlow)
		{
			Dictionary<string, string> values = Read(filename);
			// A missing key throws KeyNotFoundException from the dictionary; callers catch it.
			caption = values["Caption"];
			copyright = values["CopyRight"];
			// Example: a 32-character caption gives 1, while 31 characters gives 0.
			lenOverFlow = (caption.Length > kMaxTextLength || copyright.Length > kMaxTextLength) ? 1 : 0;
		}

		/// <summary>
		/// 現在のピクチャースタイル、部分調整、色変換テーブルを書く
		/// </summary>
		public void Save(string filename, string caption, string copyright)
		{
			bool fPF3 = IsPF3(filename);
			// BasePartialDataNum is written as 0 unless FSelectedPictureStyleIsMadeInSelnevel is
			// set.
			int baseCount = imageDataModel.FSelectedPictureStyleIsMadeInSelnevel ? partialDataModel.BasePartialDataNum : 0;
			int[] partialData = fPF3 ? partialDataModel.MakeWorkPartialDataForPF3() : partialDataModel.MakeWorkPartialData();
			ushort[] lucky = MLibComunicator.Instanse.Lucky;

			using (StreamWriter writer = new StreamWriter(filename))
			{
				writer.WriteLine("Caption=" + caption);
				writer.WriteLine("CopyRight=" + copyright);
				writer.WriteLine("PictureStyle=" + imageDataModel.PictureStyle);
				writer.WriteLine("Sharpness=" + imageDataModel.Sharpness);
				writer.WriteLine("Contrast=" + imageDataModel.Contrast);
				writer.WriteLine("ColorSaturation=" + imageDataModel.ColorSaturation);
				writer.WriteLine("ColorTone=" + imageDataModel.ColorTone);
				writer.WriteLine("Fineness=" + imageDataModel.Fineness);
				writer.WriteLine("Threshold=" + imageDataModel.Threshold);
				writer.WriteLine("BasePartialDataNum=" + baseCount);
				// Join writes e.g. "1,2,3"; Load splits on commas and drops empty entries, so an
				// empty array reads back as empty.
				writer.WriteLine("PartialData=" + string.Join(",", partialData));
				if (lucky != null)
				{
					// The first value is the point count, followed by the table entries; Load does
					// not read this key.
					writer.WriteLine("ColorTable=" + MLibComunicator.Instanse.LuckyPointNum + "," + string.Join(",", lucky));
				}
			}
		}

		/// <summary>
		/// ピクチャースタイルと部分調整を読み込んで設定する（色変換テーブルは読み込んだ値から計算し直す）
		/// </summary>
		public void Load(string filename)
		{
			// 全部読めてから設定する（途中で読めなければ何も変えない）
			Dictionary<string, string> values = Read(filename);
			// Parsed first, before any model field is assigned, so a bad entry leaves the models
			// unchanged.
			int[] partialData = values["PartialData"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
			uint pictureStyle = uint.Parse(values["PictureStyle"]);
			int sharpness = int.Parse(values["Sharpness"]);
			int contrast = int.Parse(values["Contrast"]);
			int colorSaturation = int.Parse(values["ColorSaturation"]);
			int colorTone = int.Parse(values["ColorTone"]);
			uint fineness = uint.Parse(values["Fineness"]);
			uint threshold = uint.Parse(values["Threshold"]);
			int basePartialDataNum = int.Parse(values["BasePartialDataNum"]);

			imageDataModel.PictureStyle = pictureStyle;
			imageDataModel.Sharpness = sharpness;
			imageDataModel.Contrast = contrast;
			imageDataModel.ColorSaturation = colorSaturation;
			imageDataModel.ColorTone = colorTone;
			imageDataModel.Fineness = fineness;
			imageDataModel.Threshold = threshold;
			partialDataModel.BasePartialDataNum = basePartialDataNum;
			// The layout is chosen from the file's extension, not from anything inside the file.
			if (IsPF3(filename))
			{
				partialDataModel.SetWorkPartialDataForPF3(partialData);
			}
			else
			{
				partialDataModel.SetWorkPartialData(partialData);
			}
		}

		private bool IsPF3(string filename)
		{
			// The comparison is case-insensitive, so ".PF3" also counts.
			return Path.GetExtension(filename).ToLowerInvariant() == ".pf3";
		}

		private Dictionary<string, string> Read(string filename)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(filename))
			{
				int i = line.IndexOf('=');
				// Lines without '=' or starting with '=' are skipped; a later duplicate key
				// overwrites an earlier one. Only the first '=' splits, so "Caption=a=b" gives the
				// value "a=b".
				if (i > 0)
				{
					values[line.Substring(0, i)] = line.Substring(i + 1);
				}
			}
			return values;
		}
	}
}
