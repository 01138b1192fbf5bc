using System;
using System.Globalization;
using System.Threading;

/// <summary>
/// Argument checks shared by the streams, sockets and transforms, and a few facts about the
/// platform the code runs on.
/// </summary>
internal static class ArgumentValidation
{
	private static readonly bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

	private static readonly bool isMono = Type.GetType("Mono.Runtime") != null;

	/// <summary>
	/// True on the .NET Framework on Windows, where the system's own facilities (socket buffer
	/// defaults, certificate stores, serialization) are used as they are.
	/// </summary>
	public static bool UseSystemDefaults
	{
		get { return isWindows && !isMono; }
	}

	/// <summary>True on Windows (the Win32 API, such as iphlpapi.dll, is there).</summary>
	public static bool fxiy
	{
		get { return isWindows; }
	}

	/// <summary>The character that ends a drive letter in a path ("C:").</summary>
	public const char DriveSeparator = ':';

	/// <summary>The wildcard characters of file masks.</summary>
	public static readonly char[] WildcardChars = new char[] { '*', '?' };

	/// <summary>The managed id of the current thread.</summary>
	public static int CurrentThreadId
	{
		get { return Thread.CurrentThread.ManagedThreadId; }
	}

	public static void NotNull(object value, string paramName)
	{
		if (value == null)
			throw new ArgumentNullException(paramName);
	}

	/// <summary>Checks that offset and count select a range inside the buffer.</summary>
	public static void CheckBufferRange(byte[] buffer, int offset, int count)
	{
		if (buffer == null)
			throw new ArgumentNullException("buffer");
		if (offset < 0 || offset > buffer.Length)
			throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");
		if (count < 0 || count > buffer.Length - offset)
			throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
	}

	public static void CheckRange(byte[] buffer, int offset, int count)
	{
		CheckBufferRange(buffer, offset, count);
	}

	public static void CheckBuffer(byte[] buffer, int offset, int count)
	{
		CheckBufferRange(buffer, offset, count);
	}

	public static void ValidateBufferSegment(byte[] buffer, int offset, int count)
	{
		CheckBufferRange(buffer, offset, count);
	}

	/// <summary>As <see cref="CheckBufferRange"/>, naming the caller's own parameters in the exception.</summary>
	public static void ValidateInputSegment(byte[] buffer, string bufferName, int offset, string offsetName, int count, string countName)
	{
		if (buffer == null)
			throw new ArgumentNullException(bufferName);
		if (offset < 0 || offset > buffer.Length)
			throw new ArgumentOutOfRangeException(offsetName, offset, "Argument is out of range of valid values.");
		if (count < 0 || count > buffer.Length - offset)
			throw new ArgumentOutOfRangeException(countName, count, "Argument is out of range of valid values.");
	}

	/// <summary>Swaps two variables.</summary>
	public static void yvxv<T>(ref T first, ref T second)
	{
		T temp = first;
		first = second;
		second = temp;
	}

	/// <summary>Parses a decimal number of digits only; 0 when the text is no such number.</summary>
	public static bool yvxo(string text, out int number)
	{
		return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number);
	}
}
