/// <summary>
/// Carries no data: Serialize emits only byte 21, and the parsing constructor accepts only 21,
/// throwing an SshException with ProtocolError otherwise.
/// </summary>
internal class NewKeysPacket : SshPacket
{
	public override void Serialize(SshPacketWriter writer)
	{
		SshPacket.ilay(writer, 21);
	}
	public NewKeysPacket()
	{
	}
	public NewKeysPacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding)
	{
		SshPacketReader reader = new SshPacketReader(buffer, offset, count, encoding);
		byte b = reader.qaea();
		if (b == 21)
		{
			return;
		}
		throw new Rebex.Net.SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", new object[] { b }));
	}
}
