/// <summary>
/// Three states; Idle is zero and therefore the default.
/// </summary>
internal enum OpenState
{
	Idle,
	Reading,
	Writing
}
