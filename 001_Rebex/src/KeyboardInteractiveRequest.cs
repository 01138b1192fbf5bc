/// <summary>
/// Exposes a name, an instruction, a list of prompts and a parallel array of echo flags, one per
/// prompt, through read-only properties.
/// </summary>
internal class KeyboardInteractiveRequest : SshPacket
{
	private string name;
	private string instruction;
	private string language;
	private string[] prompts;
	private bool[] echoFlags;
	public string Name
	{
		get
		{
			return this.name;
		}
	}
	public string Instruction
	{
		get
		{
			return this.instruction;
		}
	}
	public string[] Prompts
	{
		get
		{
			return this.prompts;
		}
	}
	public bool[] EchoFlags
	{
		get
		{
			return this.echoFlags;
		}
	}
}
