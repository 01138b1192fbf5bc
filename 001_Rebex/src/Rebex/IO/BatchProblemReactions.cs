/*
 * Bit flags for the reactions allowed to a batch problem, made up of single bits and named
 * combinations of them.
 */
using System;

namespace Rebex.IO
{
	[Flags]
	internal enum BatchProblemReactions
	{
		Skip = 0x1,
		Append = 0x2,
		Overwrite = 0x4,
		OverwriteIfOlder = 0x8,
		OverwriteIfDifferentSize = 0x10,
		Rename = 0x20,
		Retry = 0x40,
		FollowLink = 0x80,
		Cancel = 0x100,
		Resume = 0x200,
		OverwriteIfDifferentChecksum = 0x400,
		Fail = 0x8000,
		/// <summary>
		/// SkipRename is 0x21, which is Skip 0x1 plus Rename 0x20; the next three combine the same
		/// way, for example SkipRetryFollowLink 0xC1 is Skip 0x1, Retry 0x40 and FollowLink 0x80.
		/// </summary>
		SkipRename = 0x21,
		SkipRetry = 0x41,
		SkipRetryRename = 0x61,
		SkipRetryFollowLink = 0xC1,
		/// <summary>
		/// AllOverwrites 0x41C is the four overwrite bits combined: 0x4, 0x8, 0x10 and 0x400.
		/// </summary>
		AllOverwrites = 0x41C
	}
}
