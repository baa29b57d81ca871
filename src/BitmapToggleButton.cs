/*
 * Turns the bitmap button into an on/off toggle. It keeps two sets of normal, focused and
 * mouse-over images and copies the set that matches Checked into the base button's image
 * properties. Every image setter and the Checked setter go through update, which does that copy
 * and invalidates the control, so what is displayed follows the latest state. When AutoToggle is
 * on, a click flips Checked, and so does Return or Space pressed with a modifier key.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace PSE
{
    public class BitmapToggleButton : PSE.BitmapButton
    {
        /// <summary>
        /// Win32 message number for a key press. ProcessCmdKey compares msg.Msg with it so that
        /// only key-down messages can toggle.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;

        /// <summary>
        /// Images for when Checked is true. update copies them into the base ImageNormal,
        /// ImageFocused and ImageMouseOver.
        /// </summary>
        Image imageNormalChecked;
        Image imageFocusedChecked;
        Image imageMouseOverChecked;

        /// <summary>
        /// Images for when Checked is false, copied the same way by update.
        /// </summary>
        Image imageNormalUnChecked;
        Image imageFocusedUnChecked;        
        Image imageMouseOverUnChecked;


        /// <summary>
        /// The toggle state starts off, and automatic toggling starts enabled.
        /// </summary>
        bool check = false;
        bool autoToggle = true;

        /// <summary>
        /// The inherited image properties are hidden from the designer's property grid but still
        /// forward to the base. update rewrites three of them on every state change, so a value
        /// assigned here directly lasts only until the next update.
        /// </summary>
        [Browsable(false)]
        public new Image ImageNormal
        {
            get { return base.ImageNormal; }
            set { base.ImageNormal = value; }
        }

        [Browsable(false)]
        public new Image ImageMouseOver
        {
            get { return base.ImageMouseOver; }
            set { base.ImageMouseOver = value; }
        }

        [Browsable(false)]
        public new Image ImageFocused
        {
            get { return base.ImageFocused; }
            set { base.ImageFocused = value; }
        }

        /// <summary>
        /// update never writes ImageClicked, so whatever is set here is used in both states.
        /// </summary>
        [Browsable(false)]
        public new Image ImageClicked
        {
            get { return base.ImageClicked; }
            set { base.ImageClicked = value; }
        }

        [
          RefreshProperties(RefreshProperties.Repaint),
          Category("Appearance"),
          Description("トグルON 通常状態のイメージを設定します"),
          Browsable(true),
          Localizable(true)
        ]
        public Image ImageNormalChecked
        {
            get{ return imageNormalChecked;}
            // Assigning any image reapplies the set for the current state. For example, setting
            // ImageNormalChecked while Checked is false runs update(false), so the new image is
            // stored but not shown until Checked becomes true.
            set{ imageNormalChecked=value; update(check);}
        }

        [
          RefreshProperties(RefreshProperties.Repaint),
          Category("Appearance"),
          Description("トグルON フォーカス状態のイメージを設定します"),
          Browsable(true),
          Localizable(true)
        ]
        public Image ImageFocusedChecked
        {
            get { return imageFocusedChecked; }
            set { imageFocusedChecked = value; update(check); }
        }

        [
          RefreshProperties(RefreshProperties.Repaint),
          Category("Appearance"),
          Description("トグルON マウスオーバ状態のイメージを設定します"),
          Browsable(true),
          Localizable(true)
        ]
        public Image ImageMouseOverChecked
        {
            get { return imageMouseOverChecked; }
            set { imageMouseOverChecked = value; update(check); }
        }

        [
          RefreshProperties(RefreshProperties.Repaint),
          Category("Appearance"),
          Description("トグルOFF 通常状態のイメージを設定します"),
          Browsable(true),
          Localizable(true)
        ]
        public Image ImageNormalUnChecked
        {
            get { return imageNormalUnChecked; }
            set { imageNormalUnChecked = value; update(check); }
        }

        [
          RefreshProperties(RefreshProperties.Repaint),
          Category("Appearance"),
          Description("トグルOFF フォーカス状態のイメージを設定します"),
          Browsable(true),
          Localizable(true)
        ]
        public Image ImageFocusedUnChecked
        {
            get { return imageFocusedUnChecked; }
            set { imageFocusedUnChecked = value; update(check); }
        }

        [
          RefreshProperties(RefreshProperties.Repaint),
          Category("Appearance"),
          Description("トグルOFF マウスオーバ状態のイメージを設定します"),
          Browsable(true),
          Localizable(true)
        ]
        public Image ImageMouseOverUnChecked
        {
            get { return imageMouseOverUnChecked; }
            set { imageMouseOverUnChecked = value; update(check); }
        }
            

        [
        RefreshProperties(RefreshProperties.Repaint),
        Category("Appearance"),
        Description("トグル状態設定します"),
        Browsable(true),
        Localizable(true)
        ]
        public bool Checked
        {
            get { return check; }
            // The setter always calls update, even when the value is unchanged, so it reapplies
            // the images and invalidates the control.
            set { check = value; update(value); }
        }

        [
        RefreshProperties(RefreshProperties.Repaint),
        Category("Appearance"),
        Description("トグルを自動的にOn/Offさせます"),
        Browsable(true),
        Localizable(true)
        ]
        public bool AutoToggle
        {
            get { return autoToggle; }
            // Changing this affects only later clicks and key presses; the current Checked value
            // and images are left as they are.
            set { autoToggle = value; }
        }

        


        /// <summary>
        /// 絵のないボタン用: ON の間はボタンの大きさの暗い色を仮の絵にする（文字はその上に描く）
        /// </summary>
        internal void SetPlainCheckedImages()
        {
            // The bitmap takes the control's Width and Height at the moment of the call.
            Bitmap image = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(SystemColors.ControlDark);
            }
            // One bitmap object fills all three checked slots. Each assignment runs update, so the
            // control is invalidated three times, and the unchecked images are left unchanged.
            ImageNormalChecked = image;
            ImageFocusedChecked = image;
            ImageMouseOverChecked = image;
        }

        private void update(bool ch)
        {
            if (ch)
            {
                ImageNormal = ImageNormalChecked;
                ImageMouseOver = ImageMouseOverChecked;
                ImageFocused = ImageFocusedChecked;
            }
            else
            {
                ImageNormal = ImageNormalUnChecked;
                ImageMouseOver = ImageMouseOverUnChecked;
                ImageFocused = ImageFocusedUnChecked;
            }

            // Invalidate only queues a repaint, so the new images appear on the next paint.
            Invalidate();
        }
        
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Mouse-down adds nothing here; toggling waits for the click.
            base.OnMouseDown(e);

        }

        protected override void OnClick(EventArgs e)
        {
            // Checked is flipped before base.OnClick runs, so that call already sees the new
            // value. Refresh then repaints at once rather than waiting for the repaint the Checked
            // setter queued.
            if (autoToggle)
            {
                Checked = !Checked;
                Refresh();
            }
            base.OnClick(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (autoToggle)
            {
                if (msg.Msg == WM_KEYDOWN)
                {
                    // Masking with KeyCode strips the modifier bits. For example, Shift+Space
                    // arrives as Space | Shift, so key becomes Space while the Modifiers test
                    // below is nonzero.
                    Keys key = keyData & Keys.KeyCode;

                    // A plain Space or Return already raises Click through the base button (Space
                    // on key-up, Return through the form), and OnClick toggles then; only a key
                    // with a modifier, which the base ignores, is toggled here.
                    if ((key == Keys.Return || key == Keys.Space) && (keyData & Keys.Modifiers) != 0)
                        Checked = !Checked;
                }
            }

            // The key is still passed to the base class after toggling.
            return base.ProcessCmdKey(ref msg, keyData);
        }

    }//end class
}//end namespace
