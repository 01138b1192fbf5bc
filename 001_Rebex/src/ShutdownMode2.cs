/// <summary>
/// Three shutdown modes numbered 0 to 2; Graceful is the default zero.
/// </summary>
internal enum ShutdownMode2
{
	Graceful,
	Immediate,
	Forced
}
