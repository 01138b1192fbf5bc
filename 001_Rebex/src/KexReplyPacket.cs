/// <summary>
/// Parses a reply into host key, public value and signature blobs, after checking the type byte
/// against KexDhReply or a type passed by a subclass. Unlike DhReplyPacket, it returns the
/// signature exactly as received, without adding an algorithm name.
/// </summary>
internal class KexReplyPacket : SshPacket
{
	private byte[] hostKey;
	private byte[] publicValue;
	private byte[] signature;
	public byte[] GetPublicValue()
	{
		return this.publicValue;
	}
	public byte[] GetSignature()
	{
		return this.signature;
	}
	public byte[] GetHostKey()
	{
		return this.hostKey;
	}
	/// <summary>
	/// The blobs must appear in the order host key, public value, signature. A mismatched type byte
	/// throws an SshException with ProtocolError before any blob is read.
	/// </summary>
	protected KexReplyPacket(byte[] buffer, int offset, int count, Rebex.Net.PacketType packetType, System.Text.Encoding encoding)
	{
		SshPacketReader reader = new SshPacketReader(buffer, offset, count, encoding);
		byte b = reader.qaea();
		if (b != (byte)packetType)
		{
			throw new Rebex.Net.SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", new object[] { b }));
		}
		this.hostKey = reader.qaei();
		this.publicValue = reader.qaei();
		this.signature = reader.qaei();
	}
	public KexReplyPacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding) : this(buffer, offset, count, Rebex.Net.PacketType.KexDhReply, encoding)
	{
	}
}
