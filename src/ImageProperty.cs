/*
 * Reads picture-style settings from an image through EdsImage and stores them in the shared
 * ImageDataModel singleton. LoadProperty records the model ID and reads the style description,
 * then the style. Only afterwards does it copy the results into the Initial* fields, so those
 * snapshots include any defaults applied after a failed read or a rejected style. Each read path
 * leaves values in the model and returns success instead of reporting failure.
 */
using System;
using EDSDKLib;

namespace PSE
{
	using PSE.Properties;

   	public class ImageProperty
	{
		private ImageDataModel imageDataModel = ImageDataModel.Instanse;

		// セットは個別に行う

		public ImageProperty()
		{
		}

		/// <summary>
		/// プロパティのサイズを取得する
		/// </summary>
		public int GetPropertySize(EdsImage edsImage, uint propID, int param)
		{
			int size = 0;
			EDSDK.EdsDataType type;

			// The reported data type is discarded; only the size is returned.
			edsImage.GetPropertySize(propID, param, out type, out size);
			
			return size;
		}


		public void GetPropertyData(EdsImage edsImage, uint propID, int param, ref byte[] data)
		{
		
			edsImage.GetProperty(propID, param, ref data);

		}

		/// <summary>
		/// プロパティを読み込み初期化
		/// </summary>
		public uint LoadProperty(EdsImage edsImage)
		{
			uint data;
			edsImage.GetProperty(0x01000001, 0, out data);
			imageDataModel.ModelID = data;

			//PictureStyleDescの値の取得（シャープネス、コントラスト、色味、彩度、フィネス、しきい値）
			//PictureStyleの値の取得

            if (Form1._bConnectedEU)
            {
                // This must be set before GetPictureStyleDesc, which reads IsFineDetailSupported;
                // when not connected, the model keeps its earlier value.
                imageDataModel.IsFineDetailSupported = Form1._bCameraSupportedFineDetail;
            }

	        bool success;

			success = GetPictureStyleDesc(edsImage);
            // GetPictureStyleDesc returns true on every path, so GetPictureStyle always runs.
            if (success == true) success = GetPictureStyle(edsImage) ;

			// The snapshots are taken after both reads, so they hold any values that
			// CheckPictureStyle reset.
			imageDataModel.InitialPictureStyle			=	imageDataModel.PictureStyle;
			imageDataModel.InitialContrast				=	imageDataModel.Contrast;
			imageDataModel.InitialSharpness				=	imageDataModel.Sharpness;
			imageDataModel.InitialColorTone				=	imageDataModel.ColorTone;
			imageDataModel.InitialColorSaturation		=	imageDataModel.ColorSaturation;
			imageDataModel.InitialFineness				=	imageDataModel.Fineness;
			imageDataModel.InitialThreshold				=	imageDataModel.Threshold;
			imageDataModel.DigitalExposure				=	0;
			imageDataModel.WhiteBalance					=	31;
			imageDataModel.ClickWBPoint					=	new System.Drawing.Point(0, 0);

            return 0;
		}


		
		public  bool GetPictureStyle(EdsImage edsImage)
		{

			uint result;
			
			uint pictureStyle;

			// PictureStyle
			result = edsImage.GetProperty(0x80000114, 0, out pictureStyle);

			// On failure, the style falls back to BASE without CheckPictureStyle, and the method
			// still returns true.
			if(result == EDSDK.EDS_ERR_OK)
			{
				imageDataModel.PictureStyle = pictureStyle;
				CheckPictureStyle();
				return true;
			}

			// PictureStyleはベース値を使用する
			imageDataModel.PictureStyle = (uint)PICTURE_STYLE.BASE; 
			return true;
		}


