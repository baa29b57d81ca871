namespace MLibCSWrapper
{
	/// <summary>
	/// 色変換テーブル計算の要求
	/// </summary>
	public class LuckyQue
	{
		// プロファイルをすべて作り直す
		public bool FAllProfile { get; set; }
		// 計算後に全画像を現像し直す
		public bool FAllGenzo { get; set; }
	}
}
