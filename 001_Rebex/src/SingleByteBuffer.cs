/// <summary>
/// Holds a byte value that starts at 1 and a one-element array built from it at construction.
/// Setting Value later does not change the contents of Buffer.
/// </summary>
internal class SingleByteBuffer
{
	public const int Size = 1;

	private readonly ByteSegment<byte> buffer;

	private byte currentValue;

	public byte Value
	{
		get
		{
			return currentValue;
		}
		set
		{
			currentValue = value;
		}
	}

	public ByteSegment<byte> Buffer => buffer;

	public static readonly SingleByteBuffer Default = new SingleByteBuffer();

	public SingleByteBuffer()
	{
		Value = 1;
		byte[] bytes = new byte[1] { Value };
		buffer = bytes;
	}
}
