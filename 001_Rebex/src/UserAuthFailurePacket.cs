/// <summary>
/// Parses a message whose first byte must be 51 into a list of allowed method names followed by a
/// partial success flag. Any other first byte throws an SshException with ProtocolError.
/// </summary>
internal class UserAuthFailurePacket : SshPacket
{
	private string[] allowedMethods;
	private bool partialSuccess;
	public string[] AllowedMethods
	{
		get
		{
			return this.allowedMethods;
		}
	}
	public bool PartialSuccess
	{
		get
		{
			return this.partialSuccess;
		}
	}
	public UserAuthFailurePacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding)
	{
		SshPacketReader reader = new SshPacketReader(buffer, offset, count, encoding);
		byte b = reader.qaea();
		if (b != 51)
		{
			throw new Rebex.Net.SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", new object[] { b }));
		}
		this.allowedMethods = reader.qaek();
		this.partialSuccess = reader.qaeb();
	}
}
