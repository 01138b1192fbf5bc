/// <summary>
/// Close outcomes numbered 0 to 2; Normal is the default zero.
/// </summary>
internal enum CloseReason
{
	Normal,
	Failure,
	Abort
}
