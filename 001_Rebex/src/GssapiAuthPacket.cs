/// <summary>
/// Builds a user authentication request holding a user name, a service name and a method name. The
/// public constructor uses method "none" and sends no mechanism list. CreateGssapi uses
/// "gssapi-with-mic" and builds the mechanism list in advance, so Serialize only appends those
/// stored bytes after the three strings.
/// </summary>
internal class GssapiAuthPacket : SshPacket
{
	private string userName;
	private string serviceName;
	private string methodName;
	private byte[] mechanisms;
	public override void Serialize(SshPacketWriter writer)
	{
		SshPacket.ilay(writer, 50);
		SshPacket.ilbg(writer, this.userName);
		SshPacket.ilbg(writer, this.serviceName);
		SshPacket.ilbg(writer, this.methodName);
		if (this.mechanisms != null)
		{
			SshPacket.ilbd(writer, this.mechanisms, true);
		}
	}
	private GssapiAuthPacket()
	{
	}
	public static GssapiAuthPacket CreateGssapi(string serviceName, string userName, string[] mechanismOids)
	{
		GssapiAuthPacket packet = new GssapiAuthPacket();
		packet.serviceName = serviceName;
		packet.userName = userName;
		packet.methodName = "gssapi-with-mic";
		SshPacketWriter writer = new SshPacketWriter(Rebex.EncodingTools.ASCII);
		// Layout: the count of OIDs is passed to ilba first. Each OID then gets ilba(length + 2),
		// the byte 6, a one-byte length and the encoded OID. Example: a 9-byte OID gives an entry
		// length of 11.
		SshPacket.ilba(writer, (uint)mechanismOids.Length);
		for (int i = 0; i < mechanismOids.Length; i++)
		{
			byte[] oid = new Rebex.Security.Cryptography.ObjectIdentifier(mechanismOids[i]).ToArray();
			SshPacket.ilba(writer, (uint)(oid.Length + 2));
			SshPacket.ilay(writer, 6);
			SshPacket.ilay(writer, (byte)oid.Length);
			SshPacket.ilbd(writer, oid, true);
		}
		packet.mechanisms = writer.ToArray();
		return packet;
	}
	public GssapiAuthPacket(string serviceName, string userName)
	{
		this.serviceName = serviceName;
		this.userName = userName;
		this.methodName = "none";
	}
}
