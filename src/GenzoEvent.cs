/*
 * Carries the GenzoParam of a finished development to its event handlers.
 */
using System;

namespace PSE
{
	/// <summary>
	/// 現像終了の通知（現像スレッドからフォームへ）
	/// </summary>
	public class GenzoEvent : EventArgs
	{
		public GenzoParam GenzoParam { get; set; }
	}
}
