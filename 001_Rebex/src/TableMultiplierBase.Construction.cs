/*
 * The constructor of TableMultiplierBase: the table has 128 / bitsPerStep rows of
 * 2^bitsPerStep 16-byte entries, and multiplier steps an entry from one row to the next.
 */
using System.Security.Cryptography;

internal abstract partial class TableMultiplierBase
{
    protected TableMultiplierBase(ICryptoTransform cipher, int bitsPerStep, BlockMultiplyDelegate multiplier) : base(cipher)
    {
        BitsPerStep = bitsPerStep;
        RowCount = 128 / bitsPerStep;
        ColumnCount = 1 << bitsPerStep;
        RowShift = bitsPerStep + 4;
        Multiplier = multiplier;
    }
}
