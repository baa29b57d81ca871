/*
 * Draws a flat, transparent-backed button whose picture follows its state. Mouse, focus and enable
 * handlers each set BtnStatus, and its setter invalidates the control. OnPaint then asks
 * GetCurrentImage for that state's picture, centres it, and draws the text centred over it.
 * Pictures for each state, and an optional colour keyed out of them, are set through
 * designer-visible properties, while the inherited single-image properties are hidden from the
 * designer. CapturingMouse ties a left-button press to its release, so the pressed look lasts
 * while the button is held.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PSE
{
	public class BitmapButton : System.Windows.Forms.Button
	{
		private System.Drawing.Image imageNormal;
		private System.Drawing.Image imageClicked;
		private System.Drawing.Image imageFocused;
		private System.Drawing.Image imageMouseOver;
		private System.Drawing.Image imageDisabled;
		/// <summary>
		/// Color.Empty means no colour is keyed out; any other value is made transparent in the
		/// chosen picture on every paint.
		/// </summary>
		private Color transparentColor = System.Drawing.Color.Empty;

		/// <summary>
		/// Status values set by the event handlers and mapped to a picture by GetCurrentImage; None
		/// always yields no picture.
		/// </summary>
		public enum ButtonStatus
		{
			None = 0,
			Normal = 1,
			Focused = 2, 
			Clicked = 3,
			MouseOver = 4,
			Disable = 5
		}
		/// <summary>
		/// Starts as Normal, so an untouched button shows ImageNormal.
		/// </summary>
		protected ButtonStatus status = ButtonStatus.Normal;
		/// <summary>
		/// Set only by a left-button press and cleared on release; while it is set, mouse moves
		/// keep the capture and leaving the control does not reset the look.
		/// </summary>
		private Boolean CapturingMouse = false;
		/// <summary>
		/// Copied onto the Graphics just before the text is drawn; until set it holds the enum's
		/// zero value.
		/// </summary>
		private System.Drawing.Text.TextRenderingHint rendering;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public BitmapButton()
		{
			// このメソッド呼び出しはデザイナで必要です。
			InitializeComponent();

			//背景色を透明に設定する
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			// Needs the SupportsTransparentBackColor style set just above, since Windows Forms
			// refuses a transparent back colour without it.
			this.BackColor = System.Drawing.Color.Transparent;
			this.FlatStyle = FlatStyle.Flat;
			this.FlatAppearance.BorderSize = 0;

			// Text is drawn with ForeColor, so a button left with this transparent colour shows no
			// visible text until ForeColor is changed, as Create does.
			this.ForeColor = System.Drawing.Color.Transparent;
		}

		/// <summary>
		/// A button for the program's forms: no picture (none is drawn for it), its text in the
		/// control text colour.
		/// </summary>
		internal static BitmapButton Create(string text, Rectangle bounds)
		{
			BitmapButton button = new BitmapButton();
			button.Text = text;
			button.Bounds = bounds;
			button.ForeColor = SystemColors.ControlText;
			return button;
		}

		/// <summary> 
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region コントロール デザイナによって生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// BitmapButton
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Hides Control.Enabled so that enabling or disabling also picks the matching look:
		/// Disable when off, and Focused or Normal when on, depending on focus. A caller holding
		/// the button as a plain Control or Button reaches the base property and skips this.
		/// </summary>
		public new bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
				if(value)
				{
					if(this.Focused)
						BtnStatus = ButtonStatus.Focused;
					else
						BtnStatus = ButtonStatus.Normal;
				}
				else
					BtnStatus = ButtonStatus.Disable;
			}
		}

		/// <summary>
		/// The inherited single-image properties pass straight to the base and are only hidden from
		/// the property grid; the per-state pictures are what OnPaint draws itself.
		/// </summary>
		[Browsable(false)]
		public new System.Drawing.Image Image
		{
			get
			{
				return  base.Image;
			}
			set
			{
				base.Image = value;
			}
		}

		[Browsable(false)]
		public new System.Windows.Forms.ImageList ImageList
		{
			get
			{
				return  base.ImageList;
			}
			set
			{
				base.ImageList = value;
			}
		}

		[Browsable(false)]
		public new int ImageIndex
		{
			get
			{
				return  base.ImageIndex;
			}
			set
			{
				base.ImageIndex = value;
			}
		}

		[Browsable(false)]
		public new string ImageKey
		{
			get
			{
				return  base.ImageKey;
			}
			set
			{
				base.ImageKey = value;
			}
		}

		/// <summary>
		/// Only stored here; OnPaint applies it to the Graphics before drawing the text.
		/// </summary>
		[Category("Appearance")]
		[Browsable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Description("テキストのレンダリングを設定します")]
		public System.Drawing.Text.TextRenderingHint TextRendering
		{
			get
			{
				return rendering;
			}
			set
			{
				rendering = value;
			}
		}

		[Category("Appearance")]
		[Browsable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Localizable(true)]
		[Description("通常時のイメージを設定します")]
		public System.Drawing.Image ImageNormal
		{
			get{ return imageNormal;}
			set{ imageNormal = value; }
		}

		[Category("Appearance")]
		[Browsable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Localizable(true)]
		[Description("ボタンがマウスオーバーされたときのイメージを設定します")]
		public System.Drawing.Image ImageMouseOver
		{
			get{ return imageMouseOver;}
			set{ imageMouseOver = value; }
		}

		[Category("Appearance")]
		[Browsable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Localizable(true)]
		[Description("ボタンがフォーカスされたときのイメージを設定します")]
		public System.Drawing.Image ImageFocused
		{
			get{ return imageFocused;}
			set{ imageFocused = value; }
		}

		[Category("Appearance")]
		[Browsable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Localizable(true)]
		[Description("ボタンがクリックされたときのイメージを設定します")]
		public System.Drawing.Image ImageClicked
		{
			get{ return imageClicked;}
			set{ imageClicked = value; }
		}

		[Category("Appearance")]
		[Browsable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Localizable(true)]
		[Description("ボタンが無効状態のときのイメージを設定します")]
		public System.Drawing.Image ImageDisabled
		{
			get{ return imageDisabled;}
			set{ imageDisabled = value; }
		}

		[Category("Appearance")]
		[Browsable(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Localizable(true)]
		[Description("描画されたときに透明に表示される色です")]
		public  System.Drawing.Color TransparentColor
		{
			get { return transparentColor; }
			set { transparentColor = value; }
		}

		/// <summary>
		/// Every status change goes through this setter, whose Invalidate queues a repaint so the
		/// new picture shows; writing the status field directly would skip that.
		/// </summary>
		private ButtonStatus BtnStatus
		{
			get{ return status; }
			set{ status = value; Invalidate();}
		}

		/// <summary>
		/// Lets the base draw first, then lays the state picture and the text over it. The picture
		/// is centred: a 100x40 button with a 60x20 picture starts it at (20,10), and a picture
		/// larger than the button gets negative offsets and is cut evenly on each side. The chosen
		/// picture must be a Bitmap for the cast to succeed.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Bitmap image = (Bitmap)GetCurrentImage(this.BtnStatus);
			if(image != null)
			{
				if(this.TransparentColor != System.Drawing.Color.Empty)
				{
					image.MakeTransparent(TransparentColor);
				}

				int startX = (this.Width -image.Width) /2 ;
				int startY = (this.Height -image.Height) /2 ;
				e.Graphics.DrawImage(image,startX,startY,image.Width,image.Height);
			}


			// テキストを描く
			if (this.Text != string.Empty)
			{
				//中央寄せとか
				SizeF fsize = e.Graphics.MeasureString(this.Text, this.Font);
				CalcTextTopLeft(this.TextAlign, this.ClientRectangle,new Size((int)fsize.Width,(int)fsize.Height));
				RectangleF rect;
				rect = new RectangleF(this.ClientRectangle.X, this.ClientRectangle.Y,this.ClientRectangle.Width,this.ClientRectangle.Height);
				// Centring on both axes inside the whole client area puts the text in the middle
				// of the button.
				StringFormat format = new StringFormat();
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				// A disabled button draws its text in gray instead of ForeColor.
				if (Enabled)
				{
					using (Brush frcolorbrush = new SolidBrush(this.ForeColor))
					{
						e.Graphics.TextRenderingHint = rendering;
						e.Graphics.DrawString(this.Text, this.Font, frcolorbrush, rect, format);
					}
				}
				else
				{
					e.Graphics.TextRenderingHint = rendering;
					e.Graphics.DrawString(this.Text, this.Font, Brushes.Gray, rect, format);
				}
				format.Dispose();
				
			}
		}

		
		/// <summary>
		/// Only the left button starts the pressed look; capture keeps mouse messages coming to the
		/// button even after the pointer moves off it.
		/// </summary>
		protected override void OnMouseDown (MouseEventArgs e)
		{
			base.OnMouseDown (e);
			if (e.Button == MouseButtons.Left)
			{
				this.Capture = true;
				CapturingMouse = true;
				BtnStatus = ButtonStatus.Clicked;
			}
		}

		/// <summary>
		/// Acts only for a press that began on this button. An enabled button returns to Focused,
		/// not Normal, because a click leaves it focused; a disabled one keeps its look.
		/// </summary>
		protected override void OnMouseUp (MouseEventArgs e)
		{
			base.OnMouseUp (e);
			if (CapturingMouse == true)
			{
				if(Enabled)
					BtnStatus = ButtonStatus.Focused;
				CapturingMouse = false;
				this.Capture = false;
			}
		}

		/// <summary>
		/// While a press is held, moving inside the button turns any other look back to Focused but
		/// leaves Clicked as it is, so the pressed picture stays; capture is re-asserted and the
		/// hover rule is skipped. Without a press, an enabled unfocused button switches to
		/// MouseOver once, and the check avoids a repaint on every move.
		/// </summary>
		protected override void OnMouseMove (MouseEventArgs e)
		{
			base.OnMouseMove (e);

			if (CapturingMouse == true)
			{
				Rectangle r = new Rectangle(0,0,this.Width,this.Height);
				if (r.Contains(new Point(e.X,e.Y)))
				{
					if(BtnStatus != ButtonStatus.Clicked &&
						BtnStatus != ButtonStatus.Focused)
						BtnStatus = ButtonStatus.Focused;
				}
				this.Capture = true;
				return;
			}
			if(!this.Focused )
			{
				if(Enabled && BtnStatus != ButtonStatus.MouseOver)
					BtnStatus = ButtonStatus.MouseOver;
			}
		}

		/// <summary>
		/// Returns to Normal only when no press is held and the button is unfocused and enabled, so
		/// a focused button keeps its focus look.
		/// </summary>
		protected override void OnMouseLeave (EventArgs e)
		{
			base.OnMouseLeave (e);
			if (!CapturingMouse && !this.Focused )
				if(Enabled)
					BtnStatus = ButtonStatus.Normal;
		}

		/// <summary>
		/// Focus changes set Focused here, and Normal on loss, only when enabled, so a disabled
		/// button keeps its Disable look.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			if(Enabled)
				BtnStatus = ButtonStatus.Focused;
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
			if(Enabled)
				BtnStatus = ButtonStatus.Normal;
		}

		/// <summary>
		/// Select the image, depending the button status
		/// </summary>
		/// <param name="bs">ButtonStatus</param>
		/// <returns></returns>
		private Image GetCurrentImage(ButtonStatus bs)
		{
			// Starts from ImageNormal and replaces it only when the state's own picture is set, so
			// a missing picture falls back to the normal one. Clicked tries ImageFocused next:
			// with only ImageNormal and ImageFocused set, a pressed button shows ImageFocused.
			// Other states return null only when both ImageNormal and their own picture are unset.
			Image image = ImageNormal;

			switch(bs)
			{
				case ButtonStatus.None:
					image = null;
					break;
				case ButtonStatus.Normal :
					if (ImageNormal != null)
						image = ImageNormal;
					break;
				case ButtonStatus.Clicked :
					if (ImageClicked != null)
						image = ImageClicked;
					else if (ImageFocused != null)
						image = ImageFocused;
					break;
				case ButtonStatus.Focused :
					if (ImageFocused != null)
						image = ImageFocused;
					break;
				case ButtonStatus.MouseOver :
					if (ImageMouseOver != null)
						image = ImageMouseOver;
					break;
				case ButtonStatus.Disable :
					if (ImageDisabled != null)
						image = ImageDisabled;
					break;
			}
			return image;
		}


		/// <summary>
		/// Calculates the top left point of a Rectangle that has to be moved
		/// to be positionated according to a ContentAlignment
		/// </summary>
		private Point CalcTextTopLeft(ContentAlignment align, Rectangle rect, Size size)
		{
			// Offsets are found inside the rectangle and then shifted by its Left and Top. For
			// MiddleRight with a 100x30 rectangle at (5,5) and a 40x10 size, X = 100-40 = 60 and Y
			// = (30-10)/2 = 10, giving (65,15). A size larger than the rectangle gives negative
			// offsets, and an alignment outside the nine cases keeps (0,0) before the shift.
			Point topleft = new Point(0,0);

			switch (align)
			{
				case System.Drawing.ContentAlignment.BottomCenter :
					topleft.X = (rect.Width - size.Width) / 2;
					topleft.Y = rect.Height - size.Height;
					break;
				case System.Drawing.ContentAlignment.BottomLeft:
					topleft.X = 0;
					topleft.Y = rect.Height - size.Height;
					break;
				case System.Drawing.ContentAlignment.BottomRight :
					topleft.X = rect.Width - size.Width;
					topleft.Y = rect.Height - size.Height;
					break;
				case System.Drawing.ContentAlignment.MiddleCenter :
					topleft.X = (rect.Width - size.Width) / 2;
					topleft.Y = (rect.Height - size.Height) / 2;
					break;
				case System.Drawing.ContentAlignment.MiddleLeft :
					topleft.X = 0;
					topleft.Y = (rect.Height - size.Height) / 2;
					break;
				case System.Drawing.ContentAlignment.MiddleRight :
					topleft.X = rect.Width - size.Width;
					topleft.Y = (rect.Height - size.Height) / 2;
					break;
				case System.Drawing.ContentAlignment.TopCenter :
					topleft.X = (rect.Width - size.Width) / 2;
					topleft.Y = 0;
					break;
				case System.Drawing.ContentAlignment.TopLeft :
					topleft.X = 0;
					topleft.Y = 0;
					break;
				case System.Drawing.ContentAlignment.TopRight :
					topleft.X = rect.Width - size.Width;
					topleft.Y = 0;
					break;
			}
			topleft.X = topleft.X + rect.Left;
			topleft.Y = topleft.Y + rect.Top;
			return topleft;
		}
	}
}
