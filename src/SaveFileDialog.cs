/*
 * Wraps the native save-file dialog with the same pattern as the open dialog. Properties only
 * store flags, and RunDialog translates them into bits on OPENFILENAME's Flags before calling
 * GetSaveFileName. This dialog adds the create and overwrite prompt flags. It has no read-only or
 * multi-select settings, and CheckFileExists is off by default.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
namespace PSE
{
    /// <summary>
    /// None of the setters checks other properties. Any combination is passed to the native call as
    /// given.
    /// </summary>
    public class SaveFileDialog : FileDialog
    {
        private bool addExtension;
        private bool checkFileExists;
        private bool checkPathExists;
        private bool createPrompt;
        private bool overWritePrompt;
        private bool dereferenceLinks;
        private bool showHelp;

        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("拡張子が自動的にファイル名に追加されるかどうかを設定します。")]
        [Browsable(true)]
        [DefaultValue(true)]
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

        /// <summary>
        /// The default here is false, unlike the open dialog, so saving to a new name is not
        /// refused unless a caller turns this on.
        /// </summary>
        [Description("ダイアログから戻る前に、指定されたファイルが存在することを確認します。")]
        [Category("Behavior")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Browsable(true)]
        [DefaultValue(false)]
        public bool CheckFileExists
        {
            get {
                return this.checkFileExists;
            }
            set {
                this.checkFileExists = value;
            }
        }

        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("ダイアログから戻る前に、指定されたパスが存在することを確認します。")]
        [RefreshProperties(RefreshProperties.Repaint)]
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
        /// RunDialog sets bit 8192 from this property alone and does not look at any other setting.
        /// </summary>
        [DefaultValue(false)]
        [Category("Behavior")]
        [Description("新しいファイルを作成しようとしているときに、ユーザに確認のメッセージを表示するかどうかを設定します。\n'ValidateNamesがtrueに設定されているときのみ有効です。'")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Browsable(true)]
        public bool CreatePrompt
        {
            get {
                return this.createPrompt;
            }
            set {
                this.createPrompt = value;
            }
        }

        /// <summary>
        /// True sets bit 2, so with the defaults the only prompt bit set is this one.
        /// </summary>
        [Browsable(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("既存のファイルを上書きしようとしているときに、ユーザーに確認メッセージを表示するかどうかを設定します。\n'ValidateNamesがtrueに設定されているときのみ有効です。'")]
        public bool OverWritePrompt
        {
            get {
                return this.overWritePrompt;
            }
            set {
                this.overWritePrompt = value;
            }
        }

        [Description("ダイアログから戻る前に、ショートカットを参照するどうかを設定します。")]
        [DefaultValue(true)]
        [Category("Behavior")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Browsable(true)]
        public bool DereferenceLinks
        {
            get {
                return this.dereferenceLinks;
            }
            set {
                this.dereferenceLinks = value;
            }
        }

        [Description("ヘルプボタンを有効にします。")]
        [Category("Behavior")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Browsable(true)]
        [DefaultValue(false)]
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
        /// Only AddExtension goes through its setter, and the rest write fields directly. The
        /// effect is the same because every setter only assigns, and the values match the
        /// DefaultValue attributes.
        /// </summary>
        public SaveFileDialog()
        {
            this.AddExtension = true;
            this.checkFileExists = false;
            this.checkPathExists = true;
            this.createPrompt = false;
            this.overWritePrompt = true;
            this.dereferenceLinks = true;
            this.showHelp = false;
        }

        /// <summary>
        /// Each setting sets or clears its own bit, and bits no property covers pass through. With
        /// the defaults this gives 2048 | 2 = 2050, with 4096, 8192, 1048576 and 16 cleared.
        /// </summary>
        protected override bool RunDialog(IntPtr hwndOwner)
        {
            // All flag changes go into this ofn before it is handed to GetSaveFileName.
            NativeMethods.OpenFileName ofn = this.OPENFILENAME;
            // The default extension is appended only when it is handed on; bit 1024 is only
            // reported back by the dialog.
            if (!this.AddExtension)
                ofn.lpstrDefExt = null;

            if (this.CheckFileExists)
                ofn.Flags |= 4096;
            else
                ofn.Flags &= ~4096;

            if (this.CheckPathExists)
                ofn.Flags |= 2048;
            else
                ofn.Flags &= ~2048;

            // Each block sets or clears a different bit, so their order is free. With CreatePrompt
            // true and OverWritePrompt false, the covered bits become 2048 | 8192 = 10240.
            if (this.CreatePrompt)
                ofn.Flags |= 8192;
            else
                ofn.Flags &= ~8192;

            if (this.OverWritePrompt)
                ofn.Flags |= 2;
            else
                ofn.Flags &= ~2;

            // This setting is inverted: true, the default, clears bit 1048576.
            if (this.DereferenceLinks)
                ofn.Flags &= ~1048576;
            else
                ofn.Flags |= 1048576;

            if (this.ShowHelp)
                ofn.Flags |= 16;
            else
                ofn.Flags &= ~16;

            // The native wrapper's bool is passed straight back to the caller.
            return NativeMethods.GetSaveFileName(ofn);
        }
    }
}
