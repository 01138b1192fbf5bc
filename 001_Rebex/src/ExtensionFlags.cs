/// <summary>
/// Single-bit flags for each power of two from 1 to 128, plus the 32768 bit.
/// </summary>
[System.Flags]
internal enum ExtensionFlags : int {
    Flag128 = 128,
    Flag64 = 64,
    Flag32 = 32,
    Flag16 = 16,
    Flag08 = 8,
    Flag04 = 4,
    Flag02 = 2,
    Flag01 = 1,
    Flag32768 = 32768,
}
