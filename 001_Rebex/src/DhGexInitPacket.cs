/// <summary>
/// Keeps the public value stored by DhInitPacket but emits message byte 32 instead of the base
/// class's 30.
/// </summary>
internal class DhGexInitPacket : DhInitPacket
{
	public override void Serialize(SshPacketWriter writer)
	{
		SshPacket.ilay(writer, 32);
		byte[] publicValue = base.GetPublicValue();
		SshPacket.ilbd(writer, publicValue, false);
	}
	public DhGexInitPacket(byte[] publicValue) : base(publicValue)
	{
	}
}
