/*
 * Reads a symbolic link's target by calling readlink from libc and decoding the returned bytes as
 * UTF-8.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

internal static class SymlinkReader
{
	[DllImport("libc", SetLastError = true, EntryPoint = "readlink")]
	private static extern IntPtr ReadLink(IntPtr path, IntPtr buffer, IntPtr bufferSize);

	public static string ReadSymlinkTarget(string path)
	{
		int bufferSize = 32768;
		byte[] array = new byte[bufferSize];
		GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
		// readlink expects a NUL-terminated path, and both arrays stay pinned so the native call
		// gets stable addresses.
		byte[] bytes = Rebex.EncodingTools.UTF8.GetBytes(path + '\0');
		GCHandle gCHandle2 = GCHandle.Alloc(bytes, GCHandleType.Pinned);
		try
		{
			IntPtr intPtr = ReadLink(gCHandle2.AddrOfPinnedObject(), gCHandle.AddrOfPinnedObject(), new IntPtr(bufferSize));
			int num2 = intPtr.ToInt32();
			// A negative result means failure, and the error code comes from the last error saved
			// through SetLastError.
			if (num2 < 0 || num2 > bufferSize)
			{
				int lastWin32Error = Marshal.GetLastWin32Error();
				throw new IOException("Unable to determine symlink path (error code " + lastWin32Error + ").");
			}
			return Rebex.EncodingTools.UTF8.GetString(array, 0, num2);
		}
		finally
		{
			gCHandle.Free();
			gCHandle2.Free();
		}
	}
}
