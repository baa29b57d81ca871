/*
 * Exposes embedded cursor files as byte arrays. Each property access reads a fresh copy from the
 * manifest resource named "PSE.Properties." plus the file name.
 */
using System.IO;
using System.Reflection;

namespace PSE.Properties
{
	/// <summary>
	/// カーソル (埋め込みリソースの .cur)
	/// </summary>
	internal static class Resources
	{
		internal static byte[] Picker { get { return Load("Picker.cur"); } }
		internal static byte[] WBClick { get { return Load("WBClick.cur"); } }
		internal static byte[] MOVE { get { return Load("MOVE.cur"); } }

		private static byte[] Load(string name)
		{
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PSE.Properties." + name))
			{
				byte[] data = new byte[stream.Length];
				stream.Read(data, 0, data.Length);
				return data;
			}
		}
	}
}
