/// <summary>
/// Byte-sized key update flag: NotRequested is 0 and Requested is 1.
/// </summary>
internal enum KeyUpdateRequest : byte
{
	NotRequested,
	Requested
}
