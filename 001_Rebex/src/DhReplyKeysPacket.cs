/// <summary>
/// Parses a received message whose first byte must be 31, then takes two blobs in order: the host
/// key, then the signature. Any other first byte throws an SshException with ProtocolError.
/// </summary>
internal class DhReplyKeysPacket : SshPacket
{
	private readonly byte[] hostKey;
	private readonly byte[] signature;
	public byte[] GetHostKey()
	{
		return this.hostKey;
	}
	public byte[] GetSignature()
	{
		return this.signature;
	}
	public DhReplyKeysPacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding)
	{
		SshPacketReader reader = new SshPacketReader(buffer, offset, count, encoding);
		byte b = reader.qaea();
		if (b != 31)
		{
			throw new Rebex.Net.SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", new object[] { b }));
		}
		this.hostKey = reader.qaei();
		this.signature = reader.qaei();
	}
}
