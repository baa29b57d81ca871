/*
 * Drives the photo preview: it turns the view size, fit mode, scroll offset (imageXY) and
 * magnification into source rectangles and destination sizes, asks MainController to regenerate
 * images, and accepts the results in NotifyTerminateGenzo to refresh two preview panels and the
 * navigator through events the form subscribes to. While a regeneration is pending, panels are
 * redrawn from a half-size image by MakeImageFromEnlargementImage, and the CallToForm helpers set
 * fDispImage to choose which of the two sources GetImagePanel1 and GetImagePanel2 use. Mouse,
 * scroll, key and button handlers move imageXY or change magnification and then request new
 * images, and most of them do nothing until the first enlargement result clears fFirstGenzo.
 * Warning overlays on panel 2 blink through OnTimer, and the settings and white-balance dialogs
 * write into the shared ImageDataModel singleton.
 */
namespace PSE {

	using System;
	using System.Threading;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Runtime.InteropServices;
    using System.Drawing.Imaging;
    using System.IO;
    using PSE.Properties;
    using EDSDKLib;
    using MLibCSWrapper;
    /// <summary>
    /// Positions in imageXY, drawXY and windowSize are in screen or display pixels;
    /// CalculateSrcRectangle, CaluculateClickPosition and MakeImageFromEnlargementImage convert
    /// them to image pixels by dividing by magnification, or to half-size image pixels by
    /// multiplying by 0.5/magnification.
    /// </summary>
    public class ViewController {

		#region UnmanagedFunctions
		/// <summary>
		/// Used only by MakeImageFromEnlargementImage, which passes locked 24bpp buffers: first the
		/// display-size destination with its width, height and stride, then the colour-managed crop
		/// with its own width, height and stride.
		/// </summary>
		[DllImport ("WorkData.dll")]
		public static extern void stretchEx (
			IntPtr	pDst, 
			uint	dstw, 
			uint	dsth,
			uint	dstStride, 
			IntPtr	pSrc, 
			uint	srcw,
			uint	srch,
			uint	srcStride);

		/// <summary>
		/// Called by MakeImageFromEnlargementImage with the crop offset in half-size image pixels,
		/// the size and stride of the crop bitmap that receives the pixels, and the size and stride
		/// of the locked half-size source.
		/// </summary>
		[DllImport ("WorkData.dll")]
		public static extern void partial (
			IntPtr	pDst,
			uint	xOffset,
			uint	yOffset,
			uint	dstw, 
			uint	dsth,
			uint	dstStride, 
			IntPtr	pSrc, 
			uint	srcw,
			uint	srch,
			uint	srcStride);

		/// <summary>
		/// Each warning routine edits a locked 24bpp clone in place; the maximum is passed before
		/// the minimum, and MakeColorRangeBitmap and MakeHighlightBitmap pass them in that order.
		/// </summary>
		[DllImport("WorkData.dll")]
		public static extern void RGBWarningImage(int w, int h, int stride, int maxRange, int minRange, IntPtr destBuffer);

		[DllImport("WorkData.dll")]
		public static extern void YWarningImage(int w, int h, int stride, int maxRange, int minRange, IntPtr destBuffer);

		/// <summary>
		/// Receives the lower and upper HSL bounds read from PartialDataModel; MakeInfluenceBitmap
		/// calls it only when that model has at least one entry.
		/// </summary>
		[DllImport("WorkData.dll")]
		public static extern void HSLWarningImage(int w, int h, int stride, HSL lowerHSL, HSL upperHSL, IntPtr destBuffer);
		#endregion UnmanagedFunctions

		#region fieldValusable
		/// <summary>
		/// Set before the first CreateNewImage call and cleared again on each failure branch of
		/// DragCR2File; resize handling, colour space changes and IsPointOnThePicture check it.
		/// </summary>
		private bool fExistImage = false;
		/// <summary>
		/// Set when a thumbnail result deletes the half-size partial image; FormMouseMove clears it
		/// and asks MainController to build that image again.
		/// </summary>
		private bool fGenzoHalfPartialImage = false;
		/// <summary>
		/// Set when a thumbnail result in before-edit mode deletes the half-size image;
		/// FormMouseMove clears it and requests that image again.
		/// </summary>
		private bool fGenzoHalfImage = false;
		/// <summary>
		/// One flag shared by both panels: true makes GetImagePanel1 and GetImagePanel2 return the
		/// regenerated bitmaps, false makes them enlarge the half-size images.
		/// </summary>
		private bool fDispImage = false;
		/// <summary>
		/// Image-pixel coordinates of the last pixel read out by MouseMove, after
		/// CaluculateClickPosition clamps them to the image.
		/// </summary>
		private System.Drawing.Point point100Percent;
		/// <summary>
		/// Cursor the form should show; handlers set it and then raise UpdateCursor.
		/// </summary>
		private Cursor cursor;
		private Cursor Picker;
		private Cursor WBClick;
        private Cursor MOVE;
		/// <summary>
		/// Size of the viewing area; every layout calculation compares with it or divides by it,
		/// and DuringResize keeps the last value while the window is minimized.
		/// </summary>
		private Size windowSize;
		/// <summary>
		/// Top-left of the visible region inside the magnified image, in display pixels; dividing
		/// by magnification gives image pixels.
		/// </summary>
		private System.Drawing.Point imageXY;
		/// <summary>
		/// Panel offset at which the image is drawn, set by CalculateDispPosition so that an image
		/// smaller than the view is centred.
		/// </summary>
		private System.Drawing.Point drawXY;
		/// <summary>
		/// Display pixels per image pixel; fit mode derives it from the window, the zoom buttons
		/// set fixed steps between 0.125 and 2.0.
		/// </summary>
		private double magnification;
		private FormWindowState windowState;
		/// <summary>
		/// DuringResize compares the current state with the one it saw on its previous call to
		/// decide whether to regenerate.
		/// </summary>
		private FormWindowState preWindowState;
		/// <summary>
		/// True while the space key has suspended the colour picker or the white-balance click
		/// tool; SpaceKeyUp restores a tool and clears it.
		/// </summary>
		private bool fTempPickerFlag = false;
		/// <summary>
		/// Readout of the pixel under the cursor: B values come from the colour before edits, A
		/// values from the colour with partial edits, as HSL, RGB or Lab components chosen by
		/// ColorSpaceIndex.
		/// </summary>
		private int valB1;
		private int valB2;
		private int valB3;
		private int valA1;
		private int valA2;
		private int valA3;
		/// <summary>
		/// True while panels show enlargements because the view moved without a regeneration;
		/// MouseUp requests GenzoImage only when it is set.
		/// </summary>
		private bool fDuringDrag = false;
		#endregion

		// instances
		private MainController mainController;
		/// <summary>
		/// Singleton instances, so any other code reaching them through Instanse sees the same
		/// state this class writes.
		/// </summary>
		private MLibComunicator mLibComunicator = MLibComunicator.Instanse;
		private ImageDataModel imageDataModel = ImageDataModel.Instanse;
		private PartialDataModel partialDataModel = PartialDataModel.Instanse;
        private PF2FileParser pf2FileParser = PF2FileParser.Instanse;
		/// <summary>
		/// Recreated by InitiateApplication for each newly opened image, with its event handlers
		/// wired to this class again.
		/// </summary>
		private WB_DigitalExposure wb_DigitalExposuerDlg;
		private Setting settingDlg;
        private ProcessExplainDialog processExplainDialog;

		/// <summary>
		/// True from InitiateApplication until NotifyTerminateGenzo receives the first enlargement
		/// result; while it is true, rotation, zoom, mouse and key handlers return without acting.
		/// </summary>
		private bool fFirstGenzo = true;
		/// <summary>
		/// Only passed on to GenzoImage calls; the form sets it through FOnePanel.
		/// </summary>
		private bool fOnePanel = true;
		/// <summary>
		/// True when the whole image is scaled to fit the view; CalculateDestSize then also
		/// recomputes magnification.
		/// </summary>
		private bool fFit = true;

		#region DelegateAndEvent
		public delegate void GenzoEventHandler(object sender, GenzoEvent e);
		public event GenzoEventHandler TerminateGenzo;

		public event EventHandler UpdatePanel1;
		public event EventHandler UpdatePanel2;
		public event EventHandler UpdateCursor;
		public event EventHandler InitiateForm;
		public event EventHandler CheckScrollBar;
		
		public delegate void UpdateRGBValEventHandler(object sender, bool fDisp);
		public event UpdateRGBValEventHandler UpdateRGBVal;

		public event EventHandler UpdateMagMenuChecked;

		public delegate void TerminateCalclationEventHandler(object sender, bool fAllGenzo);
		/// <summary>
		/// Raised by the private TerminateCalcLucky handler of MLibComunicator, passing on its
		/// fAllGenzo flag unchanged.
		/// </summary>
		public event TerminateCalclationEventHandler TerminateCalclation;

		public event EventHandler TerminateFirstGenzo;

		public delegate void ChangeToolPalletStatesEventHandler(object sender, bool fDisp);
		public event ChangeToolPalletStatesEventHandler ChangeToolPalletStates;
		public delegate void ChangeNavigatorFormStatesEventHandler(object sender, bool fDisp);
		public event ChangeNavigatorFormStatesEventHandler ChangeNavigatorFormStates;

		public delegate void ChangeBeforeEditStatesEventHandler(object sender, bool fDisp);
		public event ChangeBeforeEditStatesEventHandler ChangeBeforeEditStates;

		public delegate void ChangeColorSpaceEventHandler(object sender, uint colorSpace);
		public event ChangeColorSpaceEventHandler ChangeColorSpace;

		public delegate void AddChildFormEventHandler (object sender, Form childForm);
		public event AddChildFormEventHandler AddChildForm;

		public delegate void ChangeTimerStateEventHandler(object sender, bool fTimerOn);
		/// <summary>
		/// Starts or stops the form timer that drives OnTimer; the warning methods turn it on while
		/// a Y/RGB or influence warning is active.
		/// </summary>
		public event ChangeTimerStateEventHandler ChangeTimerState;

		public delegate void UpdateLayoutButtonEventHandler(object sender, bool fOpen);
		/// <summary>
		/// Raised with true when WB_DigitalExposureMenu opens the white-balance dialog and with
		/// false from CloseWBDialog.
		/// </summary>
		public event UpdateLayoutButtonEventHandler ChangeDigitalExposure_WBDialogStates;
        #endregion
        public ToolPallet ToolPalletWindow
        {
            // Reaches through MainController, so it is only usable after the constructor has
            // created it.
            get { return mainController.ToolPallet; }
        }

		#region Properties
		/// <summary>
		/// exist work image
		/// </summary>
		public bool FExistImage
		{
			get { return fExistImage; }
			set { fExistImage = value;	}
		}

		/// <summary>
		/// disp image or enlagement image
		/// </summary>
		public bool FDispImage
		{
			get { return fDispImage; }
		}

		public System.Drawing.Point Point100Percent
		{
			get { return point100Percent; }
		}

		public Cursor Cursor
		{
			get { return cursor; }
		}

		public bool FOnePanel
		{
			set { fOnePanel = value; }
		}

		public bool FFit
		{
			get { return fFit; }
		}

		public Size WindowSize
		{
			get { return windowSize; }
			set { windowSize = value; }
		}

		public System.Drawing.Point ImageXY
		{
			get { return imageXY; }
		}

		public System.Drawing.Point DrawXY
		{
			get { return drawXY;}
			set { drawXY = value; }
		}

		public double Magnification
		{
			get { return magnification; }
		}

		public FormWindowState WindowState
		{
			set { windowState = value; }
		}
		
		/// <summary>
		/// Before-edit readout values written by MouseMove; their meaning depends on
		/// ColorSpaceIndex at the time of the last move.
		/// </summary>
		public int ValB1 { get { return valB1; } }
		public int ValB2 { get { return valB2; } }
		public int ValB3 { get { return valB3; } }

		public int ValA1 { get { return valA1; } }
		public int ValA2 { get { return valA2; } }
		public int ValA3 { get { return valA3; } }
		#endregion

