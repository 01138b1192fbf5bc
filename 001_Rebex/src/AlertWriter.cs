/*
 * Encodes an alert as two bytes, level then description, in the same order AlertReader reads them
 * back.
 */
using System;

internal class AlertWriter
{
	public virtual void WriteAlert(TlsAlert alert, ByteWriter rawPacket)
	{
		if (alert == null)
		{
			throw new ArgumentNullException("alert");
		}
		if (rawPacket == null)
		{
			throw new ArgumentNullException("rawPacket");
		}
		rawPacket.WriteByte((byte)alert.Level);
		rawPacket.WriteByte((byte)alert.Description);
	}
}
