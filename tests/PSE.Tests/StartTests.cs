/*
 * Opens the main window, checks its File and View menus and view controller, then closes it and
 * expects it disposed and the colour-table loop flag cleared.
 */
using System.Windows.Forms;
using Xunit;

namespace PSE.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainWindowOpensWithItsMenusAndCloses()
		{
			Form1 form = TestApp.Start();
			Assert.Equal(new[] { "&File", "&View" }, new[] { form.MainMenuStrip.Items[0].Text, form.MainMenuStrip.Items[1].Text });
			Assert.NotNull(TestApp.View(form));
			TestApp.Close(form);
			Assert.True(form.IsDisposed);
			Assert.False(MLibComunicator.Instanse.FThreadLoop);
		}
	}
}