		// pictureStyleのチェック # 2006.09.28 追加
		private void CheckPictureStyle()
		{
			// User, user-defined, monochrome and auto styles are replaced by BASE with default
			// parameters after a message; User_Def1–3 reach no switch case, so their message has
			// an empty style name.
			if(( imageDataModel.PictureStyle ==  (uint)PICTURE_STYLE.USER1)   || ( imageDataModel.PictureStyle ==  (uint)PICTURE_STYLE.USER2) 
				|| (imageDataModel.PictureStyle ==  (uint)PICTURE_STYLE.USER3)|| ( imageDataModel.PictureStyle == (uint)PICTURE_STYLE.User_Def1) 
				||(imageDataModel.PictureStyle ==  (uint)PICTURE_STYLE.User_Def2)|| ( imageDataModel.PictureStyle == (uint)PICTURE_STYLE.User_Def3)
				||( imageDataModel.PictureStyle ==  (uint)PICTURE_STYLE.MONOCHROME)  || ( imageDataModel.PictureStyle == (uint)PICTURE_STYLE.AUTO) )
			{
				String str="";
				switch(imageDataModel.PictureStyle)
				{
						//ユーザー設定 1-3
					case (uint)PICTURE_STYLE.USER1:
						str = PSE.STR_PSE_MODE_USER1;
						break;
					case (uint)PICTURE_STYLE.USER2:
						str = PSE.STR_PSE_MODE_USER2;
						break;
					case (uint)PICTURE_STYLE.USER3:
						str = PSE.STR_PSE_MODE_USER3;
						break;
						// モノクロ
					case (uint)PICTURE_STYLE.MONOCHROME:
						str = PSE.STR_PSE_MODE_MONOCHROME;
						break;
						//オート
					case (uint)PICTURE_STYLE.AUTO:
						str  = PSE.STR_PSE_MODE_AUTO;
						break;
				}
				imageDataModel.PictureStyle = (uint)PICTURE_STYLE.BASE;
				System.Windows.Forms.MessageBox.Show(PSE.STR_MESSAGE_1_1 +str+PSE.STR_MESSAGE_1_2+"\n"+PSE.STR_MESSAGE_1_3+PSE.STR_MESSAGE_1_4,"Picture Style Editor", System.Windows.Forms.MessageBoxButtons.OK);		
				// With IsNewPSInitParam set, sharpness is 5 and fineness 2; otherwise they are 3
				// and 4, and the threshold is 4 in both cases when fine detail is supported.
				if (imageDataModel.IsNewPSInitParam)
				{
					imageDataModel.Sharpness	=	5;
				}
				else
				{
					imageDataModel.Sharpness	=	3;
				}
				imageDataModel.Contrast = 0;
				imageDataModel.ColorTone = 0;
				imageDataModel.ColorSaturation = 0;
				if (imageDataModel.IsFineDetailSupported)
				{
					if (imageDataModel.IsNewPSInitParam)
					{
						imageDataModel.Fineness = 2;
					}
					else
					{
						imageDataModel.Fineness = 4;
					}
					imageDataModel.Threshold = 4;
				}
				else
				{
					imageDataModel.Fineness = uint.MaxValue;
					imageDataModel.Threshold = uint.MaxValue;
				}
			}
		}


		public bool GetPictureStyleDesc(EdsImage edsImage)
		{

			uint result;

			EDSDK.EdsPictureStyleDesc data = new EDSDK.EdsPictureStyleDesc();
			
			
			result = edsImage.GetProperty(0x80000115, 0, ref data);

			if (result == EDSDK.EDS_ERR_OK)
			{
				imageDataModel.Sharpness	=	data.sharpness;
				imageDataModel.Contrast		=	data.contrast;
				imageDataModel.ColorTone	=	data.colorTone;
				imageDataModel.ColorSaturation = data.saturation;
				imageDataModel.Fineness		=	data.fineness;
				imageDataModel.Threshold	=	data.threshold;
				// Camera values for fineness and threshold are replaced by uint.MaxValue when fine
				// detail is unsupported, the same values the failure path below uses.
				if (!imageDataModel.IsFineDetailSupported)
				{
					imageDataModel.Fineness = uint.MaxValue;
					imageDataModel.Threshold = uint.MaxValue;
				}
				return true;
			}

			// 失敗の時はデフォルトの値代入
			if (imageDataModel.IsNewPSInitParam)
			{
				imageDataModel.Sharpness	=	5;
			}
			else
			{
				imageDataModel.Sharpness	=	3;
			}
			imageDataModel.Contrast			=	0;
			imageDataModel.ColorTone		=	0;
			imageDataModel.ColorSaturation	=	0;
			imageDataModel.Fineness			=   uint.MaxValue;
			imageDataModel.Threshold		=	uint.MaxValue;

			return true;
		}


	}
}
