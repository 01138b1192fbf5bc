/// <summary>
/// Emits message byte 34 followed by the minimum, preferred and maximum bit sizes, in that order,
/// each cast to uint. The constructor stores the three values without checking that they are
/// ordered.
/// </summary>
internal class DhGexRequestPacket : SshPacket
{
	private readonly int minBits;
	private readonly int preferredBits;
	private readonly int maxBits;
	public override void Serialize(SshPacketWriter writer)
	{
		SshPacket.ilay(writer, 34);
		SshPacket.ilba(writer, (uint)this.minBits);
		SshPacket.ilba(writer, (uint)this.preferredBits);
		SshPacket.ilba(writer, (uint)this.maxBits);
	}
	public DhGexRequestPacket(int minBits, int preferredBits, int maxBits)
	{
		this.minBits = minBits;
		this.preferredBits = preferredBits;
		this.maxBits = maxBits;
	}
}
