/// <summary>
/// GCM sizes in bytes: a 12-byte standard nonce, a 16-byte block and a 128-bit key.
/// </summary>
internal static class GcmSizes {
    public const int NonceShort = 8;
    public const int NonceStandard = 12;
    public const int BlockBytes = 16;
    public const int KeyBytes = 16;
}
