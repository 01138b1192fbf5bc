/*
 * Flags choosing which item timestamps apply; All is 0x7, the three single bits combined.
 */
using System;

namespace Rebex.IO
{
	[Flags]
	public enum ItemDateTimes
	{
		None = 0x0,
		CreationTime = 0x1,
		LastWriteTime = 0x2,
		LastAccessTime = 0x4,
		All = 0x7
	}
}
