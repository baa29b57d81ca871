/*
 * Ui gathers the helpers the view tests share: the four-block test image, menu lookup by text, the
 * panel bitmaps, mouse events raised through the protected On… methods, and Wait, which pumps
 * messages until a panel pixel passes a check. ViewTests.With opens a window on an image, runs one
 * test body, and always closes the window after clearing the unsaved flag and the colour-space
 * index. The tests cover fit and zoom levels, scrolling and the hand tool, rotation, the colour
 * readout, contrast, a second image, refused files and a JPEG turned by its Exif orientation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Msg = PSE.Properties.PSE;

namespace PSE.Tests
{
	// Menu items, mouse events, panel pixels and waiting for renders (view and white balance tests)
	static class Ui
	{
		public static readonly Color Red = Color.FromArgb(200, 40, 40), Green = Color.FromArgb(40, 160, 60),
			Blue = Color.FromArgb(50, 60, 200), Grey = Color.FromArgb(128, 128, 128);

		// 800 x 200: red, green, blue and grey blocks of 200
		public static string Blocks() => TestApp.MakeImage("blocks.png", 200, Red, Green, Blue, Grey);

		/// <summary>
		/// Searches one level of every top menu's drop-down, and First throws if no item has this
		/// text.
		/// </summary>
		public static ToolStripMenuItem Item(Form1 f, string text) =>
			f.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).First(i => i.Text == text);

		public static void Click(Form1 f, string text) => Item(f, text).PerformClick();

		/// <summary>
		/// Panel 1 shows the image before editing and panel 2 after; the contrast test relies on
		/// that.
		/// </summary>
		public static Bitmap Panel(Form1 f, int n) => TestApp.Field<Bitmap>(f, "imagePanel" + n);

		public static MainController Controller(Form1 f) => TestApp.Field<MainController>(TestApp.View(f), "mainController");

		// a mouse event on a panel, through Form1's own handlers
		public static void Mouse(Form1 f, string evt, MouseButtons b, Point p, string panel = "panelAfter") =>
			typeof(Control).GetMethod("On" + evt, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(MouseEventArgs) }, null)
				.Invoke(TestApp.Field<PictureBox>(f, panel), new object[] { new MouseEventArgs(b, 1, p.X, p.Y, 0) });

		// waits for a render (not the enlarged preview) whose pixel at() in panel n passes ok
		public static Color Wait(Form1 f, int n, Func<Point> at, Func<Color, bool> ok, string what)
		{
			// Stays Color.Empty in the failure message if no pixel was ever read.
			Color c = Color.Empty;
			try
			{
				TestApp.Pump(() =>
				{
					Bitmap b = Panel(f, n);
					Point p = at();
					// The bounds check keeps GetPixel inside a bitmap that may still be the old
					// size. Assigning c inside the lambda keeps the last colour seen for the
					// message.
					return TestApp.View(f).FDispImage && b != null && p.X < b.Width && p.Y < b.Height && ok(c = b.GetPixel(p.X, p.Y));
				}, 10000);
			}
			catch (TimeoutException)
			{
				// Turns the pump's time-out into a test failure that names the pixel and the
				// colour last seen.
				Assert.Fail(what + ": panel " + n + " at " + at() + " shows " + c);
			}
			return c;
		}

		public static void Shows(Form1 f, int n, int x, int y, Color e, int tol = 4) => Wait(f, n, () => new Point(x, y), c => TestApp.Near(c, e, tol), "expected " + e);
	}

	// Opening and viewing an image: Form1 with its ViewController, the render thread and the stand-in engine.
	public class ViewTests
	{
		static void With(Action<Form1, ViewController> test, string file = null)
		{
			Form1 form = TestApp.Start();
			try
			{
				// With no file given, the 800 × 200 block image is opened.
				TestApp.Open(form, file ?? Ui.Blocks());
				test(form, TestApp.View(form));
			}
			finally
			{
				// Resets the shared model before closing, so the close asks nothing and the next
				// test reads in the first colour space.
				ImageDataModel.Instanse.FCheckPSFileSave = false;
				ImageDataModel.Instanse.ColorSpaceIndex = 0;
				TestApp.Close(form);
			}
		}

		[Fact]
		public void OpenedImageShowsInBothPanelsWithPaletteNavigatorAndMenus() => With((form, view) =>
		{
			Size win = view.WindowSize;
			// Fit scales the 800-pixel width to the window.
			double mag = win.Width / 800.0;
			Assert.Equal(mag, view.Magnification, 6);
			// The image is centred vertically. For a 1000 × 600 window, mag = 1.25, the height is
			// 250 and y = (600 − 250) / 2 = 175.
			Point draw = new Point(0, (win.Height - (int)(mag * 200)) / 2);
			Assert.Equal(draw, view.DrawXY);
			Color[] colors = { Ui.Red, Ui.Green, Ui.Blue, Ui.Grey };
			for (int n = 1; n <= 2; n++)
			{
				Assert.Equal(draw, TestApp.Field<Point>(form, "drawXY" + n));
				for (int i = 0; i < 4; i++)
				{
					// Samples the centre of block i. For blue (i = 2) that is (500 × mag, 100 ×
					// mag).
					Ui.Shows(form, n, (int)((i * 200 + 100) * mag), (int)(100 * mag), colors[i]);
				}
			}
			NavigatorForm nav = Ui.Controller(form).Navigator;
			Assert.True(nav.Visible && view.ToolPalletWindow.Visible);
			Assert.Equal(new Size(240, 60), TestApp.Field<Bitmap>(nav, "thumbnail").Size);
			// each block is a quarter of the 240 x 60 thumbnail: blue's R, green's B, grey's luminance
			int[][] hist = TestApp.Field<int[][]>(nav, "histogram");
			foreach (int[] cv in new[] { new[] { 0, 50 }, new[] { 2, 60 }, new[] { 3, 128 } })
			{
				// Each block covers 60 × 60 = 3600 thumbnail pixels. Summing the five bins around
				// the value and allowing 3000..3600 tolerates blending at the block edges.
				Assert.InRange(hist[cv[0]].Skip(cv[1] - 2).Take(5).Sum(), 3000, 3600);
			}
			// Every View item must be enabled once an image is open.
			Assert.All(((ToolStripMenuItem)form.MainMenuStrip.Items[1]).DropDownItems.OfType<ToolStripMenuItem>(), i => Assert.True(i.Enabled, i.Text));
			Assert.True(Ui.Item(form, "Fit").Checked);
			Assert.Equal("PSE - blocks.png", form.Text);
		});

		[Fact]
		public void ZoomItemsStepThroughTheLevelsAndCheckTheirItem() => With((form, view) =>
		{
			double fit = view.Magnification;
			string[] items = { "12.5 %", "25 %", "50 %", "100 %", "200 %", "Fit" };
			double[] levels = { 0.125, 0.25, 0.5, 1.0, 2.0 };
			// Each step pairs a menu item with the expected magnification. Zoom in from 2.0 stays
			// at 2.0, and zoom out from 0.125 stays at 0.125.
			var steps = new[] { ("Zoom in", 1.0), ("Zoom in", 2.0), ("Zoom in", 2.0), ("Zoom out", 1.0), ("Zoom out", 0.5),
				("12.5 %", 0.125), ("Zoom out", 0.125), ("25 %", 0.25), ("Zoom in", 0.5), ("200 %", 2.0), ("100 %", 1.0), ("50 %", 0.5), ("Fit", fit) };
			foreach (var (item, mag) in steps)
			{
				Ui.Click(form, item);
				Assert.Equal(mag, view.Magnification, 6);
				Assert.Equal(item == "Fit", view.FFit);
				// The checked level is found by exact match in levels. Fit checks only "Fit".
				string on = view.FFit ? "Fit" : items[Array.IndexOf(levels, mag)];
				Assert.All(items, i => Assert.True(Ui.Item(form, i).Checked == (i == on), item + ": " + i));
			}
		});

		[Fact]
		public void AtTwoHundredPercentScrollAndHandDragMoveTheViewAndTheNavigatorRectangle() => With((form, view) =>
		{
			Func<int> navX = () => TestApp.Field<Rectangle>(Ui.Controller(form).Navigator, "viewRect").X;
			Ui.Click(form, "200 %");	// 1600 x 400
			Assert.True(TestApp.Field<HScrollBar>(form, "hScroll").Enabled);
			Assert.False(TestApp.Field<VScrollBar>(form, "vScroll").Enabled);
			// A thumb drag followed by its release, both at 300.
			view.ScrollBarChanged(ScrollOrientation.HorizontalScroll, ScrollEventType.ThumbTrack, 300);
			view.ScrollBarChanged(ScrollOrientation.HorizontalScroll, ScrollEventType.ThumbPosition, 300);
			Assert.Equal(new Point(300, 0), view.ImageXY);
			// The navigator is 240 wide for the 1600-pixel image: 300 × 240 / 1600 = 45.
			Assert.Equal(300 * 240 / 1600, navX());
			Ui.Shows(form, 2, 110, 200, Ui.Green);	// image x (300 + 110) / 2
			Ui.Shows(form, 1, 110, 200, Ui.Green);
			// the hand moves the image with the mouse: 100 to the left shows 100 more on the right, up to the end
			foreach (int to in new[] { 200, -2000 })
			{
				Ui.Mouse(form, "MouseDown", MouseButtons.Left, new Point(300, 300));
				Ui.Mouse(form, "MouseMove", MouseButtons.Left, new Point(to, 300));
				Ui.Mouse(form, "MouseUp", MouseButtons.Left, new Point(to, 300));
				int x = to > 0 ? 400 : 1600 - view.WindowSize.Width;
				Assert.Equal(new Point(x, 0), view.ImageXY);
				// At x = 400 the navigator rectangle starts at 400 × 240 / 1600 = 60.
				Assert.Equal(x * 240 / 1600, navX());
				// At 400, screen x 10 is image pixel (400 + 10) / 2 = 205, inside green. At the
				// right end, the last pixels are grey.
				Ui.Shows(form, 2, to > 0 ? 10 : view.WindowSize.Width - 10, 200, to > 0 ? Ui.Green : Ui.Grey);
			}
		});

		[Fact]
		public void TheVerticalScrollBarMovesTheViewDown() => With((form, view) =>
		{
			// Turning the image makes it 200 × 800, so at 200 % only the vertical bar is needed.
			Ui.Click(form, "Rotate left");
			Ui.Click(form, "200 %");	// 400 x 1600
			VScrollBar bar = TestApp.Field<VScrollBar>(form, "vScroll");
			Assert.True(bar.Enabled);
			// Mono's VScrollBar reports every scroll as horizontal, as this event does
			typeof(ScrollBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(bar, new object[] { new ScrollEventArgs(ScrollEventType.ThumbPosition, 300) });
			// Thumb position 300 moves the view to y = 300 only.
			Assert.Equal(new Point(0, 300), view.ImageXY);
		});

		[Fact]
		public void RotateLeftAndRightTurnTheImage() => With((form, view) =>
		{
			ImageDocument doc = Ui.Controller(form).ImageDocument;
			Ui.Click(form, "Rotate left");
			// 8 and 6 are the Exif orientation codes for a left turn and a right turn. Two right
			// turns from a left turn leave one right turn.
			Assert.Equal(8u, doc.Orientation);
			Assert.Equal(new Size(200, 800), doc.ImageSize);
			// fit by height; a left turn brings the right end (grey) to the top
			int x = (int)(100 * view.Magnification), y = (int)(780 * view.Magnification);
			Ui.Shows(form, 2, x, y, Ui.Red);
			Ui.Shows(form, 2, x, 20, Ui.Grey);
			Ui.Click(form, "Rotate right");
			Ui.Click(form, "Rotate right");
			Assert.Equal(6u, doc.Orientation);
			Assert.Equal(new Size(200, 800), doc.ImageSize);
			Ui.Shows(form, 2, x, y, Ui.Grey);
			Ui.Shows(form, 2, x, 20, Ui.Red);
		});

		[Fact]
		public void MouseOverTheImageReadsItsColourInHslRgbAndLab() => With((form, view) =>
		{
			ToolStripStatusLabel label = TestApp.Field<ToolStripStatusLabel>(form, "valueLabel");
			// The centre of the red block in panel coordinates, including the vertical offset of
			// the centred image.
			Point red = new Point((int)(100 * view.Magnification), view.DrawXY.Y + (int)(100 * view.Magnification));
			// a first move has dropped half images rebuilt (see the next test)
			Ui.Mouse(form, "MouseMove", MouseButtons.None, red);
			TestApp.Pump(() => Ui.Controller(form).ImageDocument.GetHalfPartialImage() != null, 10000);
			// Expected readouts for colour-space index 0, 1 and 2. For red (200, 40, 40),
			// lightness is (200 + 40) / 2 / 255 = 0.47, giving 47, and saturation is (160/255) /
			// (1 − |0.94 − 1|) = 0.67, giving 67.
			int[][] values = { new[] { 0, 67, 47 }, new[] { 200, 40, 40 }, new[] { 44, 61, 41 } };
			string[] names = { "H", "R", "L" };
			for (int k = 0; k < 3; k++)
			{
				ImageDataModel.Instanse.ColorSpaceIndex = k;
				Ui.Mouse(form, "MouseMove", MouseButtons.None, red);
				// Nothing is edited, so the before and after readouts must match.
				Assert.Equal(values[k], new[] { view.ValB1, view.ValB2, view.ValB3 });
				Assert.Equal(values[k], new[] { view.ValA1, view.ValA2, view.ValA3 });
				Assert.StartsWith("Before " + names[k] + " " + values[k][0] + " ", label.Text);
			}
			Ui.Mouse(form, "MouseMove", MouseButtons.None, new Point(red.X, 5));	// above the image
			// Above the image, the readout is cleared.
			Assert.Equal("", label.Text);
		});

		[Fact]
		public void RaisingContrastChangesTheAfterPanelOnly() => With((form, view) =>
		{
			int x = (int)(100 * view.Magnification);
			TestApp.Field<NumericUpDown>(view.ToolPalletWindow, "contrastUpDown").Value = 4;
			// Waits until the after panel no longer shows plain red.
			Color after = Ui.Wait(form, 2, () => new Point(x, x), c => !TestApp.Near(c, Ui.Red, 4), "after image changed");
			Assert.True(after.R > 205 && after.G < 35, "more contrast spreads red's channels apart: " + after);
			// The before panel keeps the original red.
			Assert.True(TestApp.Near(Ui.Panel(form, 1).GetPixel(x, x), Ui.Red, 4));
		});

		[Fact]
		public void SecondImageOpensOnlyWhenTheQuestionIsAnsweredYes() => With((form, view) =>
		{
			string first = ImageDataModel.Instanse.Filename;
			Color yellow = Color.FromArgb(220, 200, 40), cyan = Color.FromArgb(40, 200, 220);
			string second = TestApp.MakeImage("second.png", 150, yellow, cyan);
			// At 200 %, a refused open can be seen to keep the magnification, and an accepted one
			// to return to fit.
			Ui.Click(form, "200 %");
			// the new palette and navigator open where the old ones were moved to
			view.ToolPalletWindow.Location = new Point(120, 40);
			Ui.Controller(form).Navigator.Location = new Point(140, 60);
			// Answering No keeps the first file and the 200 % level.
			List<string> texts = TestApp.AnswerMessageBoxes(() => view.DragCR2File(second), DialogResult.No);
			Assert.Contains(Msg.STR_MESSAGE_11, Assert.Single(texts));
			Assert.Equal(first, ImageDataModel.Instanse.Filename);
			Assert.Equal(2.0, view.Magnification);
			texts = TestApp.AnswerMessageBoxes(() => Assert.True(view.DragCR2File(second)), DialogResult.Yes);
			Assert.Contains(Msg.STR_MESSAGE_11, Assert.Single(texts));
			Assert.Equal("PSE - second.png", form.Text);
			// Two 150-pixel blocks side by side make 300 × 150.
			Assert.Equal(new Size(300, 150), Ui.Controller(form).ImageDocument.ImageSize);
			Assert.True(view.FFit && Ui.Item(form, "Fit").Checked);
			// 75 is the centre of the first block. 3c, at image x 225, is the centre of the cyan
			// block.
			int c = (int)(75 * view.Magnification);
			Ui.Shows(form, 2, c, c, yellow);
			Ui.Shows(form, 1, 3 * c, c, cyan);
			// The new palette and navigator must open at the moved positions.
			Assert.Equal(new[] { new Point(120, 40), new Point(140, 60) }, new[] { view.ToolPalletWindow.Location, Ui.Controller(form).Navigator.Location });
		});

		[Fact]
		public void UnreadableAndMissingFilesAreRefusedAndTheImageStays()
		{
			string bad = Path.Combine(TestApp.Dir, "text.png"), missing = Path.Combine(TestApp.Dir, "missing.png");
			File.WriteAllText(bad, "not an image");
			Form1 form = TestApp.Start();
			try
			{
				ViewController view = TestApp.View(form);
				// Each bad file is tried first with no image open, then again over an open image.
				foreach (bool fOpen in new[] { false, true })
				{
					if (fOpen)
					{
						// no question: the refused files left no image behind
						Assert.Empty(TestApp.AnswerMessageBoxes(() => TestApp.Open(form, Ui.Blocks()), DialogResult.Yes));
					}
					foreach (var (file, msg) in new[] { (bad, Msg.STR_ERR_MESSAGE2), (missing, Msg.STR_ERR_MESSAGE1) })
					{
						bool ok = true;
						List<string> texts = TestApp.AnswerMessageBoxes(() => ok = view.DragCR2File(file), DialogResult.Yes);
						Assert.False(ok);
						// Over an open image, the replace question comes first, so there are two
						// boxes and the error is the last one.
						Assert.Equal(fOpen ? 2 : 1, texts.Count);
						Assert.Contains(msg, texts.Last());
						// FExistImage is false before any image is open and true afterwards.
						Assert.Equal(fOpen, view.FExistImage);
					}
				}
				Assert.EndsWith("blocks.png", ImageDataModel.Instanse.Filename);
				Ui.Click(form, "100 %");
				// At 100 %, image x 300 falls in the green block (200..400). Subtracting ImageXY.X
				// converts it to a panel position.
				Ui.Shows(form, 2, 300 - view.ImageXY.X, 100, Ui.Green);
			}
			finally
			{
				TestApp.Close(form);
			}
		}

		[Fact]
		public void JpegWithExifOrientationSixOpensTurnedRight()
		{
			string jpeg = Path.Combine(TestApp.Dir, "turned.jpg");
			using (Bitmap bmp = new Bitmap(Ui.Blocks()))
			using (MemoryStream ms = new MemoryStream())
			{
				bmp.Save(ms, ImageFormat.Jpeg);
				// APP1 Exif after SOI: little-endian TIFF header, one IFD entry 0x0112 SHORT = 6
				byte[] app1 = { 0xFF, 0xE1, 0, 34, 0x45, 0x78, 0x69, 0x66, 0, 0, 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0,
					1, 0, 0x12, 1, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0, 0, 0, 0, 0 };
				byte[] jpg = ms.ToArray();
				// The Exif segment goes right after the 2-byte start-of-image marker, ahead of
				// everything the encoder wrote.
				File.WriteAllBytes(jpeg, jpg.Take(2).Concat(app1).Concat(jpg.Skip(2)).ToArray());
			}
			With((form, view) =>
			{
				Assert.Equal(6u, Ui.Controller(form).ImageDocument.Orientation);
				Assert.Equal(new Size(200, 800), Ui.Controller(form).ImageDocument.ImageSize);
				int x = (int)(100 * view.Magnification);
				// JPEG compression shifts colours, so the tolerance is 12.
				Ui.Shows(form, 2, x, x, Ui.Red, 12);
				// Orientation 6 turns the image right, so red (the left end) is at the top and
				// grey (image y 7 × 100 = 700) at the bottom.
				Ui.Shows(form, 2, x, 7 * x, Ui.Grey, 12);
			}, jpeg);
		}
	}
}
