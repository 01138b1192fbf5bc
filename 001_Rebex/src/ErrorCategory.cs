/// <summary>
/// Broad error classes numbered 0 to 4: None, Protocol, Decode, Crypto and Internal.
/// </summary>
internal enum ErrorCategory
{
	None,
	Protocol,
	Decode,
	Crypto,
	Internal
}
