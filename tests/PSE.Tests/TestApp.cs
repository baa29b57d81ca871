using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PSE.Tests
{
	/// <summary>
	/// Starts the program's own classes as Program does, pumps the UI and answers modal dialogs.
	/// </summary>
	static class TestApp
	{
		/// <summary>
		/// ColorManagement finds its profiles next to the entry assembly, which the test host leaves
		/// unset: running this exe's empty entry point once makes it the entry assembly, beside the
		/// copied profiles.
		/// </summary>
		public static void SetEntryAssembly()
		{
			if (Assembly.GetEntryAssembly() == null)
			{
				AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestApp).Assembly.Location);
			}
		}

		static void Main()
		{
		}

		public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pse-tests-" + Guid.NewGuid().ToString("N"))).FullName;

		/// <summary>
		/// A fresh main window, shown, with the shared models reset.
		/// </summary>
		public static Form1 Start()
		{
			SetEntryAssembly();
			MLibComunicator.Instanse.FThreadLoop = true;
			PartialDataModel.Instanse.DeleteAllData();
			ImageDataModel model = ImageDataModel.Instanse;
			model.FCheckPSFileSave = false;
			model.FToolPalletDisp = false;
			model.FNavigatorDisp = true;
			model.ColorSpaceIndex = 0;
			model.DisplayManage = null;
			Properties.Settings.Default.ShowExplain = false;
			Form1 form = new Form1();
			form.Show();
			Pump(() => form.IsHandleCreated, 2000);
			return form;
		}

		public static ViewController View(Form1 form)
		{
			return (ViewController)typeof(Form1).GetField("viewController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		/// <summary>
		/// Opens an image the way File > Open does and waits for the first render of both panels.
		/// </summary>
		public static void Open(Form1 form, string file)
		{
			ViewController view = View(form);
			Assert(view.DragCR2File(file), "open " + file);
			Pump(() => Field<Bitmap>(form, "imagePanel2") != null && Field<Bitmap>(form, "imagePanel1") != null
				&& view.ToolPalletWindow.Visible, 20000);
		}

		/// <summary>
		/// Closes the window and lets its colour-table thread (polling every 100 ms) end before
		/// the next window starts another.
		/// </summary>
		public static void Close(Form1 form)
		{
			form.Close();
			Pump(() => form.IsDisposed, 5000);
			Settle(300);
		}

		/// <summary>
		/// Processes UI messages until the condition holds; throws on time-out.
		/// </summary>
		public static void Pump(Func<bool> until, int timeoutMs)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (!until())
			{
				if (DateTime.Now > end)
				{
					throw new TimeoutException("condition not reached");
				}
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Lets the render and colour-table threads finish what is queued.
		/// </summary>
		public static void Settle(int ms = 1500)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Runs action while every message box that comes up is answered; returns their texts.
		/// </summary>
		public static List<string> AnswerMessageBoxes(Action action, DialogResult answer)
		{
			List<string> texts = new List<string>();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += (s, e) =>
			{
				foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
				{
					texts.Add(string.Join("\n", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
						.Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box))));
					box.DialogResult = answer;
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
			return texts;
		}

		/// <summary>
		/// Each channel of a within tolerance of b's.
		/// </summary>
		public static bool Near(Color a, Color b, int tolerance)
		{
			return Math.Abs(a.R - b.R) <= tolerance && Math.Abs(a.G - b.G) <= tolerance && Math.Abs(a.B - b.B) <= tolerance;
		}

		/// <summary>
		/// A PNG (or another format) of coloured blocks side by side, each size x size.
		/// </summary>
		public static string MakeImage(string name, int size, params Color[] colors)
		{
			string file = Path.Combine(Dir, name);
			using (Bitmap bmp = new Bitmap(size * colors.Length, size))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				for (int i = 0; i < colors.Length; i++)
				{
					using (SolidBrush brush = new SolidBrush(colors[i]))
					{
						g.FillRectangle(brush, i * size, 0, size, size);
					}
				}
				bmp.Save(file, ImageFormat.Png);
			}
			return file;
		}

		static void Assert(bool condition, string what)
		{
			if (!condition)
			{
				throw new InvalidOperationException("failed: " + what);
			}
		}
	}
}
