using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PSE
{
    /// <summary>
    /// Base of the program's own open and save dialogs: it holds the settings the callers give and
    /// hands them to the common-dialog call as one OPENFILENAME; the chosen path is read back from
    /// the buffer of the last OPENFILENAME handed out.
    /// </summary>
    public abstract class FileDialog : CommonDialog
    {
        private const int MAX_FILE = 1024;

        private string fileName = "";
        private string filter = "";
        private string initialDirectory = "";
        private string title = "";
        private string defaultExt = "";
        private NativeMethods.OpenFileName ofn;

        public string FileName
        {
            get {
                if (this.ofn != null)
                    return Marshal.PtrToStringAnsi(this.ofn.lpstrFile);
                return this.fileName;
            }
            set {
                this.fileName = value;
                FreeBuffer();
            }
        }

        // "説明|*.png;*.jpg|説明|*.pf2" の形式
        public string Filter
        {
            get { return this.filter; }
            set { this.filter = value; }
        }

        public string InitialDirectory
        {
            get { return this.initialDirectory; }
            set { this.initialDirectory = value; }
        }

        public string Title
        {
            get { return this.title; }
            set { this.title = value; }
        }

        public string DefaultExt
        {
            get { return this.defaultExt; }
            set { this.defaultExt = value; }
        }

        /// <summary>
        /// A new OPENFILENAME from the current settings each time it is read; its file buffer
        /// starts with FileName.
        /// </summary>
        protected NativeMethods.OpenFileName OPENFILENAME
        {
            get {
                string name = this.FileName;
                FreeBuffer();
                this.ofn = new NativeMethods.OpenFileName();
                this.ofn.lStructSize = Marshal.SizeOf(typeof(NativeMethods.OpenFileName));
                // The filter list holds NULs, so it is handed over as bytes: "A\0*.a\0B\0*.b\0\0".
                this.ofn.lpstrFilter = ToNative(this.filter.Replace('|', '\0') + "\0", 0);
                this.ofn.lpstrFile = ToNative(name ?? "", MAX_FILE);
                this.ofn.nMaxFile = MAX_FILE;
                this.ofn.lpstrInitialDir = this.initialDirectory == "" ? null : this.initialDirectory;
                this.ofn.lpstrTitle = this.title == "" ? null : this.title;
                this.ofn.lpstrDefExt = this.defaultExt == "" ? null : this.defaultExt;
                return this.ofn;
            }
        }

        /// <summary>
        /// Runs the dialog straight through RunDialog: OK only when a file was chosen.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            return RunDialog(IntPtr.Zero) ? DialogResult.OK : DialogResult.Cancel;
        }

        public override void Reset()
        {
            this.FileName = "";
            this.filter = "";
            this.initialDirectory = "";
            this.title = "";
            this.defaultExt = "";
        }

        private void FreeBuffer()
        {
            if (this.ofn != null)
            {
                this.fileName = Marshal.PtrToStringAnsi(this.ofn.lpstrFile);
                Marshal.FreeHGlobal(this.ofn.lpstrFile);
                Marshal.FreeHGlobal(this.ofn.lpstrFilter);
                this.ofn = null;
            }
        }

        // ANSI bytes with a closing NUL in a native buffer of at least size bytes
        private static IntPtr ToNative(string text, int size)
        {
            byte[] bytes = System.Text.Encoding.Default.GetBytes(text);
            byte[] buffer = new byte[Math.Max(size, bytes.Length + 1)];
            Array.Copy(bytes, buffer, Math.Min(bytes.Length, buffer.Length - 1));
            IntPtr p = Marshal.AllocHGlobal(buffer.Length);
            Marshal.Copy(buffer, 0, p, buffer.Length);
            return p;
        }

        protected override void Dispose(bool disposing)
        {
            FreeBuffer();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// comdlg32 の呼び出し
    /// </summary>
    public class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class OpenFileName
        {
            public int lStructSize;
            public IntPtr hwndOwner;
            public IntPtr hInstance;
            public IntPtr lpstrFilter;
            public string lpstrCustomFilter;
            public int nMaxCustFilter;
            public int nFilterIndex;
            public IntPtr lpstrFile;
            public int nMaxFile;
            public string lpstrFileTitle;
            public int nMaxFileTitle;
            public string lpstrInitialDir;
            public string lpstrTitle;
            public int Flags;
            public short nFileOffset;
            public short nFileExtension;
            public string lpstrDefExt;
            public IntPtr lCustData;
            public IntPtr lpfnHook;
            public string lpTemplateName;
        }

        [DllImport("comdlg32.dll", CharSet = CharSet.Ansi)]
        public static extern bool GetOpenFileName([In, Out] OpenFileName ofn);

        [DllImport("comdlg32.dll", CharSet = CharSet.Ansi)]
        public static extern bool GetSaveFileName([In, Out] OpenFileName ofn);
    }
}
