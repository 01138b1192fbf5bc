/*
 * Decodes a two-byte alert body into a TlsAlert marked as coming from the peer.
 */
using System;

internal class AlertReader
{
	public TlsAlert ReadAlert(IBinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("bigEndianReader");
		}
		// Anything other than exactly two remaining bytes (level, then description) is rejected as
		// malformed.
		if (reader.Available != 2)
		{
			throw new DecodeErrorException("Unexpected alert size.");
		}
		StatusCode2 level = (StatusCode2)reader.ReadByte();
		MessageKind description = (MessageKind)reader.ReadByte();
		return new TlsAlert(level, description, ValueKind.Secondary);
	}
}