		/// <summary>
		/// MainController is created first because it is given this view; the settings dialog is
		/// then filled from the model, with a fallback to the sRGB monitor profile when the saved
		/// profile file no longer exists, and the MLibComunicator loop starts last on a new thread
		/// once its completion handler is attached.
		/// </summary>
		public ViewController(Size size) {

			mainController = new MainController(this);

			windowSize = size;
			drawXY = new System.Drawing.Point(0, 0);
			imageXY = new System.Drawing.Point(0, 0);

			// ColorSpace uses the encoding ChangeWorkColorSpace writes, 1 when sRGB is chosen and
			// 2 otherwise, and the stored setting is copied straight into it.
			imageDataModel.ColorSpace = Settings.Default.WorkColorSpaceIsSRGB;
			imageDataModel.FMonitorProfileIsSRGB = Settings.Default.OutputProfileIsSRGB;
			imageDataModel.MonitorProfileName = Settings.Default.MonitorProfileName;

			settingDlg = new Setting();
			settingDlg.ChangeWorkColorSpace += new EventHandler(ChangeWorkColorSpace);
			settingDlg.ChangeOutputProfileName += new EventHandler(ChangeOutputProfileName);
			settingDlg.SelectedOutputProfileSRGB += new EventHandler(SelectedOutputProfileSRGB);
			settingDlg.FColorSpace_SRGB = imageDataModel.ColorSpace == 1u;
			settingDlg.FMonitorProfileIsSRGB = imageDataModel.FMonitorProfileIsSRGB;
			settingDlg.MonitorProfileName = imageDataModel.MonitorProfileName;

			// A missing profile file is treated as a request for sRGB output in both the dialog
			// and the model, so MakeDisplayManageObject never receives a path that is not there at
			// start-up.
			if (!settingDlg.FMonitorProfileIsSRGB && !File.Exists(settingDlg.MonitorProfileName)) {
				settingDlg.FMonitorProfileIsSRGB = true;
				imageDataModel.FMonitorProfileIsSRGB = true;
			}

			Picker = new Cursor(new MemoryStream(Resources.Picker));
			WBClick = new Cursor(new MemoryStream(Resources.WBClick));
            MOVE = new Cursor(new MemoryStream(Resources.MOVE));

			// Subscribed before the thread starts, so the handler is already attached when Run
			// begins.
			mLibComunicator.TerminateCalcLucky += new MLibComunicator.TerminateCalcLuckyEventHandler(TerminateCalcLucky);  
			processExplainDialog= new ProcessExplainDialog();
			Thread genzoThread = new Thread(new ThreadStart(mLibComunicator.Run));
			genzoThread.Start();
		}
		/// <summary>
		/// read the raw file
		/// </summary>
		private void InputRawFile() {
			// CreateProfile runs for every opened file, while the display colour-management object
			// is built only once and then reused until a colour space or monitor profile change
			// rebuilds it.
			mLibComunicator.CreateProfile();
			if (imageDataModel.DisplayManage == null) {
				MakeDisplayManageObject();
			}
		}

		/// <summary>
		/// make display manage object
		/// </summary>
		private void MakeDisplayManageObject() {
			// The second constructor argument is 1u for sRGB output, otherwise the monitor profile
			// path; ICCProfileOpen is called before the object is used by ApplyColorManagement
			// elsewhere in this class.
			if (imageDataModel.FMonitorProfileIsSRGB) {
				imageDataModel.DisplayManage = new ColorManagement(imageDataModel.ColorSpace, 1u);
			} else {
				imageDataModel.DisplayManage = new ColorManagement(imageDataModel.ColorSpace, imageDataModel.MonitorProfileName);
			}

			imageDataModel.DisplayManage.ICCProfileOpen();
		}

		/// <summary>
		/// 画像ファイルをドラッグ、またはInputFileCR2メニューから呼ばれる
		/// </summary>
		/// <param name="filename">画像ファイルへのパス</param>
		public bool DragCR2File(String filename) {
			// Returns true only when the file was opened; declining the replacement prompt or any
			// result other than S_OK returns false, which RoleBackApplicationSetting relies on to
			// stop early.
			bool returnBool = true;

			// The folder is remembered even when opening later fails or the user declines.
			Settings.Default.RAWFileInitialPath = Path.GetDirectoryName(filename);

            if (fExistImage) {
				if (MessageBox.Show(PSE.STR_MESSAGE_11, "Picture Style Editor", MessageBoxButtons.YesNo) == DialogResult.Yes) {
					uint result = mainController.CreateNewImage(filename);
					// A replacement resets fit mode, the scroll position and the scroll bars
					// before InitiateApplication queues the first full regeneration.
					if (result == DPPGENZO.S_OK) {
						fFit = true;
						wb_DigitalExposuerDlg.SetWB();
						UpdateMagMenuChecked(this, System.EventArgs.Empty);
						imageXY = new System.Drawing.Point(0, 0);
						CheckScrollBar(this, EventArgs.Empty);
						CalculateImageXY();
						InitiateApplication();
					} else if (result == DPPGENZO.E_FILE_FORMAT) {
						MessageBox.Show(PSE.STR_ERR_MESSAGE2, "Picture Style Editor", MessageBoxButtons.OK);
						returnBool = false;
					} else if (result == uint.MaxValue) {
						MessageBox.Show(PSE.STR_ERR_MESSAGE3, "Picture Style Editor", MessageBoxButtons.OK);
						returnBool = false;
					} else {
						MessageBox.Show(PSE.STR_ERR_MESSAGE1, "Picture Style Editor", MessageBoxButtons.OK);
						returnBool = false;
					}
				} else {
					returnBool = false;
				}
			}else {
				// Set before CreateNewImage and reset on each failure branch, so a failed first
				// open leaves the view without an image.
				fExistImage = true;

                uint result = mainController.CreateNewImage(filename);
				if (result == DPPGENZO.S_OK) {
					InitiateApplication();
					
					// The explanation dialog opens only when the setting asks for it,
					// NotifyEOSUtility.EUHandle is zero, and it is not already visible.
					if (Settings.Default.ShowExplain) {
						if (NotifyEOSUtility.EUHandle == IntPtr.Zero) {
							if (!processExplainDialog.Visible) {
								processExplainDialog.Show();
							}
						}
					}
				} else if (result == DPPGENZO.E_FILE_FORMAT) {
					fExistImage = false;
					MessageBox.Show(PSE.STR_ERR_MESSAGE2, "Picture Style Editor", MessageBoxButtons.OK);
					returnBool = false;
				} else if (result == uint.MaxValue) {
					fExistImage = false;
					MessageBox.Show(PSE.STR_ERR_MESSAGE3, "Picture Style Editor", MessageBoxButtons.OK);
					returnBool = false;
				} else {
					fExistImage = false;
					MessageBox.Show(PSE.STR_ERR_MESSAGE1, "Picture Style Editor", MessageBoxButtons.OK);
					returnBool = false;
				}

			}
			return returnBool;
		} // EndOfDragCR2File



		/// <summary>
		/// initiate application
		/// </summary>
		private void InitiateApplication() {
            
            // Warning overlays and their cached bitmaps belong to the previous image, so they are
            // cleared and the blink timer stopped.
            fHighlight = false;
			fColorRange = false;
			fInfluenceRange = false;
            warningMode = WarningMode.Non;
            InfluenseBitmap = null;
			Y_RGBBitmap = null;

			ChangeTimerState(this, false);

			// Blocks interactive handlers until NotifyTerminateGenzo sees the first enlargement
			// result and runs FirstGenzo.
			fFirstGenzo = true;
			InitiateForm(this, EventArgs.Empty);
			ChangeBeforeEditStates(this, false);
            imageDataModel.FClickWB = false;
			 
            // The dialog position is saved before the old instance is discarded; the new dialog
            // starts from the model's white balance and an exposure of 0.
            if(wb_DigitalExposuerDlg!=null) {
				Settings.Default.WBFormLocation = wb_DigitalExposuerDlg.Location;
				wb_DigitalExposuerDlg.Dispose();
                wb_DigitalExposuerDlg.Close();
			}

			wb_DigitalExposuerDlg = new WB_DigitalExposure();
			wb_DigitalExposuerDlg.ChangeProperty += new EventHandler(ChangeProperty);
			wb_DigitalExposuerDlg.ClickWBButton +=new WB_DigitalExposure.ClickWBButtonEventHandler(ClickWBButton);
			wb_DigitalExposuerDlg.ResetWB += new EventHandler(ResetWB);
			wb_DigitalExposuerDlg.ResetDigitalExposure +=new EventHandler(ResetDigitalExposure);
			wb_DigitalExposuerDlg.CloseWBDialog +=new EventHandler(CloseWBDialog);
			wb_DigitalExposuerDlg.WhiteBalance = imageDataModel.WhiteBalance;
			wb_DigitalExposuerDlg.DigitalExposure = 0;

			// New images start outside before-edit mode and with no unsaved style changes flagged,
			// so CloseApp will not prompt for them.
			imageDataModel.FBeforeEdit = false;
			imageDataModel.FCheckPSFileSave = false;

			// Must run before the regeneration so the profile and the display colour-management
			// object exist when results are drawn.
			InputRawFile();

            // Arguments are evaluated left to right, and in fit mode CalculateDestSize writes
            // magnification, so the magnification passed here is already the fit value.
            mainController.FirstGenzoAllImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification);

		} // EndOfInitiateApplication

		#region callUpdatePanelFunctions
		/// <summary>
		/// Each helper sets fDispImage before raising the event, so the handler's next
		/// GetImagePanel call picks the regenerated image (WithImage) or the half-size enlargement
		/// (WithEnlargementImage).
		/// </summary>
		private void CallToFormUpdatePanel1WithImage() {
            fDispImage = true;
			if (UpdatePanel1 != null) {
				UpdatePanel1(this, System.EventArgs.Empty);
			}
		}
		private void CallToFormUpdatePanel1WithEnlargementImage() {
            fDispImage = false;
			if (UpdatePanel1 != null) {
				UpdatePanel1(this, System.EventArgs.Empty);
			}
		}

		private void CallToFormUpdatePanel2WithImage() {
            fDispImage = true;
			if (UpdatePanel2 != null) {
				UpdatePanel2(this, System.EventArgs.Empty);
			}
		}
		private void CallToFormUpdatePanel2WithEnlargementImage() {
            fDispImage = false;
			if (UpdatePanel2 != null) {
				UpdatePanel2(this, System.EventArgs.Empty);
			}
		}
		#endregion callUpdatePanelFunctions

