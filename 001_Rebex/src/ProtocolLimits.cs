/// <summary>
/// Window sizes in bits: 15 gives a 32768-byte window and 16 gives 65536 bytes.
/// </summary>
internal static class ProtocolLimits {
    internal const int DefaultWindowBits = 15;
    internal const int ExtendedWindowBits = 16;
}
