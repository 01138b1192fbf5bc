/// <summary>
/// Byte-sized compression choice: None is 0 and Deflate is 1.
/// </summary>
internal enum CompressionMethod : byte
{
	None,
	Deflate
}
