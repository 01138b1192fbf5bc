/*
 * Default SshOptions, given as a raw cast of the single bit 2^21.
 */
using Rebex.Net;

internal static class SshDefaults
{
	public const SshOptions DefaultOptions = (SshOptions)(2097152);
}
