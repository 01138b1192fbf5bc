/// <summary>
/// Emits message byte 61, then the number of responses, then each response string in order. Because
/// of params, a call with no arguments produces a count of 0.
/// </summary>
internal class KeyboardInteractiveResponsePacket : SshPacket
{
	private string[] responses;
	public override void Serialize(SshPacketWriter writer)
	{
		SshPacket.ilay(writer, 61);
		SshPacket.ilba(writer, (uint)this.responses.Length);
		for (int i = 0; i < this.responses.Length; i++)
		{
			SshPacket.ilbg(writer, this.responses[i]);
		}
	}
	public KeyboardInteractiveResponsePacket(params string[] responses)
	{
		this.responses = responses;
	}
}
