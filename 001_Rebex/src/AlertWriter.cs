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
		rawPacket.gpjh((byte)alert.Level);
		rawPacket.gpjh((byte)alert.Description);
	}
}
