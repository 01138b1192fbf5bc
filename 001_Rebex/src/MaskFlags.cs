/// <summary>
/// Single-bit masks from 1 to 256, two composite masks, and MaskAll, which equals int.MaxValue.
/// </summary>
internal enum MaskFlags : int {
    Mask01 = 1,
    Mask02 = 2,
    Mask04 = 4,
    Mask08 = 8,
    Mask16 = 16,
    Mask32 = 32,
    Mask64 = 64,
    Mask128 = 128,
    Mask256 = 256,
    MaskHigh = 15728816,
    MaskLow = 251658296,
    MaskAll = 2147483647,
}
