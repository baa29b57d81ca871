using System;

namespace PSE
{
	/// <summary>
	/// 呼び出し元ユーティリティとの連携（この環境には連携先がないので、ハンドルは IntPtr.Zero のまま）
	/// </summary>
	public class NotifyEOSUtility
	{
		public static IntPtr EUHandle = IntPtr.Zero;
	}

	/// <summary>
	/// ユーティリティから受信したイベントの引数
	/// </summary>
	public class ReceivedEventFromEUArgs : EventArgs
	{
	}
}
