/*
 * Lists the DNS server addresses Windows reports through GetNetworkParams in iphlpapi.dll. It
 * sizes a native buffer, fills it, then walks a linked list of address strings inside the returned
 * structure, freeing the buffer in finally even when a call throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

internal static class NetworkDnsServers
{
	[DllImport("iphlpapi.dll", EntryPoint = "GetNetworkParams", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern int GetNetworkParams(IntPtr buffer, ref int size);

	[SecuritySafeCritical]
	public static string[] GetDnsServers()
	{
		if (!ArgumentValidation.fxiy)
		{
			throw new NotSupportedException("This method is not supported on this platform.");
		}
		int size = 0;
		// The first call only reports the buffer size needed. A size still 0 means no usable
		// result.
		NetworkDnsServers.GetNetworkParams(IntPtr.Zero, ref size);
		if (size == 0)
		{
			throw new Exception("Unable to determine DNS servers.");
		}
		IntPtr buffer = Marshal.AllocHGlobal(size);
		string[] result;
		try
		{
			if (NetworkDnsServers.GetNetworkParams(buffer, ref size) != 0)
			{
				throw new Exception("Unable to determine DNS servers.");
			}
			List<string> list = new List<string>();
			// Offset of the first list entry in the returned structure. Each entry starts with a
			// pointer to the next entry, and the address text is read at entry + IntPtr.Size.
			IntPtr entry = new IntPtr(buffer.ToInt64() + 128L + 4L + 128L + 4L + (long)IntPtr.Size);
			// The walk ends when an entry's next pointer is zero.
			while (entry != IntPtr.Zero)
			{
				string item = NativeStrings.PtrToAnsiString(new IntPtr(entry.ToInt64() + (long)IntPtr.Size));
				entry = NativeStrings.GetIntPtrAt(entry, 0);
				list.Add(item);
			}
			result = list.ToArray();
		}
		finally
		{
			Marshal.FreeHGlobal(buffer);
		}
		return result;
	}
}
