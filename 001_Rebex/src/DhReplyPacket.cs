/// <summary>
/// Parses a reply into host key, public value and signature blobs, after checking the type byte
/// (KexDhReply by default, or a type supplied by subclasses). The stored signature may later be
/// wrapped with its algorithm name.
/// </summary>
internal class DhReplyPacket : SshPacket
{
	private byte[] hostKey;
	private byte[] publicValue;
	private byte[] signature;
	public byte[] GetPublicValue()
	{
		return this.publicValue;
	}
	/// <summary>
	/// A bare 40-byte signature paired with an "ssh-dss" host key is returned with the "ssh-dss"
	/// name written in front of it, so callers always receive a name-prefixed blob. Example: a
	/// 40-byte signature with an ssh-dss key gives the name followed by those 40 bytes. Any other
	/// length or key type returns the stored signature unchanged.
	/// </summary>
	public byte[] GetSignatureBlob()
	{
		if (this.signature.Length == 40)
		{
			// The key type is the first string inside the host key blob, so it is read from the
			// start of that blob.
			SshPacketReader reader = new SshPacketReader(this.hostKey, 0, this.hostKey.Length, Rebex.EncodingTools.ASCII);
			string text = reader.qaej();
			if (text == "ssh-dss")
			{
				SshPacketWriter writer = new SshPacketWriter(Rebex.EncodingTools.ASCII);
				SshPacket.ilbg(writer, text);
				SshPacket.ilbd(writer, this.signature, false);
				return writer.ToArray();
			}
		}
		return this.signature;
	}
	public byte[] GetHostKey()
	{
		return this.hostKey;
	}
	protected DhReplyPacket(byte[] buffer, int offset, int count, Rebex.Net.PacketType packetType, System.Text.Encoding encoding)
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
	public DhReplyPacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding) : this(buffer, offset, count, Rebex.Net.PacketType.KexDhReply, encoding)
	{
	}
}
