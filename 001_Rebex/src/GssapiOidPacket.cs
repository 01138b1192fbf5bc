/// <summary>
/// Parses a received message whose first byte must be 60 and turns the following blob into an
/// ObjectIdentifier with Parse, exposed through MechanismOid. Any other first byte throws an
/// SshException with ProtocolError.
/// </summary>
internal class GssapiOidPacket : SshPacket
{
	private Rebex.Security.Cryptography.ObjectIdentifier mechanismOid;
	public Rebex.Security.Cryptography.ObjectIdentifier MechanismOid
	{
		get
		{
			return this.mechanismOid;
		}
	}
	public GssapiOidPacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding)
	{
		SshPacketReader reader = new SshPacketReader(buffer, offset, count, encoding);
		byte b = reader.qaea();
		if (b != 60)
		{
			throw new Rebex.Net.SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", new object[] { b }));
		}
		byte[] array = reader.qaei();
		this.mechanismOid = Rebex.Security.Cryptography.ObjectIdentifier.Parse(array);
	}
}
