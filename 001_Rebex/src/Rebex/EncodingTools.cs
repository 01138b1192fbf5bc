using System.Text;

namespace Rebex
{
	/// <summary>
	/// The text encodings the library uses for protocol strings.
	/// </summary>
	internal static class EncodingTools
	{
		private static readonly Encoding ascii = Encoding.ASCII;

		private static readonly Encoding utf8 = new UTF8Encoding(false);

		/// <summary>7-bit ASCII.</summary>
		public static Encoding ASCII
		{
			get { return ascii; }
		}

		/// <summary>UTF-8 without a byte order mark.</summary>
		public static Encoding UTF8
		{
			get { return utf8; }
		}

		public static Encoding GetEncoding(string name)
		{
			return Encoding.GetEncoding(name);
		}
	}
}
