/// <summary>
/// Values run from 23 to 29; the default, zero, names no member.
/// </summary>
internal enum ErrorReason
{
	Timeout = 23,
	Protocol,
	Certificate,
	Authentication,
	Canceled,
	Internal,
	Network
}
