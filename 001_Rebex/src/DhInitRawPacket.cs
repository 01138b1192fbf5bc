/// <summary>
/// Holds a public key blob and emits message byte 30 followed by that blob through ilbd.
/// GetPublicKey exposes the blob to subclasses.
/// </summary>
internal class DhInitRawPacket : SshPacket
{
	private byte[] publicKey;
	public override void Serialize(SshPacketWriter writer)
	{
		SshPacket.ilay(writer, 30);
		SshPacket.ilbd(writer, this.publicKey, false);
	}
	protected byte[] GetPublicKey()
	{
		return this.publicKey;
	}
	public DhInitRawPacket(byte[] publicKey)
	{
		this.publicKey = publicKey;
	}
}
