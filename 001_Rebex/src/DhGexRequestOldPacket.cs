/// <summary>
/// Emits message byte 30 followed by a single preferred bit size; the int is cast to uint, so a
/// negative value wraps to a large number.
/// </summary>
internal class DhGexRequestOldPacket : SshPacket
{
	private readonly int preferredBits;
	public override void Serialize(SshPacketWriter writer)
	{
		SshPacket.ilay(writer, 30);
		SshPacket.ilba(writer, (uint)this.preferredBits);
	}
	public DhGexRequestOldPacket(int preferredBits)
	{
		this.preferredBits = preferredBits;
	}
}
