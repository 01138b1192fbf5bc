/// <summary>
/// Shutdown style: graceful as the zero default, forced or end.
/// </summary>
internal enum ShutdownMode : int {
    Graceful = 0,
    Forced = 1,
    End = 2,
}
