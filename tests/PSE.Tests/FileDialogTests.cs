/*
 * Drives the program's OpenFileDialog and SaveFileDialog by feeding typed lines to standard input
 * through a libc pipe, then checks the DialogResult and FileName. Answer swaps file descriptor 0
 * for the read end of a pipe that already holds the whole text, runs the dialog, and restores the
 * saved descriptor in finally. Fill creates the two existing files and expands the placeholders
 * before each case, so the inputs and the expected names refer to the same directory.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace PSE.Tests
{
	/// <summary>
	/// PSE.OpenFileDialog / SaveFileDialog through the comdlg32 stand-in, which reads the answer from standard input.
	/// </summary>
	public class FileDialogTests
	{
		/// <summary>
		/// These libc calls tie the tests to a Unix-like host.
		/// </summary>
		[DllImport("libc")] static extern int pipe(int[] fds);
		[DllImport("libc")] static extern int dup(int fd);
		[DllImport("libc")] static extern int dup2(int fd, int fd2);
		[DllImport("libc")] static extern IntPtr write(int fd, byte[] buf, IntPtr n);
		[DllImport("libc")] static extern int close(int fd);

		static readonly string Dir = Directory.CreateDirectory(Path.Combine(TestApp.Dir, "dialogs")).FullName;

		// {f}: an existing image, {m}: a missing one, {s}/{n}: an existing and a new style file without extension
		static string Fill(string text)
		{
			File.WriteAllText(Path.Combine(Dir, "image.png"), "x");
			File.WriteAllText(Path.Combine(Dir, "style.pf3"), "x");
			// {d} expands to the directory itself and is used only in the expected names.
			return text == null ? null : text.Replace("{f}", Path.Combine(Dir, "image.png")).Replace("{m}", Path.Combine(Dir, "missing.png"))
				.Replace("{s}", Path.Combine(Dir, "style")).Replace("{n}", Path.Combine(Dir, "other")).Replace("{d}", Dir);
		}

		/// <summary>
		/// Runs the dialog with the lines as standard input (fd 0), then puts fd 0 back.
		/// </summary>
		static DialogResult Answer(FileDialog dialog, string input)
		{
			int[] fds = new int[2];
			Assert.Equal(0, pipe(fds));
			// A copy of the real standard input, put back after the dialog.
			int saved = dup(0);
			dup2(fds[0], 0);
			// After dup2 the read end is reachable as fd 0, so the original descriptor can be
			// closed.
			close(fds[0]);
			byte[] bytes = Encoding.ASCII.GetBytes(Fill(input));
			write(fds[1], bytes, (IntPtr)bytes.Length);
			// Closing the write end lets the dialog reach end of input. The empty-input case
			// relies on that to end in Cancel.
			close(fds[1]);
			try
			{
				return dialog.ShowDialog();
			}
			finally
			{
				dup2(saved, 0);
				close(saved);
			}
		}

		/// <summary>
		/// A missing name is asked for again, a bare name is resolved against InitialDirectory, and
		/// a blank line or the end of input cancels.
		/// </summary>
		[Theory]
		[InlineData("{f}\n", "{f}")]
		[InlineData("image.png\n", "{d}/image.png")]
		[InlineData("{m}\n{f}\n", "{f}")]
		[InlineData("\n", null)]
		[InlineData("{m}\n", null)]
		[InlineData("", null)]
		public void OpenReturnsAnExistingTypedFileOrCancels(string input, string chosen)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = "Open image";
				dialog.Filter = "Images|*.png;*.jpg|All files|*.*";
				dialog.InitialDirectory = Dir;
				Assert.Equal(chosen == null ? DialogResult.Cancel : DialogResult.OK, Answer(dialog, input));
				if (chosen != null)
					Assert.Equal(Fill(chosen), dialog.FileName);
			}
		}

		/// <summary>
		/// An existing name is asked about first: "n" asks for another name and "y" overwrites. The
		/// default extension pf3 is appended. A question left unanswered cancels.
		/// </summary>
		[Theory]
		[InlineData("{n}\n", "{n}.pf3")]
		[InlineData("{s}\nn\n{n}\n", "{n}.pf3")]
		[InlineData("{s}\ny\n", "{s}.pf3")]
		[InlineData("{s}\n", null)]
		public void SaveAsksBeforeOverwritingAndAddsTheExtension(string input, string chosen)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Title = "Save style file";
				dialog.Filter = "Picture style file (pf3)|*.pf3|Picture style file (pf2)|*.pf2";
				dialog.DefaultExt = "pf3";
				Assert.Equal(chosen == null ? DialogResult.Cancel : DialogResult.OK, Answer(dialog, input));
				if (chosen != null)
					Assert.Equal(Fill(chosen), dialog.FileName);
			}
		}
	}
}
