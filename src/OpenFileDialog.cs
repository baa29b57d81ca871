/*
 * Wraps the native open-file dialog for use as a designer-visible component. Each property only
 * stores a flag in a private field, and nothing reaches the native side until RunDialog runs.
 * RunDialog reads OPENFILENAME once, sets or clears one bit per property in its Flags, and may
 * drop the default extension. It then hands that structure to GetOpenFileName and returns the
 * result.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
namespace PSE
{
    /// <summary>
    /// Settings can be changed in any order before RunDialog, because the setters only store values
    /// and RunDialog reads all of them in one pass.
    /// </summary>
    public class OpenFileDialog : FileDialog
    {
        /// <summary>
        /// Backing fields start with the constructor's values. Only their own property setters
        /// write them, so nothing outside this class changes them.
        /// </summary>
        private bool addExtension;
        private bool checkFileExists;
        private bool checkPathExists;
        private bool readOnlyChecked;
        private bool showReadOnly;
        private bool dereferenceLinks;
        private bool allowMultiSelect;
        private bool showHelp;

        /// <summary>
        /// The DefaultValue on each property must equal what the constructor assigns; otherwise the
        /// property grid treats the fresh value as changed and offers a reset. Repaint redraws the
        /// grid after each edit.
        /// </summary>
        [DefaultValue(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("拡張子が自動的にファイル名に追加されるかどうかを設定します。")]
        [Browsable(true)]
        [Category("Behavior")]
        public bool AddExtension
        {
            get {
                return this.addExtension;
            }
            set {
                this.addExtension = value;
            }
        }

        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(true)]
        [Description("存在しないファイルが指定されたとき、警告をだすかどうかを示します。")]
        [Browsable(true)]
        [Category("Behavior")]
        public bool CheckFileExists
        {
            get {
                return this.checkFileExists;
            }
            set {
                this.checkFileExists = value;
            }
        }

        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(true)]
        [Description("ダイアログから戻る前に、指定されたパスが存在することを確認します。")]
        [Category("Behavior")]
        [Browsable(true)]
        public bool CheckPathExists
        {
            get {
                return this.checkPathExists;
            }
            set {
                this.checkPathExists = value;
            }
        }

        /// <summary>
        /// RunDialog never reads Flags back after the native call, so this property keeps the value
        /// it had before the dialog, whatever the user ticks.
        /// </summary>
        [Category("Behavior")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("ダイアログの読み取り専用チェックボックスの状態です。")]
        [Browsable(true)]
        [DefaultValue(false)]
        public bool ReadOnlyChecked
        {
            get {
                return this.readOnlyChecked;
            }
            set {
                this.readOnlyChecked = value;
            }
        }

        /// <summary>
        /// This setting is inverted at the native level: true clears bit 4, and false sets it.
        /// </summary>
        [Description("ダイアログに読み取り専用チェックボックスを表示するかどうかを制御します。")]
        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Category("Behavior")]
        [Browsable(true)]
        public bool ShowReadOnly
        {
            get {
                return this.showReadOnly;
            }
            set {
                this.showReadOnly = value;
            }
        }

        /// <summary>
        /// This setting is also inverted: true clears bit 1048576, and false sets it.
        /// </summary>
        [Browsable(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("ダイアログから戻る前に、ショートカットを参照するどうかを設定します。")]
        public bool DereferenceLinks
        {
            get {
                return this.dereferenceLinks;
            }
            set {
                this.dereferenceLinks = value;
            }
        }

        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("ダイアログで複数のファイルを選択可能にするか制御します。")]
        [Browsable(true)]
        [Category("Behavior")]
        public bool MultiSelect
        {
            get {
                return this.allowMultiSelect;
            }
            set {
                this.allowMultiSelect = value;
            }
        }

        [Category("Behavior")]
        [Description("ヘルプボタンを有効にします。")]
        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Browsable(true)]
        public bool ShowHelp
        {
            get {
                return this.showHelp;
            }
            set {
                this.showHelp = value;
            }
        }

        /// <summary>
        /// These values mirror the DefaultValue attributes above, so a new instance shows nothing
        /// as modified in the designer.
        /// </summary>
        public OpenFileDialog()
        {
            this.AddExtension = true;
            this.CheckFileExists = true;
            this.CheckPathExists = true;
            this.ReadOnlyChecked = false;
            this.ShowReadOnly = false;
            this.DereferenceLinks = true;
            this.MultiSelect = false;
            this.ShowHelp = false;
        }

        /// <summary>
        /// Each setting either sets or clears its own bit, so those bits follow the current
        /// properties whatever OPENFILENAME already held. Bits that no property covers pass through
        /// unchanged. With the defaults the covered bits come out as 4096 | 2048 | 4 = 6148,
        /// with 1, 512, 16 and 1048576 cleared.
        /// </summary>
        protected override bool RunDialog(IntPtr hwndOwner)
        {
            // Every change below is made to this one ofn value, which is the same value passed to
            // GetOpenFileName.
            NativeMethods.OpenFileName ofn = this.OPENFILENAME;
            // The default extension is appended only when it is handed on; bit 1024 is only
            // reported back by the dialog.
            if (!this.AddExtension)
                ofn.lpstrDefExt = null;

            // Each block touches a different bit, so their order does not matter. For example,
            // with ShowReadOnly and ReadOnlyChecked true and the rest at defaults, the covered
            // bits become 4096 | 2048 | 1 = 6145.
            if (this.CheckFileExists)
                ofn.Flags |= 4096;
            else
                ofn.Flags &= ~4096;

            if (this.CheckPathExists)
                ofn.Flags |= 2048;
            else
                ofn.Flags &= ~2048;

            // If ShowReadOnly is false, bit 4 is set. If it is true, bit 4 is cleared and the
            // read-only box can appear.
            if (this.ShowReadOnly)
                ofn.Flags &= ~4;
            else
                ofn.Flags |= 4;

            if (this.ReadOnlyChecked)
                ofn.Flags |= 1;
            else
                ofn.Flags &= ~1;

            // If DereferenceLinks is false, bit 1048576 is set; the default of true clears it.
            if (this.DereferenceLinks)
                ofn.Flags &= ~1048576;
            else
                ofn.Flags |= 1048576;

            if (this.MultiSelect)
                ofn.Flags |= 512;
            else
                ofn.Flags &= ~512;

            if (this.ShowHelp)
                ofn.Flags |= 16;
            else
                ofn.Flags &= ~16;

            // The bool from the native wrapper is returned as is.
            return NativeMethods.GetOpenFileName(ofn);
        }
    }
}
