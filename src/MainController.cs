/*
 * Takes actions from the main form and passes them on to the tool palette, the navigator, the view
 * controller and the model controller, while holding the image document now being edited.
 * CreateNewImage is the step the rest depends on. It loads a file into a new document and rejects
 * it when reading fails or the image is a multiple exposure. On success it builds a fresh tool
 * palette and navigator, then releases the old ones and the old document. Flags on the shared
 * ImageDataModel choose which image and flag pair the Genzo methods pass to the model controller.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using EDSDKLib;

namespace PSE
{
	/// <summary>
	/// メインフォームからのアクションを受け付けるクラス（データ管理はModelControllerへ）
	///    - ファイルオープン
	///    - アプリケーション終了（ModelControllerへ）
	///    - ビューコントローラへ要求を出すもの
	/// </summary>
	public class MainController
	{
		private ToolPallet toolPallet;			// ツールパレットで構成したフォーム
		private NavigatorForm navigatorForm;	//ナビゲータで構成したフォーム
		private ViewController viewController;	// 画像描画系をつかさどるクラス
		private ModelController modelController;// モデルの実体
		private ImageDocument imageDocument;	// 画像の中身の情報
		private string caption;					// タイトル
		private string copyRight;				// コピーライト
		public  ToolPallet  ToolPallet{get{ return toolPallet;     }}
		public  NavigatorForm Navigator{get{ return navigatorForm; }}
		public  ViewController ViewController{get{ return viewController;  }}
		public  ImageDocument ImageDocument{get{ return imageDocument; } set{ imageDocument = value; }}
		public  string Caption{ get{ return caption;} set{ caption = value; } }
		public  string CopyRight{ get{ return copyRight;} set{ copyRight = value; } }
		PartialDataModel partialDataModel = PartialDataModel.Instanse;
		/// <summary>
		/// Shared single instances fetched through the static Instanse members; flags set on
		/// imageDataModel elsewhere steer the methods below.
		/// </summary>
		ImageDataModel  imageDataModel    = ImageDataModel.Instanse;
		/// <summary>
		/// Only the view is known here. The palette, navigator and document stay null until
		/// CreateNewImage succeeds, so calls that reach them must come after a successful load.
		/// </summary>
		public MainController(ViewController view)
		{
			viewController = view;
			modelController = new ModelController(this);
			imageDocument  = null;
			toolPallet = null;
			navigatorForm = null;
		}

		/// <summary>
		/// RGB入力のコンボボックス「キャンセル」を選択する
		/// </summary>
		public void CancelColorPickButton()
		{
			toolPallet.CancelPickButton();
		}
		/// <summary>
		/// OpenImage実行
		/// </summary>
		public void OpenPSFile()
		{
			toolPallet.OpenPSFile();
		}
		/// <summary>
		/// PSファイルを開くコマンドラインオプション指定時
		/// </summary>
		public void OpenPSFile(string filename)
		{
			toolPallet.OpenPSFile(filename);
		}

		/// <summary>
		/// PSファイルを保存する
		/// </summary>
		public bool SavePSFile()
		{
			return toolPallet.SavePSFile(false);
		}

		public void ClickSetValueOfAdjustmentColor()
		{
			toolPallet.ClickSetValueOfAdjustmentColor();
		}

		/// <summary>
		/// ナビゲータを更新する
		/// </summary>
		public void UpdateNavigator(Bitmap bmp, Rectangle rect, Size size)
		{
			// Sends the current document's histogram along with the picture, so a document must be
			// loaded.
			navigatorForm.UpdateNavigator(bmp, rect, size, imageDocument.GetHistGram());
		}

		public void UpdateNavigator(Bitmap bmp)
		{
			navigatorForm.UpdateNavigator(bmp, imageDocument.GetHistGram());
		}

		public void UpdateNavigator(Rectangle rect, Size size)
		{
			navigatorForm.UpdateNavigator(rect, size);
		}

		public Size GetNavigatorSize()
		{
			return navigatorForm.GetNavigatorSize();
		}

		public void UpdateToolPallet()
		{
			toolPallet.UpdateCircleWheel();
		}

		/// <summary>
		/// 新しい作画結果画像を開く
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public uint CreateNewImage(string filename)
		{
			// バックアップ（前のを
			ImageDocument imageDocumentBk = imageDocument;
			// The old document is kept so any failure can restore it and the picture-style flag,
			// leaving things as they were. The result is DPPGENZO.S_OK on success, 0 when the
			// property query returned 10, uint.MaxValue for a rejected multiple-exposure file, and
			// otherwise the failing library code.
			imageDocument = new ImageDocument(filename);
			bool bk = imageDataModel.FSelectedPictureStyleIsMadeInSelnevel;
			imageDataModel.FSelectedPictureStyleIsMadeInSelnevel = false; // 作画を始める時OPだったらクリアする


			// 読み込み（時間かかるー
			uint dpp_err = imageDocument.Initialize();
			if(dpp_err == DPPGENZO.S_OK)
			{
				// マルチプルエクスポージャーならだめー
				EDSDK.EdsMultipleExposureInfo multipleExposureInfo = new EDSDK.EdsMultipleExposureInfo();
				// A multiple-exposure file is refused: the new document is released, the old
				// document and flag are restored, and uint.MaxValue is returned instead of a library
				// code. A failed query other than 10 is refused the same way with its own code.
				dpp_err = imageDocument.EdsImage.GetProperty(0x01000223u, 0, ref multipleExposureInfo);
				if(dpp_err != 10u && (dpp_err != DPPGENZO.S_OK || multipleExposureInfo.MultipleExposure != 0u))
				{
					imageDocument.EdsImage.Dispose();
					imageDocument.EdsStream.Dispose();
					imageDataModel.FSelectedPictureStyleIsMadeInSelnevel = bk;
					imageDocument = imageDocumentBk;
					return dpp_err == DPPGENZO.S_OK ? uint.MaxValue : dpp_err;
				}

				// A query result of 10 passed the check above and is replaced with 0 before it is
				// returned.
				if(dpp_err == 10u){
					dpp_err = 0u;
				}

				imageDataModel.Filename = filename;		// ファイル名

				//　ここから変更していく
				ToolPallet toolPalletBk = this.toolPallet;
				NavigatorForm navigatorFormBk = this.navigatorForm;

				// New forms are built before the old ones go, so the fields never refer to
				// disposed forms. Each old form's position is saved to the settings before it is
				// disposed, and the old palette first drops its delegate through
				// DeleteDelegateMlibCalcLucky.
				this.toolPallet = new ToolPallet(this);
				this.navigatorForm = new NavigatorForm(this);

				if(toolPalletBk != null)		// ツールパレットはすでに生成されている
				{
					Properties.Settings.Default.ToolPalletLocation = toolPalletBk.Location;
					toolPalletBk.DeleteDelegateMlibCalcLucky();
					toolPalletBk.Dispose();
				}
				if(navigatorFormBk != null)		// ナビゲータもすでに（ry
				{
					Properties.Settings.Default.NavigatorLocation = navigatorFormBk.Location;
					navigatorFormBk.Dispose();
				}
				
				// Colour picking is switched off for the new image before the palette is brought
				// up to date for it.
				imageDataModel.FColorPick = false;
				toolPallet.UpdateToolPalletForPictureStyle();	// ピクチャースタイルをぽーとすれる状態にするか
				// PSを変更したりの時は先に押されとく（1つめの画像が出る前に変更した場合対策
				toolPallet.UpdatePictureStyleDetailForNewImage();

				// 旧imageDocumentの解放
				// カラー補正する画像によっては（partialImageが1000x1000を超えた時などに）落ちることがあるので、先に解放しておいてみる
				if(imageDocumentBk != null)
				{
					// The old document's bitmaps are dropped and its image and stream disposed
					// only after the new forms exist; nothing here refers to the old document
					// afterwards.
					if(imageDocumentBk.AfterProfileHalfImage.Bmp != null)
					{
						imageDocumentBk.AfterProfileHalfImage.Bmp = null;
					}

					if(imageDocumentBk.BeforeProfileHalfImage.Bmp != null)
					{
						imageDocumentBk.BeforeProfileHalfImage.Bmp = null;
					}
					if(imageDocumentBk.DppGenzoImage.Bmp != null)
					{
						imageDocumentBk.DppGenzoImage.Bmp = null;
					}
					if(imageDocumentBk.DppGenzoPartialImage.Bmp != null)
					{
						imageDocumentBk.DppGenzoPartialImage.Bmp = null;
					}
					if(imageDocumentBk.EdsImage != null)
					{
						imageDocumentBk.EdsImage.Dispose();
					}
					if(imageDocumentBk.EdsStream != null)
					{
						imageDocumentBk.EdsStream.Dispose();
					}
				}
			}
			else{
				// 例外あった場合
				imageDataModel.FSelectedPictureStyleIsMadeInSelnevel = bk;
				// Only the flag and the document are restored, because the forms were never
				// replaced on this path.
				imageDocument = imageDocumentBk;
			}
			return dpp_err;
		}

		/// <summary>
		/// ビューから取得した色をツールパレットへ渡す
		/// </summary>
		public void ColorPickUpFromView(Color color)
		{
			toolPallet.ColorPickFromView(color);
		}

		/// <summary>
		/// 補正前後の画像を作成する
		/// </summary>
		public void GenzoAllImage(Rectangle src, Size dest, Point p, double mag)  
		{
			// With FBeforeEdit set, the whole EdsImage is passed with the trailing flags
			// true,false; otherwise EdsPartialImage is passed with false,true. GenzoHalfImage
			// sends the same pair as fBefore and its opposite.
			if(imageDataModel.FBeforeEdit)
			{
				modelController.GenzoAllImage(src, dest, p, mag, imageDocument, imageDocument.EdsImage, true, false);
			}
			else
			{
				modelController.GenzoAllImage(src, dest, p, mag, imageDocument, imageDocument.EdsPartialImage, false, true);
			}

		}

		/// <summary>
		///	サムネイルと作成結果画像を作成する
		/// </summary>
		public void GenzoThumnailAndImage(Rectangle src, Size dest, Point p, double mag)  
		{
			// Both branches pass EdsPartialImage; FBeforeEdit only swaps the two trailing flags.
			if(imageDataModel.FBeforeEdit)
			{
				modelController.GenzoThumbnailAndImage(src, dest, p, mag, imageDocument, imageDocument.EdsPartialImage, true, false);
			}
			else
			{
				modelController.GenzoThumbnailAndImage(src, dest, p, mag, imageDocument, imageDocument.EdsPartialImage, false, true);
			}

		}


		
		public void FirstGenzoAllImage(Rectangle src, Size dest, Point p, double mag)  
		{
			// Passes the whole EdsImage with both trailing flags true, whatever FBeforeEdit holds.
			modelController.GenzoAllImage(src, dest, p, mag, imageDocument, imageDocument.EdsImage, true, true);
		}

		/// <summary>
		/// 画像を作成する
		/// </summary>
		/// <param name="src"></param>
		/// <param name="dest"></param>
		/// <param name="p"></param>
		/// <param name="mag"></param>
		/// <param name="fOnlyAfterImage"></param>
		public void GenzoImage(Rectangle src, Size dest, Point p, double mag, bool fOnlyAfterImage)
		{
			// Three cases. FBeforeEdit passes EdsImage with true,false. Otherwise EdsImage goes
			// with true,true, unless fOnlyAfterImage is set, in which case EdsPartialImage goes
			// with false,true.
			if(imageDataModel.FBeforeEdit)
			{
				modelController.GenzoImage(src, dest, p, mag, imageDocument, imageDocument.EdsImage, true, false);
			}
			else
			{
				if(!fOnlyAfterImage)
				{
					modelController.GenzoImage(src, dest, p, mag, imageDocument, imageDocument.EdsImage, true, true);
				}
				else
				{
					modelController.GenzoImage(src, dest, p, mag, imageDocument, imageDocument.EdsPartialImage, false, true);
				}
			}
		}

		/// <summary>
		/// ソフトウェア閉じる
		/// </summary>
		public void CloseApp()
		{
			modelController.CloseApp();
		}

		/// <summary>
		/// ナビゲータ表示オン／オフの時に呼ぶ
		/// </summary>
		public void ChangeNavigatorDisplay()
		{
			// The navigator is shown only when its display flag is on and
			// NotifyEOSUtility.EUHandle is zero; in every other case it is hidden, and the view is
			// told either way.
			if(imageDataModel.FNavigatorDisp && NotifyEOSUtility.EUHandle == System.IntPtr.Zero){
					navigatorForm.Show();
			}else{
				navigatorForm.Visible = false;
			}
			viewController.UpdataNavigatorFormDisp();
		}
		/// <summary>
		/// ツールパレット表示のオン／オフ時によぶ
		/// </summary>
		public void ChangeToolPalletDisplay()
		{
			// A palette placed off screen, say at (-3000,200), is moved to (0,200). Each negative
			// coordinate is clamped to 0 separately before the palette is shown again.
			if(imageDataModel.FToolPalletDisp){
				toolPallet.Show();
				// -3000とかでおいてた場合
				if(toolPallet.Location.X < 0 || toolPallet.Location.Y < 0)
				{
					if(toolPallet.Location.X < 0)
					{
						toolPallet.Location = new Point(0,toolPallet.Location.Y);
					}
					if(toolPallet.Location.Y < 0)
					{
						toolPallet.Location = new Point(toolPallet.Location.X,0);
					}
					toolPallet.Show();
				}
			}
			else{
				// Hiding the palette also ends any colour pick, so picking cannot go on with the
				// palette hidden.
				toolPallet.Visible = false;
				imageDataModel.FColorPick = false;
				toolPallet.CancelPickButton();		// コンボボックスを純正にする
			}
			
			viewController.UpdateToolPalletDisplay();
		}


		/// <summary>
		/// 画面表示を半分にする
		/// </summary>
		/// <param name="fBefore">trueならlocal補正前を表示させる falseなら作成後</param>
		public void GenzoHalfImage(bool fBefore)
		{
			// Does nothing when the view holds no image; the flag pair sent is fBefore and its
			// opposite.
			if(viewController.FExistImage){
				modelController.GenzoHalfImage(viewController.Magnification, imageDocument, imageDocument.EdsPartialImage, fBefore, !fBefore);
			}
		}

		/// <summary>
		///  PartialDataModel共通フローを使用するColorpick用
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		public Color RGBValFromPointWithPartialInfo(Point p)
		{
			// Maps a point in full-image coordinates onto the half-size partial image by halving
			// each coordinate. The first test admits the image's own width and height, and the
			// second catches what then falls outside the half image. With a 2000-pixel-wide half
			// image, X = 4000 halves to 2000 and yields opaque black, as does any out-of-range
			// point or a missing half image.
			if(0 <= p.X && p.X <= imageDocument.ImageSize.Width
				&& 0 <= p.Y && p.Y <= imageDocument.ImageSize.Height
				&& imageDocument.GetHalfPartialImage() != null)
			{
				Bitmap halfImage = ImageDocument.GetHalfPartialImage();
				if(0 <= p.X/2 && p.X/2 < halfImage.Width &&
					0 <= p.Y/2 && p.Y/2 < halfImage.Height)
				{ 
					return halfImage.GetPixel(p.X/2,p.Y/2);
				}
			}
			return Color.FromArgb(0,0,0);
		}

	/// <summary>
	/// ColorPick用だよー
	/// </summary>
		public Color RGBValFromPoint(Point p)
		{
			// Same sampling and bounds as RGBValFromPointWithPartialInfo, but read from the image
			// GetHalfImage returns.
			if(0 <= p.X && p.X <= imageDocument.ImageSize.Width
				&& 0 <= p.Y && p.Y <= imageDocument.ImageSize.Height
				&& imageDocument.GetHalfImage() != null)
			{
				Bitmap halfImage = ImageDocument.GetHalfImage();
				if(0 <= p.X/2 && p.X/2 < halfImage.Width &&
					0 <= p.Y/2 && p.Y/2 < halfImage.Height)
				{ 
					return halfImage.GetPixel(p.X/2,p.Y/2);
				}
			}
			return Color.FromArgb(0,0,0);
		}

		/// <summary>
		/// 表示カラースペース情報を変更するときに押してください
		/// </summary>
		public void ChangeColorSpace(){

			toolPallet.ChangeColorSpace();
		}

		/// <summary>
		/// 補正実行毎に押してください
		/// </summary>
		/// <param name="param"></param>
		public void NotifyTerminateGenzo(GenzoParam param)
		{
			viewController.NotifyTerminateGenzo(param);		// 配信終わり通知

		}

		/// <summary>
		///   補正変更実行時に押されます（処理ファイルによって叩く先を変更してください）
		/// </summary>
		public void GenzoExecute()
		{
			viewController.ChangeProperty();
		}

		/// <summary>
		///   警告表示の状態を変更する
		/// </summary>
		public void ChangeWarningState(bool fWarning)
		{
			// Both overloads tell the view first. Turning the warning on then removes the
			// navigator's warning check box here, while the other overload removes the tool
			// palette's.
			viewController.ChangeWarningState(fWarning);
			if(fWarning)
			{
				navigatorForm.DeleteWarinigCheckBox();
			}
		}

		public void ChangeWarningState(bool fWarning, bool fY, bool fRGB, int yMin, int yMax, int rgbMin, int rgbMax)
		{
			viewController.ChangeWarningState(fWarning, fY, fRGB, yMin, yMax, rgbMin, rgbMax);
			if(fWarning)
			{
				toolPallet.DeleteWarningCheckBox();
			}
		}
	}
}
