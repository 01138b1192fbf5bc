/*
 * Default TlsKeyExchangeAlgorithm, given as a raw cast of the value 8.
 */
using Rebex.Net;

internal static class TlsDefaults
{
	public const TlsKeyExchangeAlgorithm DefaultKeyExchange = (TlsKeyExchangeAlgorithm)(8);
}
