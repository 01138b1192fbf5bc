/// <summary>
/// Holds a public value and emits message byte 30 followed by that value through ilbd.
/// GetPublicValue lets subclasses such as DhGexInitPacket reuse the value with a different type
/// byte.
/// </summary>
internal class DhInitPacket : SshPacket
{
	private byte[] publicValue;
	public override void Serialize(SshPacketWriter writer)
	{
		SshPacket.ilay(writer, 30);
		SshPacket.ilbd(writer, this.publicValue, false);
	}
	protected byte[] GetPublicValue()
	{
		return this.publicValue;
	}
	public DhInitPacket(byte[] publicValue)
	{
		this.publicValue = publicValue;
	}
}
