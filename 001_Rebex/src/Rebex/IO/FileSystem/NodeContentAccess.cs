/*
 * Content access flags; ReadWrite is 0x3, which is Read 0x1 and Write 0x2 combined.
 */
using System;

namespace Rebex.IO.FileSystem
{
	[Flags]
	public enum NodeContentAccess
	{
		Read = 0x1,
		Write = 0x2,
		ReadWrite = 0x3
	}
}
