/*
 * Option flags of the SSH client; SshDefaults.DefaultOptions holds the combination set by default.
 */
using System;

namespace Rebex.Net
{
	[Flags]
	public enum SshOptions
	{
	}
}
