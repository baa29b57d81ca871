/*
 * Runs development (Genzo) requests on one background thread. The public Genzo* methods build one
 * GenzoParam per output: the thumbnail, the half-size whole image and the displayed area. Each
 * param is stamped with before and/or after Parameters copied from the current ImageDataModel
 * state and pushed onto genzoQueue under its lock with a pulse. Run takes items one at a time in
 * FIFO order, fills Bmp and PartialBmp through DPPGENZO.Genzo, and passes each finished param to
 * MainController.NotifyTerminateGenzo while holding GenzoLock. CloseApp clears fThreadLoop under
 * the same queue lock to stop the loop, then saves user settings.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using EDSDKLib;

namespace PSE
{
	/// <summary>
	/// 現像の実行（要求を順に現像スレッドで処理し、終わったら MainController に通知する）
	/// </summary>
	public class ModelController
	{
		/// <summary>
		/// 現像スレッドは半分の大きさの画像をこのロックの中で差し替える. UI スレッドはそれらの画像を使う間このロックを持つ
		/// </summary>
		public static readonly object GenzoLock = new object();

		private MainController mainController;
		private ImageDataModel imageDataModel = ImageDataModel.Instanse;
		private MLibComunicator mLibComunicator = MLibComunicator.Instanse;
		private Queue<GenzoParam> genzoQueue = new Queue<GenzoParam>();
		private Thread genzoThread;
		/// <summary>
		/// Read and written only inside lock(genzoQueue), so the worker sees the value set by
		/// CloseApp; once it is false the worker returns even if items are still queued.
		/// </summary>
		private bool fThreadLoop = true;

		public ModelController(MainController mainController)
		{
			this.mainController = mainController;
			genzoThread = new Thread(new ThreadStart(Run));
			// A background thread does not keep the process alive if it is still running at exit.
			genzoThread.IsBackground = true;
			genzoThread.Start();
		}

		/// <summary>
		/// サムネイル、半分の大きさの全体画像、表示画像
		/// </summary>
		public void GenzoAllImage(Rectangle src, Size dest, Point p, double mag, ImageDocument doc, EdsImage img, bool fBefore, bool fAfter)
		{
			// Three separate queue items are handled in this order, so the thumbnail result is
			// notified before the half-size and displayed images.
			EnQueue(MakeThumbnailParam(doc, img), fBefore, fAfter);
			EnQueue(MakeEnlargementParam(mag, doc, img), fBefore, fAfter);
			EnQueue(MakeImageParam(src, dest, p, mag, doc, img), fBefore, fAfter);
		}

		public void GenzoThumbnailAndImage(Rectangle src, Size dest, Point p, double mag, ImageDocument doc, EdsImage img, bool fBefore, bool fAfter)
		{
			EnQueue(MakeThumbnailParam(doc, img), fBefore, fAfter);
			EnQueue(MakeImageParam(src, dest, p, mag, doc, img), fBefore, fAfter);
		}

		public void GenzoImage(Rectangle src, Size dest, Point p, double mag, ImageDocument doc, EdsImage img, bool fBefore, bool fAfter)
		{
			EnQueue(MakeImageParam(src, dest, p, mag, doc, img), fBefore, fAfter);
		}

		public void GenzoHalfImage(double mag, ImageDocument doc, EdsImage img, bool fBefore, bool fAfter)
		{
			EnQueue(MakeEnlargementParam(mag, doc, img), fBefore, fAfter);
		}

		/// <summary>
		/// 現像スレッドを終わらせて設定を保存する
		/// </summary>
		public void CloseApp()
		{
			lock (genzoQueue)
			{
				fThreadLoop = false;
				Monitor.Pulse(genzoQueue);
			}
			// Waits at most 5 seconds for the worker to return; settings are saved whether or not
			// it has ended by then.
			genzoThread.Join(5000);
			Properties.Settings.Default.Save();
		}

		private GenzoParam MakeThumbnailParam(ImageDocument doc, EdsImage img)
		{
			// The source is the whole image, and the target size is whatever the navigator
			// currently fits, taken from MainController.
			return new ThumbnailGenzoParam(img, new Rectangle(new Point(0, 0), doc.ImageSize), mainController.GetNavigatorSize(), doc.Orientation);
		}

		private GenzoParam MakeEnlargementParam(double mag, ImageDocument doc, EdsImage img)
		{
			// Each side is halved with a floor of 1, e.g. a 5 x 1 image gives 2 x 1 rather than 2
			// x 0.
			EnlargementGenzoParam param = new EnlargementGenzoParam(img, new Rectangle(new Point(0, 0), doc.ImageSize),
				new Size(System.Math.Max(doc.ImageSize.Width / 2, 1), System.Math.Max(doc.ImageSize.Height / 2, 1)), doc.Orientation);
			param.Magnification = mag;
			return param;
		}

		private GenzoParam MakeImageParam(Rectangle src, Size dest, Point p, double mag, ImageDocument doc, EdsImage img)
		{
			ImageGenzoParam param = new ImageGenzoParam(img, src, dest, doc.Orientation);
			param.Point = p;
			param.Magnification = mag;
			return param;
		}

		/// <summary>
		/// 補正前は色変換テーブルなし、補正後は現在のテーブルで現像する
		/// </summary>
		private void EnQueue(GenzoParam param, bool fBefore, bool fAfter)
		{
			if (fBefore)
			{
				// The before image uses InitialSharpness and no table (null, 0). The after image
				// uses the current Sharpness plus Lucky and LuckyPointNum. Both are captured at
				// enqueue time, so later model changes do not affect items already queued.
				param.Genzo_parameter_b = new Parameter(imageDataModel.WhiteBalance, imageDataModel.whiteBalanceColorTemp,
					imageDataModel.ClickWBPoint, imageDataModel.DigitalExposure, imageDataModel.InitialSharpness, null, 0);
			}
			if (fAfter)
			{
				param.Genzo_parameter_a = new Parameter(imageDataModel.WhiteBalance, imageDataModel.whiteBalanceColorTemp,
					imageDataModel.ClickWBPoint, imageDataModel.DigitalExposure, imageDataModel.Sharpness, mLibComunicator.Lucky, mLibComunicator.LuckyPointNum);
			}
			// Pulse under the lock wakes the worker if it is blocked in Monitor.Wait in Run.
			lock (genzoQueue)
			{
				genzoQueue.Enqueue(param);
				Monitor.Pulse(genzoQueue);
			}
		}

		private void Run()
		{
			while (true)
			{
				GenzoParam param;
				lock (genzoQueue)
				{
					while (fThreadLoop && genzoQueue.Count == 0)
					{
						// Wait releases the lock while sleeping so EnQueue and CloseApp can take
						// it; both conditions are tested again after each wake or after 100 ms.
						Monitor.Wait(genzoQueue, 100);
					}
					if (!fThreadLoop)
					{
						return;
					}
					// Only the dequeue is inside the lock; development runs outside it so new
					// requests can be queued meanwhile.
					param = genzoQueue.Dequeue();
				}
				Bitmap bmp;
				// A param with neither Parameter set still reaches NotifyTerminateGenzo, just
				// without bitmaps.
				if (param.Genzo_parameter_b != null)
				{
					DPPGENZO.Genzo(param.edsImage, param.Orientation, param.SrcRect, param.DestSize, param.Genzo_parameter_b, out bmp);
					param.Bmp = bmp;
				}
				if (param.Genzo_parameter_a != null)
				{
					DPPGENZO.Genzo(param.edsImage, param.Orientation, param.SrcRect, param.DestSize, param.Genzo_parameter_a, out bmp);
					param.PartialBmp = bmp;
				}
				// NotifyTerminateGenzo is called on this worker thread, not on the UI thread.
				lock (GenzoLock)
				{
					mainController.NotifyTerminateGenzo(param);
				}
			}
		}
	}
}
