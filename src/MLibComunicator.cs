/*
 * Computes the colour conversion table in the native MLib library on a background loop. EnQueue
 * snapshots the current gamma tables, colour space and partial colour data as the one pending
 * request. Run, on its own thread, takes that request, computes the table, stores it in Lucky and
 * raises TerminateCalcLucky from that thread. CreateProfile computes on the caller's thread
 * instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using MLibCSWrapper;

namespace PSE
{
	/// <summary>
	/// MLib との通信（色変換テーブルの計算）。要求は EnQueue で受け付け、Run のスレッドで計算する。
	/// </summary>
	internal sealed class MLibComunicator
	{
		public static readonly MLibComunicator Instanse = new MLibComunicator();

		/// <summary>
		/// Raised on the thread running Run, not the UI thread.
		/// </summary>
		public delegate void TerminateCalcLuckyEventHandler(object sender, bool fAllGenzo);
		public event TerminateCalcLuckyEventHandler TerminateCalcLucky;

		/// <summary>
		/// ガンマテーブル. curve k は table[k * point_num + i]（0～65535）
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PSE_GAMMA_LUT
		{
			public int curve_num;
			public int point_num;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4608)]
			public ushort[] table;
		}

		/// <summary>
		/// 33 グリッドの 3D LUT. point[((r * n + g) * n + b) * 3 + c]（0～1）
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PSE_LUT_3D
		{
			public uint grid_num;
			public uint dim;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 33 * 33 * 33 * 3)]
			public double[] point;
		}

		/// <summary>
		/// 現像用の 10 グリッドのテーブル. point[c * n * n * n + (r * n + g) * n + b]（0～65535）
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PSE_LUCKY_3D_2
		{
			public ushort dim;
			public ushort generation_id;
			public ushort point_num;
			/// <summary>
			/// 10 points per axis and 3 channels: 3 x 10 x 10 x 10 = 3000 values.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3 * kLuckyPointNum * kLuckyPointNum * kLuckyPointNum)]
			public ushort[] point;
		}

		[DllImport("MLib.dll")]
		public static extern IntPtr MLIBcreateRGBLUTforDotNet(ref PSE_GAMMA_LUT mrgb, ref PSE_GAMMA_LUT grgb, ref PSE_GAMMA_LUT gab,
			int[] matrix, int color_space, int part_num, IntPtr part_definedcolor, IntPtr part_specificcolor);
		[DllImport("MLib.dll")]
		public static extern void MLIBcalcLuckyFromLUT(IntPtr hlut, ref PSE_GAMMA_LUT linear, int colorSpace, ref PSE_LUCKY_3D_2 lucky);
		[DllImport("MLib.dll")]
		public static extern void MLIBreleaseLUT(IntPtr hlut);

		private const int kLuckyPointNum = 10;

		private PartialDataModel partialDataModel = PartialDataModel.Instanse;
		private ImageDataModel imageDataModel = ImageDataModel.Instanse;
		private Utility util = new Utility();
		/// <summary>
		/// Guards waitingQue and waitingData, which hold at most one pending request.
		/// </summary>
		private object queLock = new object();
		private LuckyQue waitingQue = null;
		private CalcData waitingData;
		/// <summary>
		/// Replaced as a whole array after each computation, never filled in place.
		/// </summary>
		private ushort[] lucky = null;
		private bool fThreadLoop = true;

		/// <summary>
		/// 計算の入力（要求した時点の値）
		/// </summary>
		private class CalcData
		{
			public PSE_GAMMA_LUT mrgb, grgb, gab, linear;
			public int[] table3_20;
			public uint colorSpace;
			public int basePartialDataNum;
			public int[] definedColor;
			public int[] specificColor;
		}

		/// <summary>
		/// 現在の色変換テーブル（なければ null）
		/// </summary>
		public ushort[] Lucky
		{
			get { return lucky; }
		}

		public int LuckyPointNum
		{
			get { return kLuckyPointNum; }
		}

		public bool FThreadLoop
		{
			get { return fThreadLoop; }
			set { fThreadLoop = value; }
		}

		private MLibComunicator()
		{
		}

		/// <summary>
		/// 計算スレッド. FThreadLoop が false になると終わる
		/// </summary>
		public void Run()
		{
			// Waits at most 100 ms when nothing is pending, so a false FThreadLoop ends the loop
			// soon after. The request is taken and cleared under the lock but computed outside it,
			// so EnQueue is not held up during a computation.
			while (fThreadLoop)
			{
				LuckyQue que;
				CalcData data;
				lock (queLock)
				{
					if (waitingQue == null)
					{
						Monitor.Wait(queLock, 100);
					}
					que = waitingQue;
					data = waitingData;
					waitingQue = null;
				}
				if (que != null)
				{
					lucky = CalcLucky(data);
					DebugOutput.DebugOutputLUT(this, util, partialDataModel, imageDataModel, data.table3_20, data.colorSpace);
					if (TerminateCalcLucky != null)
					{
						TerminateCalcLucky(this, que.FAllGenzo);
					}
				}
			}
		}

		/// <summary>
		/// 計算要求. 計算待ちの要求があれば一つにまとめる（値は新しい要求のもの）
		/// </summary>
		public void EnQueue(LuckyQue que)
		{
			// Inputs are read before locking, at request time. A newer request replaces a pending
			// one but ORs in its flags: pending FAllGenzo true plus new false gives true, so no
			// full redevelopment is dropped. Pulse wakes Run at once.
			CalcData data = MakeCalcData();
			lock (queLock)
			{
				if (waitingQue != null)
				{
					que.FAllProfile |= waitingQue.FAllProfile;
					que.FAllGenzo |= waitingQue.FAllGenzo;
				}
				waitingQue = que;
				waitingData = data;
				Monitor.Pulse(queLock);
			}
		}

		/// <summary>
		/// 新しく開いた画像用にすぐ計算する
		/// </summary>
		public void CreateProfile()
		{
			// Bypasses the queue and raises no event.
			lucky = CalcLucky(MakeCalcData());
		}

		private CalcData MakeCalcData()
		{
			CalcData data = new CalcData();
			data.mrgb = util.MakeGammaTable(GammaType.MAKER_RGB_GAMMA);
			data.grgb = util.MakeGammaTable(GammaType.USER_RGB_GAMMA);
			data.gab = util.MakeGammaTable(GammaType.LAB_GAMMA);
			data.linear = util.MakeLinearGammaTable();
			data.table3_20 = util.MakeTable3_20();
			data.colorSpace = imageDataModel.ColorSpace;
			data.basePartialDataNum = partialDataModel.BasePartialDataNum;
			data.definedColor = partialDataModel.MakeDefinedColorPartialInfoForPF3(data.colorSpace);
			data.specificColor = partialDataModel.MakeSpecificColorPartialInfoForPF3(data.colorSpace);
			return data;
		}

		private ushort[] CalcLucky(CalcData data)
		{
			// The int arrays are copied to native memory, 4 bytes per value, because the native
			// call takes them as pointers.
			IntPtr definedColor = Marshal.AllocHGlobal(4 * data.definedColor.Length);
			Marshal.Copy(data.definedColor, 0, definedColor, data.definedColor.Length);
			IntPtr specificColor = Marshal.AllocHGlobal(4 * data.specificColor.Length);
			Marshal.Copy(data.specificColor, 0, specificColor, data.specificColor.Length);

			IntPtr hlut = MLIBcreateRGBLUTforDotNet(ref data.mrgb, ref data.grgb, ref data.gab, data.table3_20,
				(int)data.colorSpace, data.basePartialDataNum, definedColor, specificColor);

			// The managed array holds all 3000 values before the call so it matches the fixed
			// marshalling size; the native call fills it.
			PSE_LUCKY_3D_2 table = new PSE_LUCKY_3D_2();
			table.dim = 3;
			table.generation_id = 1;
			table.point_num = kLuckyPointNum;
			table.point = new ushort[3 * kLuckyPointNum * kLuckyPointNum * kLuckyPointNum];
			MLIBcalcLuckyFromLUT(hlut, ref data.linear, (int)data.colorSpace, ref table);

			// The native LUT handle and both buffers are freed once the table is filled.
			MLIBreleaseLUT(hlut);
			Marshal.FreeHGlobal(definedColor);
			Marshal.FreeHGlobal(specificColor);
			return table.point;
		}
	}
}
