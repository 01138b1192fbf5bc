/// <summary>
/// Parses a host key, public value and signature the same way as DhReplyPacket, but requires the
/// KexDhGexReply type byte first.
/// </summary>
internal class DhGexReplyPacket : DhReplyPacket
{
	public DhGexReplyPacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding) : base(buffer, offset, count, Rebex.Net.PacketType.KexDhGexReply, encoding)
	{
	}
}
