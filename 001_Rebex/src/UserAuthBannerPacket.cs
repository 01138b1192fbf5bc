/// <summary>
/// Parses a message whose first byte must be 53 and keeps the first string as Message after
/// sanitizing it; the second string is read and discarded.
/// </summary>
internal class UserAuthBannerPacket : SshPacket
{
	private string message;
	public string Message
	{
		get
		{
			return this.message;
		}
	}
	public UserAuthBannerPacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding)
	{
		SshPacketReader reader = new SshPacketReader(buffer, offset, count, encoding);
		byte b = reader.qaea();
		if (b != 53)
		{
			throw new Rebex.Net.SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", new object[] { b }));
		}
		string text = reader.qaej();
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			// Characters below space and the value 127 become spaces; newline is the one exception
			// and is kept. Example: "a\tb\r\n" becomes "a b \n".
			if ((c >= ' ' && c != 127) || c == '\n')
			{
				stringBuilder.Append(c);
			}
			else
			{
				stringBuilder.Append(' ');
			}
		}
		this.message = stringBuilder.ToString();
		reader.qaej();
	}
}
