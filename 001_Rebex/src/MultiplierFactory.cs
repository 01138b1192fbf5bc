/*
 * Maps a window width to a multiplier. Any width other than 2, 4 or 8 yields BitwiseMultiplier.
 */
using System.Security.Cryptography;

internal static class MultiplierFactory
{
    /// <summary>
    /// The field is public and mutable, so changing it alters what later Create calls return.
    /// </summary>
    public static int DefaultWindowBits = 8;

    internal static MultiplierBase Create(ICryptoTransform cipher)
    {
        return CreateWithWindowBits(cipher, DefaultWindowBits);
    }

    internal static MultiplierBase CreateWithWindowBits(ICryptoTransform cipher, int windowBits)
    {
        switch (windowBits)
        {
            case 2: return new Table2BitMultiplier(cipher);
            case 4: return new Table4BitMultiplier(cipher);
            case 8: return new Table8BitMultiplier(cipher);
            default: return new BitwiseMultiplier(cipher);
        }
    }
}
