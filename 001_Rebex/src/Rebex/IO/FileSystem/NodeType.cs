/*
 * Node kind flags; bit 0x1 is unused, and All is -1, with every bit set, so it contains any
 * combination of the others.
 */
using System;

namespace Rebex.IO.FileSystem
{
	[Flags]
	public enum NodeType
	{
		None = 0x0,
		File = 0x2,
		Directory = 0x4,
		Link = 0x8,
		All = -1
	}
}