        /// <summary>
        /// called by LUT calculation thread
        /// </summary>
        private void TerminateCalcLucky(object sender, bool fAllGenzo) {
            if (TerminateCalclation != null) {
                TerminateCalclation(this, fAllGenzo);
            }
        }
		/// <summary>
		/// Regenerates thumbnails and the visible image for the current view;
		/// TerminateCalcLuckyAllGenzo requests the full first-pass regeneration instead.
		/// </summary>
		public void TerminateCalcLucky() {
			mainController.GenzoThumnailAndImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification);
		}
        public void TerminateCalcLuckyAllGenzo()
        {
            mainController.FirstGenzoAllImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification);
        }
		#region acceptEventFromContoroller

		/// <summary>
		/// Navigator points are scaled to preview points first, so press, move and release reuse
		/// the preview's anchor logic; moves go to MouseMoveFromNavigator because the direction of
		/// travel is reversed there.
		/// </summary>
		public void MouseDownNavigatorRectangle(System.Drawing.Point p) {
			 
            MouseDown(NavaigatorPointToPreviewPoint(p), MouseButtons.Left);
		}

		public void MoveNavigatorRectangle(System.Drawing.Point p) {
			MouseMoveFromNavigator(NavaigatorPointToPreviewPoint(p));
		}

		public void MouseUpNavigatorRectangle(System.Drawing.Point p) {
			MouseUp(NavaigatorPointToPreviewPoint(p));
		}
        //called by WB_DigitalExposure form 
		private void ChangeProperty(object sender, System.EventArgs e) {
			imageDataModel.DigitalExposure = wb_DigitalExposuerDlg.DigitalExposure;
			imageDataModel.WhiteBalance = wb_DigitalExposuerDlg.WhiteBalance;
			if (imageDataModel.WhiteBalance == 9) {
				imageDataModel.whiteBalanceColorTemp = wb_DigitalExposuerDlg.ColorTemp;
			}
			mainController.GenzoThumnailAndImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification);
		} // EndOfChangeProperty

        //called by WB_DigitalExposure form
		private void ClickWBButton(object sender, bool fClick) {
			imageDataModel.FClickWB = fClick;
		}
		
		/// <summary>
		/// Takes the dialog's reset white balance into the model and regenerates.
		/// </summary>
		private void ResetWB(object sender, EventArgs e) {
			imageDataModel.WhiteBalance = wb_DigitalExposuerDlg.WhiteBalance;
			mainController.GenzoThumnailAndImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification);
		}

		/// <summary>
		/// The model's exposure is zeroed directly rather than read back from the dialog.
		/// </summary>
		private void ResetDigitalExposure(object sender, EventArgs e) {
			imageDataModel.DigitalExposure = 0.0d;
			mainController.GenzoThumnailAndImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification);
		}

		/// <summary>
		/// Leaves before-edit mode, ends any white-balance click or suspended tool, restores the
		/// palette visibility saved when the dialog opened, then regenerates and sends the current
		/// partial thumbnail to the navigator.
		/// </summary>
		private void CloseWBDialog(object sender, EventArgs e) {
			ChangeBeforeEditStates(this, false);
			imageDataModel.FBeforeEdit = false;
            imageDataModel.FClickWB = false;
			fTempPickerFlag = false;

			imageDataModel.FToolPalletDisp = imageDataModel.FTmpToolPalletDisp;
            
			mainController.ChangeToolPalletDisplay();
			
			ChangeDigitalExposure_WBDialogStates(this, false);
			mainController.FirstGenzoAllImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification);
			mainController.UpdateNavigator(imageDataModel.DisplayManage.ApplyColorManagement(mainController.ImageDocument.ThumbnailPartialImage.Bmp));
		}
		//
		// Acceptd from toolPallat
		private bool fHighlight = false;
		private bool fColorRange = false;
		private bool fInfluenceRange = false;
		/// <summary>
		/// Last ranges given by ChangeWarningState; kept even while the warning is off so a later
		/// GetImagePanel2 can rebuild the overlay.
		/// </summary>
		private int yWarningMin;
		private int yWarningMax;
		private int rgbWraningMin;
		private int rgbWarningMax;
		private WarningMode warningMode;

		/// <summary>
		/// What panel 2 shows at the moment: the plain partial image, the Y/RGB overlay or the
		/// influence overlay; OnTimer flips between Non and one overlay to make it blink.
		/// </summary>
		enum WarningMode {Non = 0, Y_RGB = 1, Influence = 2};
		/// <summary>
		/// Overlay bitmaps built on first use by GetImagePanel2 and cached; code that changes the
		/// image or the ranges sets them to null so they are rebuilt.
		/// </summary>
		private Bitmap Y_RGBBitmap;
		private Bitmap InfluenseBitmap;
		/// <summary>
		/// Ranges are stored even when the warning is turned off. The timer is only started or
		/// stopped here when the influence overlay is not also on, because both options share that
		/// one timer.
		/// </summary>
		public void ChangeWarningState(bool fWarning, bool fY, bool fRGB, int yMin, int yMax, int rgbMin, int rgbMax) {
			yWarningMin = yMin;
			yWarningMax = yMax;

			rgbWraningMin = rgbMin;
			rgbWarningMax = rgbMax;

			if(fWarning) {
				fHighlight = fY;
				fColorRange = fRGB;

				// Discarding the cached overlay makes GetImagePanel2 rebuild it with the new
				// ranges on the next Y_RGB phase.
				Y_RGBBitmap = null;

				if (!fInfluenceRange) {
					ChangeTimerState(this, true);
				}
			
				// The radio selection and ranges are saved to settings only while the warning is
				// on.
				Settings.Default.WarningRadioButtonIsY = fHighlight;
				Settings.Default.Y_MaxValue = yWarningMax;
				Settings.Default.Y_MinValue = yWarningMin;

				Settings.Default.RGB_MaxValue = rgbWarningMax;
				Settings.Default.RGB_MinValue = rgbWraningMin;
			} else {
				fHighlight = false;
				fColorRange = false;
				warningMode = WarningMode.Non;

				if (!fInfluenceRange) {
					ChangeTimerState(this, false);
				}
				// Redraws panel 2 without an overlay at once, since the stopped timer will not
				// trigger another redraw.
				CallToFormUpdatePanel2WithImage();
			}
		}

		/// <summary>
		/// Influence overlay switch; mirrors the other overload, touching the timer only when
		/// neither Y nor RGB warning is on.
		/// </summary>
		public void ChangeWarningState(bool fWarning) {
			fInfluenceRange = fWarning;
			if (fInfluenceRange) {
				InfluenseBitmap = null;
				if (!fHighlight && !fColorRange) {
					ChangeTimerState(this, true);
				}
			} else {
				warningMode = WarningMode.Non;
				if (!fHighlight && !fColorRange) {
					ChangeTimerState(this, false);
				}

				CallToFormUpdatePanel2WithImage();
			}
		}

		/// <summary>
		/// acceppted from Mainform
		/// </summary>
		public void UpdateToolPalletDisplay() {
			ChangeToolPalletStates(this, imageDataModel.FToolPalletDisp);
		}

		public void UpdataNavigatorFormDisp() {
			ChangeNavigatorFormStates(this, imageDataModel.FNavigatorDisp);
		}

		/// <summary>
		/// Update distplay
		/// </summary>
		public Bitmap GetImagePanel1() {
			CalculateDispPosition();
			if (fDispImage) {
				if (mainController.ImageDocument.DppGenzoImage.Bmp != null) {
					return imageDataModel.DisplayManage.ApplyColorManagement(mainController.ImageDocument.DppGenzoImage.Bmp);
				} else {
					return null;
				}

			}else {
				CalculateImageXY();
				Bitmap bmp = mainController.ImageDocument.GetHalfImage();
				if (bmp != null) {
					return MakeImageFromEnlargementImage(bmp);
				} else {
					return null;
				}
			}

		}

		/// <summary>
		/// Panel 2 shows the partial image plus warning overlays. With regenerated images the phase
		/// set by OnTimer picks an overlay, built and cached on first use; in enlargement mode the
		/// timer is stopped and the overlays dropped, because they are built only from the
		/// regenerated partial image.
		/// </summary>
		public Bitmap GetImagePanel2() {
			CalculateDispPosition();
			if (fDispImage) {
				if (warningMode == WarningMode.Y_RGB) {
					if (Y_RGBBitmap != null) {
						return imageDataModel.DisplayManage.ApplyColorManagement(Y_RGBBitmap);
					} else {
						// fHighlight wins when both Y and RGB are set, so only the luminance
						// overlay is built.
						if (fHighlight) {
							MakeHighlightBitmap(yWarningMin, yWarningMax);
							return imageDataModel.DisplayManage.ApplyColorManagement(Y_RGBBitmap);
						} else {
							MakeColorRangeBitmap(rgbWraningMin, rgbWarningMax);
							return imageDataModel.DisplayManage.ApplyColorManagement(Y_RGBBitmap);
						}
					}
				}else if (warningMode == WarningMode.Influence) {
					if (InfluenseBitmap != null) {
						return imageDataModel.DisplayManage.ApplyColorManagement(InfluenseBitmap);
					} else {
						MakeInfluenceBitmap();
						return imageDataModel.DisplayManage.ApplyColorManagement(InfluenseBitmap);
					}
				} else {
					// With the influence option on, each plain redraw asks for the timer again, so
					// blinking resumes after enlargement mode stopped it.
					if (fInfluenceRange) {
						ChangeTimerState(this, true);
					}
					return imageDataModel.DisplayManage.ApplyColorManagement(mainController.ImageDocument.DppGenzoPartialImage.Bmp);
				}
				
			}else {
				ChangeTimerState(this, false);
				Y_RGBBitmap = null;
				InfluenseBitmap = null;
				warningMode = WarningMode.Non;
				CalculateImageXY();
				Bitmap bmp = mainController.ImageDocument.GetHalfPartialImage();
				if (bmp != null) {
					return MakeImageFromEnlargementImage(bmp);
				} else {
					return null;
				}
			}
		} // EndOfGetImagePanel

		/// <summary>
		/// Builds a display-size view from a half-size bitmap: crop the visible region,
		/// colour-manage it, stretch it to destSize. Half-size pixels equal display pixels times
		/// 0.5/magnification; at magnification 0.25 with imageXY.X 300 and a destination width 800,
		/// the crop starts at x 600, is 1600 wide, and is shrunk back to 800.
		/// </summary>
		private Bitmap MakeImageFromEnlargementImage(Bitmap srcBmp) {
			Size destSize = CalculateDestSize();
			uint offsetX = (uint)(imageXY.X * (0.5 / Magnification));
			uint offsetY = (uint)(imageXY.Y * (0.5 / Magnification));
			uint partialWidth = (uint)(destSize.Width * (0.5 / Magnification));
			uint partialHeight = (uint)(destSize.Height * (0.5 / Magnification));
			Bitmap bmp = null;
			Bitmap partialbmp = null;
			Bitmap dispPartialBmp = null;
			BitmapData srcData = null;
			BitmapData partialData = null;
			BitmapData dispPartialData = null;
			BitmapData destData = null;
			try {
				partialbmp = new Bitmap((int)partialWidth, (int)partialHeight);
                srcData = srcBmp.LockBits(new Rectangle(0,0,srcBmp.Width,srcBmp.Height),
					ImageLockMode.ReadWrite,PixelFormat.Format24bppRgb);

				partialData = partialbmp.LockBits(new Rectangle(0,0,partialbmp.Width,partialbmp.Height),
					ImageLockMode.ReadWrite ,PixelFormat.Format24bppRgb);
				
				partial(partialData.Scan0, offsetX,offsetY,
					(uint)partialData.Width,(uint)partialData.Height,(uint)partialData.Stride,
					srcData.Scan0,(uint)srcData.Width, (uint)srcData.Height,(uint)srcData.Stride);

                // The source is released as soon as the crop has been copied out of it.
                srcBmp.UnlockBits(srcData);
				dispPartialBmp = new Bitmap((int)partialWidth, (int)partialHeight);
				dispPartialData = dispPartialBmp.LockBits(new Rectangle(0, 0, dispPartialBmp.Width, dispPartialBmp.Height),
					ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                
				// Writes the managed crop into dispPartialData; when it returns false the branch
				// below replaces the destination with a plain copy of the unmanaged crop, so the
				// view still shows the image.
				bool result = imageDataModel.DisplayManage.ApplyColorManagement(partialData, dispPartialData);
				partialbmp.UnlockBits(partialData);
				partialData = null;

				if (!result) {
					dispPartialBmp.UnlockBits(dispPartialData);
					dispPartialBmp.Dispose();
					dispPartialBmp = new Bitmap(partialbmp);
					dispPartialData = dispPartialBmp.LockBits(new Rectangle(0, 0, dispPartialBmp.Width, dispPartialBmp.Height),
						ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
				}

				// partialbmp is no longer needed after this point; the fallback copy above has
				// already been taken from it. Cleared, so the catch block leaves it alone.
				partialbmp.Dispose();
				partialbmp = null;

				// Only this bitmap is returned; on any exception the intermediates are unlocked
				// and disposed, and null goes back to the GetImagePanel callers.
				bmp = new Bitmap(destSize.Width, destSize.Height);

				destData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
					ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
				stretchEx(destData.Scan0,(uint)destData.Width,(uint)destData.Height,(uint)destData.Stride,
					dispPartialData.Scan0,(uint)dispPartialData.Width,(uint)dispPartialData.Height,(uint)dispPartialData.Stride);
				
				dispPartialBmp.UnlockBits(dispPartialData);
				bmp.UnlockBits(destData);

				dispPartialBmp.Dispose();
			} catch {
				if (partialbmp != null) {
					if (partialData != null) {
						partialbmp.UnlockBits(partialData);
					}
					partialbmp.Dispose();
				}
				if (dispPartialBmp != null) {
					if (dispPartialData != null) {
						dispPartialBmp.UnlockBits(dispPartialData);
					}
					dispPartialBmp.Dispose();
				}
				if (bmp != null) {
					if (destData != null) {
						bmp.UnlockBits(destData);
					}
					bmp.Dispose();
				}
				if (srcData != null) {
					try {
                        srcBmp.UnlockBits(srcData);
					} catch {
					}
				}
				return null;
			}
			return bmp;
		}

		/// <summary>
		/// Clones the partial image so the overlay never changes the bitmap MainController holds,
		/// then marks pixels in the clone through RGBWarningImage.
		/// </summary>
		private void MakeColorRangeBitmap(int minRange, int maxRange) {
			Y_RGBBitmap = (Bitmap)mainController.ImageDocument.DppGenzoPartialImage.Bmp.Clone();

			BitmapData bitData = Y_RGBBitmap.LockBits(new Rectangle(0, 0, Y_RGBBitmap.Width, Y_RGBBitmap.Height),
			ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

			RGBWarningImage(bitData.Width, bitData.Height, bitData.Stride, maxRange, minRange, bitData.Scan0);
			Y_RGBBitmap.UnlockBits(bitData);
		}

		/// <summary>
		/// Same clone-and-mark pattern as MakeColorRangeBitmap, using the luminance warning
		/// routine.
		/// </summary>
		private void MakeHighlightBitmap(int minRange, int maxRange) {
			Y_RGBBitmap = (Bitmap)mainController.ImageDocument.DppGenzoPartialImage.Bmp.Clone();
			
			BitmapData bitData = Y_RGBBitmap.LockBits(new Rectangle(0, 0, Y_RGBBitmap.Width, Y_RGBBitmap.Height),
				ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
			
			YWarningImage(bitData.Width, bitData.Height, bitData.Stride, maxRange, minRange, bitData.Scan0);
			Y_RGBBitmap.UnlockBits(bitData);
		}

		/// <summary>
		/// With no entries in PartialDataModel the cached overlay stays an unmarked copy, so the
		/// blink shows no visible change.
		/// </summary>
		private void MakeInfluenceBitmap() {
			InfluenseBitmap = (Bitmap)mainController.ImageDocument.DppGenzoPartialImage.Bmp.Clone();
			if (partialDataModel.Count != 0) {
				BitmapData bitData = InfluenseBitmap.LockBits(new Rectangle(0, 0, InfluenseBitmap.Width, InfluenseBitmap.Height),
				ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
				HSL lowerHSL = partialDataModel.GetHSLData(PartialDataModel.ColorMode.kColorMode_LowerHSL);
				HSL upperHSL = partialDataModel.GetHSLData(PartialDataModel.ColorMode.kColorMode_UpperHSL);

				HSLWarningImage(bitData.Width, bitData.Height, bitData.Stride, lowerHSL, upperHSL, bitData.Scan0);
				InfluenseBitmap.UnlockBits(bitData);
			}
		}

		/// <summary>
		/// Fit mode needs no scroll area, so the minimum is 0 by 0; otherwise it is the whole
		/// magnified image, letting the container scroll over it.
		/// </summary>
		public System.Drawing.Size GetPanelMinSize() {
			if (fFit) {
				return new System.Drawing.Size(0, 0);
			} else {
				return CalculateDispViewSize();
			}
		}

		/// <summary>
		/// if only the point is on the disp image ,return true
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public bool IsPointOnThePicture(System.Drawing.Point point) {
			if (fExistImage) {
				Size dispSize = CalculateDispViewSize();
				if ((drawXY.X <= point.X) && 
					(point.X <= (drawXY.X + dispSize.Width)) && 
					(drawXY.Y <= point.Y) &&
					(point.Y <= (drawXY.Y + dispSize.Height))) {
					return true;
				} else {
					return false;
				}
			} else {
				return false;
			}
		} // EndOfUsePointOnThePicture

		/// <summary>
		/// if it is accepted a change working color space message,execute it
		/// </summary>
		private void ChangeWorkColorSpace(object sender, EventArgs e) {
			if (settingDlg.FColorSpace_SRGB) {
				imageDataModel.ColorSpace = 1u;
			} else {
				imageDataModel.ColorSpace = 2u;
			}
			MakeDisplayManageObject();

			ChangeColorSpace(this, imageDataModel.ColorSpace);

			// Only with an image open: MainController is told first, then a request with
			// FAllProfile and FAllGenzo set is queued on MLibComunicator.
			if (fExistImage) {
				mainController.ChangeColorSpace();
				LuckyQue lq= new LuckyQue();
				lq.FAllProfile = true;
				lq.FAllGenzo = true;
				mLibComunicator.EnQueue(lq);
			}
		} // EndOfChangeWorkColorSpace

		/// <summary>
		/// A missing profile file forces sRGB output in the dialog before the values are copied
		/// into the model and the display object is rebuilt.
		/// </summary>
		private void ChangeOutputProfileName(object sender, EventArgs e) {
			if (!settingDlg.FMonitorProfileIsSRGB && !File.Exists(settingDlg.MonitorProfileName)) {
				settingDlg.FMonitorProfileIsSRGB = true;
			}

			imageDataModel.MonitorProfileName = settingDlg.MonitorProfileName;
			imageDataModel.FMonitorProfileIsSRGB = settingDlg.FMonitorProfileIsSRGB;
			ChangeMonitorFile();
		}

		private void SelectedOutputProfileSRGB(object sender, EventArgs e) {
			imageDataModel.FMonitorProfileIsSRGB = settingDlg.FMonitorProfileIsSRGB;
		
			ChangeMonitorFile();
		}

		/// <summary>
		/// Rebuilds display colour management; a regeneration and tool palette update follow only
		/// while regenerated images are on screen.
		/// </summary>
		private void ChangeMonitorFile () {
			MakeDisplayManageObject();
			if (fDispImage) {
				mainController.FirstGenzoAllImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification);
				mainController.UpdateToolPallet();
			}
		}

		/// <summary>
		/// Shown modally; its ChangeWorkColorSpace, ChangeOutputProfileName and
		/// SelectedOutputProfileSRGB events call back into this class while it is open.
		/// </summary>
		public void ChangeColorSpaceFromView() {
			if (settingDlg != null) {
				settingDlg.ShowDialog();	
			}
		}
		
		/// <summary>
		/// called from Mainform timer
		/// </summary>
		public void OnTimer() {
			if ((fColorRange || fHighlight) && !fInfluenceRange) {
				switch (warningMode) {
					case WarningMode.Non:
						warningMode = WarningMode.Y_RGB;
						break;
					case WarningMode.Y_RGB:
						warningMode = WarningMode.Non;
						break;
					default:
						warningMode = WarningMode.Non;
						break;
				}
			} else if (!fColorRange && !fHighlight && fInfluenceRange) {
				switch (warningMode) {
					case WarningMode.Non:
						warningMode = WarningMode.Influence;
						break;
					case WarningMode.Influence:
						warningMode = WarningMode.Non;
						break;
					case WarningMode.Y_RGB:
					default:
						warningMode = WarningMode.Non;
						break;
				}

			} else {
				warningMode = WarningMode.Non;
			}

			// Redraws from regenerated images, which also sets fDispImage to true.
			CallToFormUpdatePanel2WithImage();
		}

		/// <summary>
		/// Left Button is clicked
		/// </summary>
		public void PushLeftButton() {
			if (!fFirstGenzo) {
				CaluculateAfterRotatePosition(true);
				mainController.ImageDocument.ImageRotation(true);
				CheckScrollBar(this, EventArgs.Empty);
				CallToFormUpdatePanel1WithEnlargementImage();
				CallToFormUpdatePanel2WithEnlargementImage();
				mainController.GenzoImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification, fOnePanel);
				Size destSize = CalculateDestSize();

				if (imageDataModel.FBeforeEdit) {
					mainController.UpdateNavigator(imageDataModel.DisplayManage.ApplyColorManagement(mainController.ImageDocument.ThumbnailImage.Bmp),
						Rectangle.FromLTRB(imageXY.X,imageXY.Y,imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
						CalculateDispViewSize());
				} else {
					mainController.UpdateNavigator(imageDataModel.DisplayManage.ApplyColorManagement(mainController.ImageDocument.ThumbnailPartialImage.Bmp),
						Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
						CalculateDispViewSize());
				}
				
			}
		} // EndOfPushLeftButton

		/// <summary>
		/// Right Button is clicked
		/// </summary>
		public void PushRightButton() {
			// Same steps as PushLeftButton for the other direction of rotation.
			if (!fFirstGenzo) {
				CaluculateAfterRotatePosition(false);
				mainController.ImageDocument.ImageRotation(false);
				CheckScrollBar(this, EventArgs.Empty);
				CallToFormUpdatePanel1WithEnlargementImage();
				CallToFormUpdatePanel2WithEnlargementImage();
				mainController.GenzoImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification, fOnePanel);

				Size destSize = CalculateDestSize();

				if (imageDataModel.FBeforeEdit) {
					mainController.UpdateNavigator(imageDataModel.DisplayManage.ApplyColorManagement(mainController.ImageDocument.ThumbnailImage.Bmp),
						Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
						CalculateDispViewSize());
				} else {
					mainController.UpdateNavigator(imageDataModel.DisplayManage.ApplyColorManagement(mainController.ImageDocument.ThumbnailPartialImage.Bmp),
						Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
						CalculateDispViewSize());
				}
			}
		} // EndOfPushRightButton

		/// <summary>
		/// Fit Button is clicked
		/// </summary>
		public void PushFitButton() {
			// Does nothing when already in fit mode; otherwise returns to the origin and
			// recomputes the fit magnification before ChangeMagnification redraws.
			if (!fFirstGenzo) {
				if (!fFit) {
					fFit = true;
					imageXY = new System.Drawing.Point(0, 0);
					CalculateFitMagnification();
					ChangeMagnification();
				}
			}
		} // EndOfPushFitButton

		/// <summary>
		/// 100% Button is clicked
		/// </summary>
		public void PushToubaiButton() {
			// Goes to magnification 1.0 while keeping the image point at the view centre where it
			// is, through CalcPositionForClickMagButton.
			if (!fFirstGenzo) {
				if (magnification != 1.0) {
					fFit = false;
					double previousMag = magnification;
					CalcPositionForClickMagButton(previousMag, 1.0);
					ChangeMagnification();
				}
			}
		} // EndOfPushToubaiButton

		/// <summary>
		/// - is clicked
		/// </summary>
		public void PushMinuxButton() {
			// In fit mode the step runs even at 0.125, because leaving fit mode is itself a
			// change; outside fit mode 0.125 is the lower limit.
			if (!fFirstGenzo) {
				if (fFit || magnification != 0.125) {
					fFit = false;
					CalculateMinusMagnification();
					ChangeMagnification();
				}
			}
		} // EndOfPushMinusButton

		/// <summary>
		/// + is clicked
		/// </summary>
		public void PushPlasButton() {
			if (!fFirstGenzo) {
				// In fit mode the step runs even at 2.0; outside fit mode 2.0 is the upper limit.
				if (fFit || magnification != 2.0) {
					fFit = false;
					CalculatePlasMagnification();
					ChangeMagnification();
				}
			}
		} // EndOfPushPlasButton

		/// <summary>
		/// Scroll is occured
		/// </summary>
		public void ScrollBarChanged(ScrollOrientation ori, ScrollEventType type, int value) {
			// saved scroll value
			if (ori == ScrollOrientation.HorizontalScroll) {
				// Repeated ThumbTrack or small-step events with an unchanged value return early so
				// no redundant redraw happens; values are stored clamped at 0.
				if ((type == ScrollEventType.ThumbTrack) || (type == ScrollEventType.SmallDecrement) || (type == ScrollEventType.SmallIncrement)) {
					if (imageXY.X == Math.Max(value, 0)) {
						return;
					}
				}
				imageXY.X = Math.Max(value, 0);

			} else {
				if ((type == ScrollEventType.ThumbTrack) || (type == ScrollEventType.SmallDecrement) || (type == ScrollEventType.SmallIncrement)) {
					if (imageXY.Y == Math.Max(value, 0)) {
						return;
					}
				}
				imageXY.Y = Math.Max(value, 0);
			}

			Size destSize = CalculateDestSize();

			// ThumbTrack only shows enlargements and moves the navigator frame, leaving
			// fDuringDrag set, and the image is regenerated once on ThumbPosition; step events
			// redraw and regenerate at once, and First and Last regenerate without the enlargement
			// pass.
			switch (type) {
				case ScrollEventType.ThumbTrack:
					fDuringDrag = true;
					CallToFormUpdatePanel1WithEnlargementImage();
					CallToFormUpdatePanel2WithEnlargementImage();
					mainController.UpdateNavigator(Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
						CalculateDispViewSize());
					break;
				case ScrollEventType.SmallDecrement:
				case ScrollEventType.SmallIncrement:
				case ScrollEventType.LargeDecrement:
				case ScrollEventType.LargeIncrement:
					fDuringDrag = true;
					CallToFormUpdatePanel1WithEnlargementImage();
					CallToFormUpdatePanel2WithEnlargementImage();
					mainController.UpdateNavigator(Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
						CalculateDispViewSize());
					fDuringDrag = false;
					mainController.GenzoImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification, fOnePanel);
					break;
				case ScrollEventType.ThumbPosition:
					fDuringDrag = false;
					mainController.GenzoImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification, fOnePanel);
					break;
				case ScrollEventType.First:
				case ScrollEventType.Last:
					mainController.UpdateNavigator(Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
										CalculateDispViewSize());
					fDuringDrag = false;
					mainController.GenzoImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification, fOnePanel);
					break;
				default:
					break;
			}
		} // EndOfScrollBarChanged

		/// <summary>
		/// called during mainForm's windowSize is changed
		/// </summary>
		/// <param name="windowSize"></param>
		public void DuringResize(Size windowSize) {
			// The last size is kept while minimized so layout is not computed for a collapsed
			// window.
			if (windowState != FormWindowState.Minimized) {
				this.windowSize = new Size(windowSize.Width, windowSize.Height);
			}
			if(fExistImage) {
				if(windowState != FormWindowState.Minimized) {
					CalculateFitMagnification();
					CallToFormUpdatePanel1WithEnlargementImage();
					CallToFormUpdatePanel2WithEnlargementImage();
					// During an ordinary drag resize only enlargements are drawn; a regeneration
					// is sent on maximizing or when leaving a minimized or maximized state, and
					// other resizes are finished by ResizeEnd.
					if(windowState == FormWindowState.Maximized || preWindowState == FormWindowState.Minimized || preWindowState == FormWindowState.Maximized) {
						mainController.GenzoImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification, fOnePanel);
					}
				} 
				Size destSize = CalculateDestSize();
				mainController.UpdateNavigator(Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
				CalculateDispViewSize());
			}

			// Recorded after the checks so the next call compares against this state.
			preWindowState = windowState;
		}

		public void ResizeEnd(Size windowSize) {
			// Always stores the new size, then regenerates once the resize is over.
			this.windowSize = new Size(windowSize.Width, windowSize.Height);
			if (fExistImage) {
                mainController.GenzoImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification, fOnePanel);
				Size destSize = CalculateDestSize();
				mainController.UpdateNavigator(Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
				CalculateDispViewSize());
			}
		}

		/// <summary>
		/// Mouse Dwon is occured
		/// </summary>
		public void MouseDown(System.Drawing.Point point, MouseButtons button) {
			// Records the drag anchor that MouseMove and MouseMoveFromNavigator measure their
			// deltas from.
			if (!fFirstGenzo) {
				if (button == MouseButtons.Left) {
					beforePoint = new System.Drawing.Point(point.X, point.Y);
					afterPoint = new System.Drawing.Point(point.X, point.Y);
				}
			}
		}// EndOfMouseDwon

		private System.Drawing.Point beforePoint = new System.Drawing.Point(0, 0);
		private System.Drawing.Point afterPoint = new System.Drawing.Point(0, 0);
		private System.Drawing.Point navigatorPoint = new System.Drawing.Point(0, 0);
		public void MouseMoveFromNavigator(System.Drawing.Point point) {
			if (!fFirstGenzo) {
				// Navigator drags add the delta to imageXY so the view follows the navigator
				// frame; the result is clamped to 0 through the magnified image size minus the
				// destination size, e.g. 2000 - 800 = 1200, so 1100 + 300 becomes 1200. MouseUp
				// regenerates later.
				if (FImageBiggarThanView() && !fFit) {
					afterPoint = new System.Drawing.Point(point.X, point.Y);

					System.Drawing.Point m;
					m = new System.Drawing.Point(afterPoint.X - beforePoint.X, afterPoint.Y - beforePoint.Y);

					Size dispImageSize = CalculateDispViewSize();
					Size destSize = CalculateDestSize();

					System.Drawing.Point newImageXY;
					newImageXY = new System.Drawing.Point(Math.Min(Math.Max(0, imageXY.X + m.X), dispImageSize.Width - destSize.Width),
						Math.Min(Math.Max(0, imageXY.Y + m.Y), dispImageSize.Height - destSize.Height));

					if (newImageXY.X != imageXY.X || newImageXY.Y != imageXY.Y) {
						imageXY.X = newImageXY.X;
						imageXY.Y = newImageXY.Y;

						// The anchor moves only when imageXY changed, so motion absorbed by the
						// clamp is measured again from the old anchor.
						beforePoint = afterPoint;

						fDuringDrag = true;
						CallToFormUpdatePanel1WithEnlargementImage();
						CallToFormUpdatePanel2WithEnlargementImage();
					}
				}
			}
		}

		/// <summary>
		/// intermidiate called from Mainform space key down
		/// </summary>
		public void SpaceKeyDown() {
			// Holding space suspends the colour picker, or else the white-balance click tool, and
			// records that in fTempPickerFlag; key repeat does nothing once the flag is set.
			if (!fFirstGenzo) {
				if (!fTempPickerFlag) {
					if (imageDataModel.FColorPick) {
						fTempPickerFlag = imageDataModel.FColorPick;
						imageDataModel.FColorPick = false;
					} else if (imageDataModel.FClickWB) {
						fTempPickerFlag = imageDataModel.FClickWB;
						imageDataModel.FClickWB = false;
					}

					if (fTempPickerFlag) {
                        // MOVE is shown only when the image can be panned, by the same test the
                        // drag code uses.
                        if (!FImageBiggarThanView() || fFit)
                        {
                            cursor = Cursors.Default;
                        }
                        else
                        {
                            cursor = MOVE;
                        }
                        if (UpdateCursor != null)
                        {
                            UpdateCursor(this, EventArgs.Empty);
                        }
					}
				}
			}
		}

		public void SpaceKeyUp() {
			if (!fFirstGenzo) {
				// The restored tool depends on FBeforeEdit: the white-balance click tool in
				// before-edit mode, otherwise the colour picker.
				if (fTempPickerFlag) {
					if (imageDataModel.FBeforeEdit) {
						imageDataModel.FClickWB = true;
						cursor = WBClick;
					}else
					{
						imageDataModel.FColorPick = true;
						cursor = Picker;
					}
					
					UpdateCursor(this, EventArgs.Empty);
				}
			}
			// Cleared even when fFirstGenzo blocked the rest.
			fTempPickerFlag = false;
		}

		public void MouseLeave() {
			// Resets the cursor and hides the pixel readout once the pointer leaves the preview.
			cursor = Cursors.Default;
			if (UpdateCursor != null) {
				UpdateCursor(this, EventArgs.Empty);
			}
			if (UpdateRGBVal != null) {
                UpdateRGBVal(this, false);
			}
		}
		
		/// <summary>
		/// Mouse is moved
		/// </summary>	
		public void MouseMove(System.Drawing.Point point, MouseButtons button, bool fnoEditPanel) {
			if (!fFirstGenzo) {
				// A left-button drag with no pick tool active pans the view; any other movement
				// reads out the pixel under the cursor and updates the cursor shape.
				if (button == MouseButtons.Left && !imageDataModel.FColorPick && !imageDataModel.FClickWB) {
					// Mohe hand tools
					if (FImageBiggarThanView() && !fFit) {
						afterPoint = new System.Drawing.Point(point.X, point.Y);

						System.Drawing.Point m;
						m = new System.Drawing.Point(afterPoint.X - beforePoint.X, afterPoint.Y - beforePoint.Y);
						
						Size dispImageSize = CalculateDispViewSize();
						Size destSize = CalculateDestSize();

						System.Drawing.Point newImageXY;
						newImageXY = new System.Drawing.Point(Math.Min(Math.Max(0, imageXY.X - m.X), dispImageSize.Width - destSize.Width),
							Math.Min(Math.Max(0, imageXY.Y - m.Y), dispImageSize.Height - destSize.Height));

						if (newImageXY.X != imageXY.X || newImageXY.Y != imageXY.Y) {
							imageXY.X = newImageXY.X;
							imageXY.Y = newImageXY.Y;

							beforePoint = afterPoint;

							fDuringDrag = true;
							CallToFormUpdatePanel1WithEnlargementImage();
							CallToFormUpdatePanel2WithEnlargementImage();
							Size dSize = CalculateDestSize();
							mainController.UpdateNavigator(Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + dSize.Width, imageXY.Y + dSize.Height), 
								CalculateDispViewSize());
						}
					}
				} else {
					// The preview point is turned into image pixels, then the colour before edits
					// and the colour with partial edits applied are fetched for it.
					if (IsPointOnThePicture(point) && !fFirstGenzo) {
						System.Drawing.Point clickPoint = CaluculateClickPosition(point);
						point100Percent = clickPoint;

						Color beforeColor = mainController.RGBValFromPoint(clickPoint);
                        Color afterColor = mainController.RGBValFromPointWithPartialInfo(clickPoint);
						
						// ColorSpaceIndex picks the format: 0 converts both colours to HSL, 1
						// keeps RGB, 2 converts to Lab; any other value leaves the previous
						// readout in place.
						switch (imageDataModel.ColorSpaceIndex) {
							case 0: {
								    HSL beforeHSL = partialDataModel.RGBToHSL(beforeColor);
                                    HSL afterHSL = partialDataModel.RGBToHSL(afterColor);
									valB1 = beforeHSL.Hue;
									valB2 = beforeHSL.Saturation;
									valB3 = beforeHSL.Luminance;
									valA1 = afterHSL.Hue;
									valA2 = afterHSL.Saturation;
									valA3 = afterHSL.Luminance;
								}
								break;
							case 1: {
                                    valB1 = beforeColor.R;
                                    valB2 = beforeColor.G;
                                    valB3 = beforeColor.B;
								    valA1 = afterColor.R;
								    valA2 = afterColor.G;
								    valA3 = afterColor.B;
								}
								break;
							case 2: {
                                    PartialDataModel.PSE_LAB_POINT beforeLab = partialDataModel.RGBToLab(beforeColor);
                                    PartialDataModel.PSE_LAB_POINT afterLab = partialDataModel.RGBToLab(afterColor);
									valB1 = beforeLab.L;
									valB2 = beforeLab.a;
									valB3 = beforeLab.b;
									valA1 = afterLab.L;
									valA2 = afterLab.a;
									valA3 = afterLab.b;
								}
								break;
						}

						UpdateRGBVal(this, true);

						// The cursor follows the active tool; without one it is MOVE only when the
						// image can be panned.
						if(imageDataModel.FColorPick) {
							cursor = Picker;
						} else if(imageDataModel.FClickWB) {
							cursor = WBClick;
						} else {
							if(!FImageBiggarThanView() || fFit) {
								cursor = Cursors.Default;
							} else {
                               cursor = MOVE;
							}
						}

					} else {
						if (!FImageBiggarThanView() || fFit) {
							cursor = Cursors.Default;
						} else {
                        cursor = MOVE;
						}
						if (UpdateRGBVal != null) {
							UpdateRGBVal(this, false);
						}
					}
                    
					if (UpdateCursor != null) {
						UpdateCursor(this, EventArgs.Empty);
					}
                    
					// Runs after each non-drag move, so half-size images deleted by a thumbnail
					// result are requested again on the next mouse movement.
					FormMouseMove();
				}
			}
		}// EndOfMouseMove

		/// <summary>
		/// Mouse Up is occured
		/// </summary>
		public void MouseUp(System.Drawing.Point point) {
			// Regenerates the final view once after a drag or navigator move that only showed
			// enlargements, then clears fDuringDrag.
			if ((!fFirstGenzo) && FImageBiggarThanView() && !fFit && fDuringDrag) {
				mainController.GenzoImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification, fOnePanel);
				fDuringDrag = false;
			}
		}// EndOfMouseUp

		/// <summary>
		/// Mouse double click is occured
		/// </summary>
		public void MouseDoubleClick(System.Drawing.Point point, MouseButtons button) {
			if (!fFirstGenzo) {
				if (button == MouseButtons.Left && IsPointOnThePicture(point)) {
					// Only the default or move cursor counts, so double-clicks while picking
					// colours or white balance are ignored; from fit it zooms to 100% around the
					// clicked point, otherwise it returns to fit.
					if ((cursor == Cursors.Default) || (cursor == MOVE)) {
						if (fFit) {
							// The position is computed while magnification still holds the fit
							// value, which is why it runs before magnification becomes 1.0;
							// ChangeMagnification then clamps it.
							CalculatePositionFromFitToToubai(point);
							fFit = false;
							magnification = 1.0;
							ChangeMagnification();
							imageDataModel.FJustAfterFit = true;
						}else {
							PushFitButton();
						}

					}
				}
				
			}
		} // EndOfMouseDoubleClick

		/// <summary>
		/// Mouse Click is occured
		/// </summary>
		public void MouseClick(System.Drawing.Point point, bool fnoEditPanel, MouseButtons button) {
			if (!fFirstGenzo) {
				if (IsPointOnThePicture(point) && !fFirstGenzo) {
					System.Drawing.Point clickPoint = CaluculateClickPosition(point);
					if (button == MouseButtons.Left) {
						if (imageDataModel.FColorPick) {
							Color col;
							// fnoEditPanel selects the colour before edits; otherwise the picked
							// colour includes partial edits.
							if (fnoEditPanel) {
                                col = mainController.RGBValFromPoint(clickPoint);
							}else {
                                col = mainController.RGBValFromPointWithPartialInfo(clickPoint);
							}
							mainController.ColorPickUpFromView(col);
						}else if (imageDataModel.FClickWB){
							// The white-balance point is stored in unrotated image coordinates,
							// and WhiteBalance -1 goes to both model and dialog before the
							// regeneration.
							imageDataModel.ClickWBPoint = CalcOrientation1Position(clickPoint);
							imageDataModel.WhiteBalance = -1;
							wb_DigitalExposuerDlg.WhiteBalance = -1;

							mainController.GenzoThumnailAndImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification);
						}
					} else if (button == MouseButtons.Right) {
						// A right click cancels the active tool: the white-balance click in
						// before-edit mode, otherwise the colour picker.
						if (imageDataModel.FBeforeEdit) {
							wb_DigitalExposuerDlg.CancelWBButton();
							imageDataModel.FClickWB = false;
						}else {
							mainController.CancelColorPickButton();
						}
						fTempPickerFlag = false;
					}
				}
			}
		} // EndOfMouseCkick

		/// <summary>
		/// Maps a point on the shown image back to orientation 1 using ImageSize. With ImageSize
		/// 4000 by 3000, (100, 50) becomes (3900, 2950) for orientation 3, (50, 3900) for 6 and
		/// (2950, 100) for 8; any other value returns the point unchanged.
		/// </summary>
		private System.Drawing.Point CalcOrientation1Position(System.Drawing.Point p) {
			Size size = mainController.ImageDocument.ImageSize;
			
			switch (mainController.ImageDocument.Orientation) {
					case 1:
						return p;
					case 3:
						return new System.Drawing.Point(size.Width - p.X, size.Height - p.Y);
					case 8:
						return new System.Drawing.Point(size.Height - p.Y, p.X);
					case 6:
						return new System.Drawing.Point(p.Y, size.Width - p.X);
					default:
						return p;
			}
		}

		public void FormMouseMove() {
			// Each flag is consumed once: false requests the half-size partial image again, true
			// the half-size before image, matching what NotifyTerminateGenzo deleted.
			if (fGenzoHalfPartialImage) {
				fGenzoHalfPartialImage = false;

				mainController.GenzoHalfImage(false);
			}
			if (fGenzoHalfImage) {
				fGenzoHalfImage = false;
				mainController.GenzoHalfImage(true);
			}
		} // EndOfFormMouseMove

		public void ChangeNavigatorFormDisplay() {
			// Flips the stored visibility and lets MainController apply it.
			imageDataModel.FNavigatorDisp = !imageDataModel.FNavigatorDisp;
			mainController.ChangeNavigatorDisplay();
		} // EndOfChangeNavigatorFormDisplay

		public void ChangeToolPalletDisplay() {
			// If the white-balance dialog is open, the palette command closes it instead;
			// FTmpToolPalletDisp is forced true so CloseWBDialog shows the palette again.
			if (wb_DigitalExposuerDlg.Visible) {
				wb_DigitalExposuerDlg.Visible = false;
				imageDataModel.FTmpToolPalletDisp = true;
				imageDataModel.FClickWB = false;
				fTempPickerFlag = false;

				wb_DigitalExposuerDlg.CancelWBButton();
				CloseWBDialog(this, System.EventArgs.Empty);
			} else {
				// Otherwise the palette is toggled and the colour picker and any suspended tool
				// are switched off.
				imageDataModel.FToolPalletDisp = !imageDataModel.FToolPalletDisp;
				imageDataModel.FColorPick = false;

				fTempPickerFlag = false;
				mainController.ChangeToolPalletDisplay();
			}
		} // EndOfChangeToolPalletDisplay

		public void ClickSetValueOfAdjustmentColor() {
            mainController.ClickSetValueOfAdjustmentColor();
		}

		public void Click12_5Button() {
			// Preset zoom buttons share CalcPositionForClickMagButton, which keeps the centred
			// image point fixed, and do nothing when that magnification is already set.
			if (magnification != 0.125) {
				fFit = false;
				double previousMag = magnification;
				CalcPositionForClickMagButton(previousMag, 0.125);
				ChangeMagnification();
			}
		}

		public void Click25Button() {
			if (magnification != 0.25) {
				fFit = false;
				double previousMag = magnification;
				CalcPositionForClickMagButton(previousMag, 0.25);
				ChangeMagnification();
			}
		}

		public void Click50Button() {
			if (magnification != 0.5) {
				fFit = false;
				double previousMag = magnification;
				CalcPositionForClickMagButton(previousMag, 0.5);
				ChangeMagnification();
			}
		}

		public void Click200Button() {
			if (magnification != 2.0) {
				fFit = false;
				double previousMag = magnification;
				CalcPositionForClickMagButton(previousMag, 2.0);
				
				ChangeMagnification();
			}
		}

		public void InputPF2FileMenu() {
			mainController.OpenPSFile();
		}

		public void SavePF2FileMenu(){
			mainController.SavePSFile();
		}

		// Make WB_DIgitalExposure dialog
		public void WB_DigitalExposureMenu() {
			// Opening enters before-edit mode, shows the before thumbnail in the navigator, and
			// hides the palette after saving its visibility in FTmpToolPalletDisp; closing goes
			// through CloseWBDialog, which restores it.
			if (wb_DigitalExposuerDlg != null) {
				if (!wb_DigitalExposuerDlg.Visible) {
					imageDataModel.FBeforeEdit = true;

					ChangeDigitalExposure_WBDialogStates(this, true);
					
					mainController.UpdateNavigator(imageDataModel.DisplayManage.ApplyColorManagement(mainController.ImageDocument.ThumbnailImage.Bmp));
					imageDataModel.FTmpToolPalletDisp = imageDataModel.FToolPalletDisp;
					imageDataModel.FToolPalletDisp = false;
					mainController.ChangeToolPalletDisplay();

					wb_DigitalExposuerDlg.Show();
				} else {
					wb_DigitalExposuerDlg.Visible = false;
					CloseWBDialog(this, System.EventArgs.Empty);
				}
			}
		} // EndOFWB_DigitalExposureMenu

		/// <summary>
		/// After confirmation, reopens the RAW and style files named in settings and restores the
		/// saved white balance, colour temperature, click point and exposure; it returns true only
		/// when all of that was done.
		/// </summary>
		public bool RoleBackApplicationSetting () {
            if (MessageBox.Show(PSE.STR_MESSAGE_4 + "\n\n" +
                                PSE.STR_MESSAGE_4_1 + "\n" +
                                PSE.STR_MESSAGE_4_2 + "\n" +
                                PSE.STR_MESSAGE_4_3 + "\n" +
                                PSE.STR_MESSAGE_4_4,
                                "Picture Style Editor", MessageBoxButtons.YesNo) == DialogResult.Yes) {

				string rawFilename = Settings.Default.RawFilename;
				string psFilename = Settings.Default.PF2Filename;

				// Each file is opened for reading and closed at once to test that it can be read;
				// any exception in this block shows STR_MESSAGE_8 and returns false.
				try {
					FileStream file = new FileStream(rawFilename, FileMode.Open, FileAccess.Read);
					file.Close();
						try {
							FileStream file2 = new FileStream(psFilename, FileMode.Open, FileAccess.Read);
							file2.Close();

							String caption = ""; String copyright = ""; int lenOverFlow = 0;
							pf2FileParser.GetCaptionAndCopyRight(psFilename, ref caption, ref copyright, ref lenOverFlow);
							if (lenOverFlow == 1) {
								MessageBox.Show(PSE.STR_MESSAGE_2, "Picture Style Editor", MessageBoxButtons.OK);
					            MessageBox.Show(PSE.STR_MESSAGE_8, "Picture Style Editor", MessageBoxButtons.OK);
								return false;
							}

							// Nothing more is restored when the image was not opened or replaced.
							if (!DragCR2File(rawFilename)) {
								return false;
							}
							// Computed before the model is overwritten: true when the saved white
							// balance and colour temperature equal those of the newly opened
							// image; the dialog receives it along with the restored values.
							bool result = imageDataModel.WhiteBalance == Settings.Default.WhiteBalance && imageDataModel.whiteBalanceColorTemp == Settings.Default.ColorTemp;
							
							imageDataModel.ClickWBPoint = Settings.Default.WhiteBalanceClickPoint;
							imageDataModel.WhiteBalance = Settings.Default.WhiteBalance;
							imageDataModel.whiteBalanceColorTemp = Settings.Default.ColorTemp;
							imageDataModel.DigitalExposure = Settings.Default.DigitalExposure;

							// Regeneration is requested again with the restored settings, then the
							// style file is applied.
							mainController.FirstGenzoAllImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification);
							mainController.OpenPSFile(psFilename);
							wb_DigitalExposuerDlg.SetWB_DigitalExposure(result, imageDataModel.WhiteBalance, imageDataModel.WhiteBalanceColorTemp, imageDataModel.DigitalExposure);
							return true;
						} catch {
							MessageBox.Show(PSE.STR_MESSAGE_8, "Picture Style Editor", MessageBoxButtons.OK);
						}
				}catch {
					MessageBox.Show(PSE.STR_MESSAGE_8, "Picture Style Editor", MessageBoxButtons.OK);
				}
				return false;
			} else {
				return false;
			}
		} // EndOfRoleBackApplicationSetting

		/// <summary>
		/// before enlargemnt image was made if the image was half size is changed ,Genzo come to me
		/// </summary>
		public void ChangeProperty() {
            // Regenerates thumbnails and the visible image for the current view, as the dialog's
            // ChangeProperty handler does without copying dialog values.
            mainController.GenzoThumnailAndImage(CalculateSrcRectangle(), CalculateDestSize(), imageXY, magnification);
		}

		/// <summary>
		/// Notify genze of terminate
		/// called by genzo thread
		/// </summary>
		public void NotifyTerminateGenzo(GenzoParam param) {
			// Half-size results are stored only when the job was for the image and orientation
			// still current, so a result from before a rotation or file change is dropped; the
			// event is raised for every result.
			GenzoEvent genzoEvent = new GenzoEvent();
			genzoEvent.GenzoParam = param;

			if (param as EnlargementGenzoParam != null &&
			mainController.ImageDocument.EdsImage == param.edsImage &&
			mainController.ImageDocument.Orientation == param.Orientation) {
				// A non-null Genzo_parameter_b carries Bmp into the before half image and a
				// non-null Genzo_parameter_a carries PartialBmp into the after half image; either
				// may be absent.
				if (param.Genzo_parameter_b != null) {
					mainController.ImageDocument.BeforeProfileHalfImage.Bmp = param.Bmp;
				}
				if (param.Genzo_parameter_a != null) {
					mainController.ImageDocument.AfterProfileHalfImage.Bmp = param.PartialBmp;
				}
			} 
            
			if (TerminateGenzo != null) {
				TerminateGenzo(this, genzoEvent);
			}
		} // EndOfNotifyTerminateGenzo

		public void NotifyTerminateGenzo(GenzoEvent e) {
			GenzoParam param = e.GenzoParam;
			// An image result is shown only if its magnification, position, orientation and image
			// still match the view, so results for a view since left are ignored; results with a
			// destination width of 3888 are skipped too.
			if (param as ImageGenzoParam != null) {
				if (param.DestSize.Width != 3888) {
					if (magnification == ((ImageGenzoParam)param).Magnification) {
						if (imageXY.X == ((ImageGenzoParam)param).Point.X) {
							if (imageXY.Y == ((ImageGenzoParam)param).Point.Y) {
								if (mainController.ImageDocument.Orientation == param.Orientation) {
									if (mainController.ImageDocument.EdsImage == param.edsImage) {
										// New regenerated images make the cached overlays stale,
										// so they are dropped and the blink timer is requested
										// again.
										if (fHighlight || fColorRange || fInfluenceRange) {
											Y_RGBBitmap = null;
											InfluenseBitmap = null;
											ChangeTimerState(this, true);
										}
										if (param.Genzo_parameter_b != null) {
											mainController.ImageDocument.DppGenzoImage.Bmp = param.Bmp;
											CallToFormUpdatePanel1WithImage();
										}

										if (param.Genzo_parameter_a != null) {
											mainController.ImageDocument.DppGenzoPartialImage.Bmp = param.PartialBmp;
											CallToFormUpdatePanel2WithImage();
										}
									}
								}
							}
						}
					}
                }
			} else if (param as EnlargementGenzoParam != null) {
				// The first enlargement result ends the opening phase once: FirstGenzo runs and
				// the interactive handlers start responding.
				if (fFirstGenzo) {
					fFirstGenzo = false;
					FirstGenzo();
				}
			} else if (param as ThumbnailGenzoParam != null) {
				// Thumbnail results update the navigator with the thumbnail matching the edit
				// mode, then delete the matching half-size image and set the flag FormMouseMove
				// uses to rebuild it; results for another orientation are ignored.
				if (mainController.ImageDocument.Orientation == param.Orientation) {
					Size destSize = CalculateDestSize();
					if (param.Genzo_parameter_b != null) {
						mainController.ImageDocument.ThumbnailImage.Bmp = param.Bmp;

						if (imageDataModel.FBeforeEdit) {
							mainController.UpdateNavigator(imageDataModel.DisplayManage.ApplyColorManagement(mainController.ImageDocument.ThumbnailImage.Bmp),
								Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
								CalculateDispViewSize());
							mainController.ImageDocument.DeleteHalfImage();
							fGenzoHalfImage = true;
						}
					}
					if (param.Genzo_parameter_a != null) {
						mainController.ImageDocument.ThumbnailPartialImage.Bmp = param.PartialBmp;
						if (!imageDataModel.FBeforeEdit) {
							mainController.UpdateNavigator(imageDataModel.DisplayManage.ApplyColorManagement(mainController.ImageDocument.ThumbnailPartialImage.Bmp),
							Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
							CalculateDispViewSize());
							mainController.ImageDocument.DeleteHalfPartialImage();
							fGenzoHalfPartialImage = true;
						}
						// During the opening phase panel 2 is redrawn from the enlargement as soon
						// as the partial thumbnail arrives.
						if (fFirstGenzo) {
							CallToFormUpdatePanel2WithEnlargementImage();
						}
					}
				}
			}

		} // EndOfNotifyTerminateGenzo

		/// <summary>
		/// Close this app
		/// </summary>
		public bool CloseApp() {
			// With unsaved style changes, Yes saves and aborts closing if saving fails, Cancel
			// aborts, and No closes without saving.
			if (imageDataModel.FCheckPSFileSave) {
				DialogResult result = MessageBox.Show(PSE.STR_MESSAGE_9, "Picture Style Editor", MessageBoxButtons.YesNoCancel);
				if (result == DialogResult.Yes) {
					if (!mainController.SavePSFile()) {
						return false;
					}
				} else if (result == DialogResult.Cancel) {
					return false;
				}
			}
			Settings.Default.WorkColorSpaceIsSRGB = imageDataModel.ColorSpace;
			Settings.Default.OutputProfileIsSRGB = imageDataModel.FMonitorProfileIsSRGB;
			Settings.Default.MonitorProfileName = imageDataModel.MonitorProfileName;
			// A new delegate for the same method and target compares equal, so this removes the
			// subscription made in the constructor.
			mLibComunicator.TerminateCalcLucky -= new MLibComunicator.TerminateCalcLuckyEventHandler(TerminateCalcLucky);
			mainController.CloseApp();
			// Cleared last, after MainController has closed; it belongs to the communicator whose
			// Run the constructor started on its own thread.
			mLibComunicator.FThreadLoop = false;
			return true;
		} // EndOfClose

		private void FirstGenzo() {
			// Shows the tool palette and applies the stored navigator visibility, then hands the
			// navigator, palette and white-balance dialog to the form before announcing that the
			// first regeneration finished.
			imageDataModel.FToolPalletDisp = true;
			imageDataModel.FNavigatorDisp = imageDataModel.FNavigatorDisp;

			mainController.ChangeToolPalletDisplay();
			mainController.ChangeNavigatorDisplay();

			if (AddChildForm != null) {
                AddChildForm(this, mainController.Navigator);
                AddChildForm(this, mainController.ToolPallet);
                AddChildForm(this, wb_DigitalExposuerDlg);
			}
			
			if (TerminateFirstGenzo != null) {
				TerminateFirstGenzo(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Scales by the width ratio only; with a navigator 200 wide and a view 2000 wide the ratio
		/// is 0.1, so (50, 30) becomes (500, 300).
		/// </summary>
		private System.Drawing.Point NavaigatorPointToPreviewPoint(System.Drawing.Point p) {
			double vratio;
			Size navigatorSize = mainController.GetNavigatorSize();
			vratio = (double)navigatorSize.Width / (double)CalculateDispViewSize().Width;
			return new System.Drawing.Point((int)(p.X / vratio), (int)(p.Y / vratio));
		}
		#endregion

		private void CalculateImageXY() {
			// In fit mode the origin is used; otherwise imageXY is clamped so the window never
			// runs past the magnified image. With a view 2000 wide, a window 800 wide and
			// imageXY.X 1500, X becomes 1200; when the window is wider than the image, X is 0.
			if (fFit) {
				imageXY = new System.Drawing.Point(0, 0);
			} else {
				double winWidth = windowSize.Width;
				double winHeight = windowSize.Height;
				double dispWidth, dispHeight;
			    
				Size dispViewSize = CalculateDispViewSize();
				dispWidth = dispViewSize.Width;
				dispHeight = CalculateDispViewSize().Height;

				if (imageXY.X <= 0) {
					imageXY.X = 0;
				} else if (winWidth > dispWidth) {
					imageXY.X = 0;
				} else if (imageXY.X + winWidth > dispWidth) {
					imageXY.X = (int)(dispWidth - winWidth);
				}

				if (imageXY.Y <= 0) {
					imageXY.Y = 0;
				} else if (winHeight > dispHeight) {
					imageXY.Y = 0;
				} else if (imageXY.Y + winHeight > dispHeight) {
					imageXY.Y = (int)(dispHeight - winHeight);
				}
			}
		} // EndOfCalculateImageXY

		/// <summary>
		/// deside whitch part of image genzoed
		/// call from 
		/// 1 genzo
		/// 2 ScrollBarChanged
		/// </summary>
		/// <returns></returns>

		private System.Drawing.Rectangle CalculateSrcRectangle() {
			// Returns the part of the image, in image pixels, that the view shows. At
			// magnification 0.5 with a 4000 by 3000 image, an 800 by 600 window and imageXY (1800,
			// 1000): width 1600, height 1200, x 3600 pulled back to 2400 so it ends at 4000, y
			// 2000, giving (2400, 2000)-(4000, 3200).
			Size imageSize = mainController.ImageDocument.ImageSize;
			double imageX = imageSize.Width;
			double imageY = imageSize.Height;

			if (fFit) {
				return Rectangle.FromLTRB(0, 0, (int)imageX, (int)imageY);
			} else {
				double winWidth = windowSize.Width;
				double winHeight = windowSize.Height;

				double mag = magnification;
				int srcW = (int)Math.Min(imageX, winWidth / mag);
                int srcH = (int)Math.Min(imageY, winHeight / mag);
				
				int srcX = (int)(imageXY.X / mag);
				int srcY = (int)(imageXY.Y / mag);

				int srcRectX = srcX;
				int srcRectY = srcY;
				if (srcX + srcW > imageX) {
					srcRectX = (int)imageX - srcW;
				}

				if (srcY + srcH > imageY ) {
					srcRectY = (int)imageY - srcH;
				}

				return Rectangle.FromLTRB(srcRectX, srcRectY, srcRectX + srcW, srcRectY + srcH);
			}
		} // EndOfCalculateSrcRectangle

		private Size CalculateDestSize() {
			// In fit mode this also writes magnification. A 4000 by 3000 image in an 800 by 500
			// window is taller than the window's aspect, so magnification is 500/3000 and the size
			// is 666 by 500; outside fit mode the size is capped by the window when the image
			// fills it.
			Size imageSize = mainController.ImageDocument.ImageSize;
			double imageX = imageSize.Width;
			double imageY = imageSize.Height;
			double winWidth = windowSize.Width;
			double winHeight = windowSize.Height;
			if (fFit) {
				double iRatio = imageX / imageY;
				double iPanelRatio = winWidth / winHeight;

				if (iRatio >= iPanelRatio) {
					magnification = winWidth / imageX;
					return new Size((int)winWidth, (int)(winWidth / imageX * imageY));
				} else {
					magnification = winHeight / imageY;
					return new Size((int)(winHeight / imageY * imageX), (int)winHeight);
				}
			} else {
				if (FImageBiggarThanView()) {
					Size imageViewSize = CalculateDispViewSize();
					return new Size(Math.Min(windowSize.Width, imageViewSize.Width), Math.Min(windowSize.Height, imageViewSize.Height));
				} else {
					return new Size((int)(imageX * magnification), (int)(imageY * magnification));
				}
			}
		} // EndOfCalculateDestSize

		/// <summary>
		/// True when the magnified width reaches the window width or the magnified height reaches
		/// the window height; 4000 by 3000 at 0.25 is 1000 by 750, so in an 800 by 900 window the
		/// width alone makes it true.
		/// </summary>
		private bool FImageBiggarThanView() {
			double totalWidth, totalHeight;
			double winWidth, winHeight;

            Size totalSize = mainController.ImageDocument.ImageSize;
			totalWidth = totalSize.Width;
			totalHeight = mainController.ImageDocument.ImageSize.Height;

			winWidth = windowSize.Width;
			winHeight = windowSize.Height;

			return ((int)Math.Min(winWidth, totalWidth * magnification) >= winWidth)|| 
				!((int)Math.Min(winHeight, totalHeight * magnification) < winHeight);
		} // EndOfFImageBiggarThanView

		/// <summary>
		/// Uses the same fit rule as CalculateDestSize without touching magnification; otherwise
		/// the whole image scaled by magnification, e.g. 4000 by 3000 at 0.25 is 1000 by 750.
		/// </summary>
		public Size CalculateDispViewSize() {
			double dispWidth, dispHeight;

			Size totalSize = mainController.ImageDocument.ImageSize;
			dispWidth = totalSize.Width;
			dispHeight = mainController.ImageDocument.ImageSize.Height;

			double winWidth = windowSize.Width;
			double winHeight = windowSize.Height;
			if (fFit) {
				double iRatio = dispWidth / dispHeight;
				double iPanelRatio = winWidth / winHeight;

				if (iRatio >= iPanelRatio) {
					return new Size((int)winWidth, (int)(winWidth / dispWidth * dispHeight));
				} else {
					return new Size((int)(winHeight / dispHeight * dispWidth), (int)winHeight);
				}
			} else {
				return new Size((int)(dispWidth * this.magnification), (int)(dispHeight * this.magnification));
			} 
		} // EndOfCalculateDispViewSize

		/// <summary>
		/// Steps down to the next preset: 0.7 becomes 0.5, 1.5 and 2.0 become 1.0, 0.3 becomes
		/// 0.25, and anything below 0.25 becomes 0.125; a value above 2.0 is left unchanged.
		/// </summary>
		private void CalculateMinusMagnification() {
			double previousMag = magnification;
			int WindowsWidthBefore = Math.Min(windowSize.Width,CalculateDispViewSize().Width); 
			int WindowsHeightBefore = Math.Min(windowSize.Height,CalculateDispViewSize().Height); 

			//現在の倍率を見て変える
			if (0.125 > previousMag) {
				magnification = 0.125;
			} else if ((0.125 <= previousMag) && (previousMag <= 0.25)) {
				magnification = 0.125;
			} else if ((0.25 < previousMag) && (previousMag <= 0.5)) {
				magnification = 0.25;
			} else if ((0.5 < previousMag) && (previousMag <= 1.0)) {
				magnification = 0.5;
			} else if ((1.0 < previousMag) && (previousMag <= 2.0)) {
				magnification = 1.0;
			}
			double tmpratio = magnification / previousMag;

			// 倍率が変わったあとの計算
			int WindowsWidthAfter = Math.Min(windowSize.Width,CalculateDispViewSize().Width); 
			int WindowsHeightAfter = Math.Min(windowSize.Height,CalculateDispViewSize().Height); 
			
			// Keeps the image point at the view centre fixed: the old centre offset is scaled by
			// the new/old ratio, then half the new visible size is subtracted.
			imageXY = new System.Drawing.Point(
				Math.Max(0, (int)((ImageXY.X + WindowsWidthBefore / 2) * tmpratio) - WindowsWidthAfter / 2),
				Math.Max(0, (int)((ImageXY.Y + WindowsHeightBefore / 2) * tmpratio) - WindowsHeightAfter / 2));

			//さらに画像サイズに応じて調整
			if (windowSize.Width >= CalculateDispViewSize().Width) {
				imageXY.X = 0;
			} else if (imageXY.X + windowSize.Width > CalculateDispViewSize().Width) {
				imageXY.X = CalculateDispViewSize().Width - windowSize.Width;
			}

			if (windowSize.Height >= CalculateDispViewSize().Height) {
				imageXY.Y = 0;
			} else if (imageXY.Y + windowSize.Height > CalculateDispViewSize().Height) {
				imageXY.Y = CalculateDispViewSize().Height - windowSize.Height;
			}

		} //EndOf CalculateMinusMagnification

		/// <summary>
		/// Steps up to the next preset: 1.0 or more becomes 2.0, 0.7 becomes 1.0, 0.3 becomes 0.5,
		/// 0.2 becomes 0.25, and below 0.125 becomes 0.125; ChangeMagnification clamps the new
		/// position afterwards.
		/// </summary>
		private void CalculatePlasMagnification() {
			double previousMag = magnification;
			int WindowsWidthBefore = Math.Min(windowSize.Width,CalculateDispViewSize().Width); 
			int WindowsHeightBefore = Math.Min(windowSize.Height,CalculateDispViewSize().Height); 

			//現在の倍率を見て変える
			if (1.0 <= previousMag) {
				magnification = 2.0;
			} else if ((0.5 <= previousMag) && (previousMag < 1.0)) {
				magnification = 1.0;
			} else if ((0.25 <= previousMag) && (previousMag < 0.5)) {
				magnification = 0.5;
			} else if ((0.125 <= previousMag) && (previousMag < 0.25)) {
				magnification = 0.25;
			} else {
				magnification = 0.125;
			}
			double tmpratio = magnification / previousMag;

			// 倍率が変わったあとの計算
			int WindowsWidthAfter = Math.Min(windowSize.Width,CalculateDispViewSize().Width); 
			int WindowsHeightAfter = Math.Min(windowSize.Height,CalculateDispViewSize().Height); 
			
			imageXY = new System.Drawing.Point(
				Math.Max(0, (int)((ImageXY.X + WindowsWidthBefore / 2) * tmpratio) - WindowsWidthAfter / 2),
				Math.Max(0, (int)((ImageXY.Y + WindowsHeightBefore / 2) * tmpratio) - WindowsHeightAfter / 2));
		} //EndOf CalculatePlasMagnification


		/// <summary>
		/// The visible sizes must be measured before magnification changes. Window 800 wide,
		/// 4000-wide image, 0.5 to 1.0, imageXY.X 400: the old centre 800 doubles to 1600, minus
		/// 400 gives 1200, so the centred point stays put.
		/// </summary>
		private void CalcPositionForClickMagButton (double beforeMag, double afterMag) {

			int WindowsWidthBefore = Math.Min(windowSize.Width,CalculateDispViewSize().Width); 
			int WindowsHeightBefore = Math.Min(windowSize.Height,CalculateDispViewSize().Height); 
			
			magnification = afterMag;
			double tmpratio = magnification / beforeMag;

			// 倍率が変わったあとの計算
			int WindowsWidthAfter = Math.Min(windowSize.Width,CalculateDispViewSize().Width); 
			int WindowsHeightAfter = Math.Min(windowSize.Height,CalculateDispViewSize().Height); 
			
			imageXY = new System.Drawing.Point(
				Math.Max(0, (int)((ImageXY.X + WindowsWidthBefore / 2) * tmpratio) - WindowsWidthAfter / 2),
				Math.Max(0, (int)((ImageXY.Y + WindowsHeightBefore / 2) * tmpratio) - WindowsHeightAfter / 2));
		}
		
		/// <summary>
		/// Centres an image smaller than the view. Fit mode with a 4000 by 3000 image in an 800 by
		/// 500 window gives (67, 0), since the drawn width is 666; outside fit mode each axis is
		/// half the spare space, or 0 when the image is larger.
		/// </summary>
		private void CalculateDispPosition() {
			double iWid;
			double iHit;
            Size totalSize = mainController.ImageDocument.ImageSize;
			iWid = totalSize.Width;
			iHit = mainController.ImageDocument.ImageSize.Height;

			double wWid;
			double wHit;
			wWid = windowSize.Width;
			wHit = windowSize.Height;
			if (fFit) {
				double iRatio = iWid / iHit;
				double iPanelRatio = wWid / wHit;
				if (iRatio >= iPanelRatio) {
					drawXY = new System.Drawing.Point(0, (int)(wHit - (int)(wWid / iWid * iHit)) / 2);
				} else {
					drawXY = new System.Drawing.Point((int)(wWid - (int)(wHit / iHit * iWid)) / 2, 0);
				}

			} else {

				drawXY = new System.Drawing.Point((int)Math.Max(0, (wWid - iWid * magnification) / 2), (int)Math.Max(0, (wHit - iHit * magnification) / 2));
			}

		} // EndOfCalculateDispPosition
		
		/// <summary>
		/// call from Mainform
		/// </summary>
		private void CalculateFitMagnification() {
			// Only acts in fit mode, using the same aspect rule as CalculateDestSize; outside fit
			// mode magnification is left as it is.
			double iWid;
			double iHit;
			Size imgSize = mainController.ImageDocument.ImageSize;
			iWid = imgSize.Width;
			iHit = mainController.ImageDocument.ImageSize.Height;

			double wWid = windowSize.Width;
			double wHit = windowSize.Height;

			if (fFit) {
				double iRatio = iWid / iHit;
				double iPanelRatio = wWid / wHit;
				if (iRatio >= iPanelRatio) {
					magnification = wWid / iWid;
				} else {
					magnification = wHit / iHit;
				}
			}
		} // EndOfCalculateFitMagnification

		private void CaluculateAfterRotatePosition(bool fLeftRotate) {
			// Rotates the view centre along with the image. View 2000 by 1500, destination 800 by
			// 600, imageXY (100, 200): the centre (500, 500) becomes (500, 1500) for a left turn,
			// giving (100, 1200), or (1000, 500) for a right turn, giving (600, 200); nothing is
			// clamped here.
			Size dispViewSize = CalculateDispViewSize();
			Size destSize = CalculateDestSize();
			System.Drawing.Point p = new System.Drawing.Point(imageXY.X + destSize.Width / 2 , ImageXY.Y + destSize.Height / 2);
			if (fLeftRotate) {
				p = new System.Drawing.Point(p.Y, dispViewSize.Width - p.X);
			} else {
				p = new System.Drawing.Point(dispViewSize.Height - p.Y, p.X);
			}
			imageXY = new System.Drawing.Point(p.X - destSize.Width / 2, p.Y - destSize.Height / 2);
		} // EndOfCaluculateAfterRotatePosition

		private System.Drawing.Point CaluculateClickPosition(System.Drawing.Point point) {
			
			Size winSize = windowSize;
			Size dispViewSize = CalculateDispViewSize();
			Size totalSize = mainController.ImageDocument.ImageSize;

			double imgPointX, imgPointY;
			// When the image fills the window the scroll offset is added, otherwise the centring
			// margin is subtracted. Window 800, view 666, magnification 500/3000, x 100: (800 -
			// 666)/2 is 67, 100 - 67 is 33, divided gives 198. Results are clamped to the last
			// pixel.
			if (winSize.Width <= dispViewSize.Width) {
				imgPointX = (imageXY.X + point.X) / magnification;
			} else {
				imgPointX = (point.X - (winSize.Width - dispViewSize.Width) / 2) / magnification;
			}

			if (winSize.Height <= dispViewSize.Height) {
				imgPointY = (imageXY.Y + point.Y) / magnification;
			} else {
				imgPointY = (point.Y - (winSize.Height - dispViewSize.Height) / 2) / magnification;
			}
			
			if (totalSize.Width <= imgPointX) {
				imgPointX = totalSize.Width - 1;
			}
			if (totalSize.Height <= imgPointY) {
				imgPointY = totalSize.Height - 1;
			}

			return new System.Drawing.Point((int)imgPointX,(int)imgPointY);
		} // EndOfCaluculateClickPosition

		private void CalculatePositionFromFitToToubai(System.Drawing.Point point) {
			Size winSize = windowSize;
			Size dispViewSize = CalculateDispViewSize();

			double imgPointX, imgPointY;

			// vWidth comcides.
			if (winSize.Width == dispViewSize.Width) {
				imgPointX = point.X / magnification;
				imgPointY = (point.Y - (winSize.Height - dispViewSize.Height) / 2) / magnification;
				imageXY.X = (int)Math.Max((imgPointX - windowSize.Width / 2), 0);
				imageXY.Y = (int)Math.Max((imgPointY - windowSize.Height / 2), 0);
			} else {
				imgPointX = (point.X - (winSize.Width - dispViewSize.Width) / 2) / magnification;
				imgPointY = point.Y / magnification;
				imageXY.X = (int)Math.Max((imgPointX - windowSize.Width / 2), 0);
				imageXY.Y = (int)Math.Max((imgPointY - windowSize.Height / 2), 0);
			}
		} // EndOfCalculatePositionFromFitToToubau

		private void ChangeMagnification() {
			// The order matters: scroll bars are updated and imageXY is clamped before the source
			// rectangle is computed, enlargements are drawn while GenzoImage regenerates, and the
			// navigator and zoom menu follow.
			CheckScrollBar(this, EventArgs.Empty);
			CalculateImageXY();
			Size destSize = CalculateDestSize();

			CallToFormUpdatePanel1WithEnlargementImage();
			CallToFormUpdatePanel2WithEnlargementImage();

			mainController.GenzoImage(CalculateSrcRectangle(), destSize, imageXY, magnification, fOnePanel);
			mainController.UpdateNavigator(Rectangle.FromLTRB(imageXY.X, imageXY.Y, imageXY.X + destSize.Width, imageXY.Y + destSize.Height),
				CalculateDispViewSize());
			UpdateMagMenuChecked(this,EventArgs.Empty);
		} // EndOfChangeMagnification
	}
} // end of namespace
