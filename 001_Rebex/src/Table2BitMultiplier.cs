/*
 * Processes one 16-byte block in 64 table steps, one per 2-bit group. Each byte is read from its
 * high bits to its low bits, and group k of byte i uses row 4*i+k. The running block lives in
 * dyiy.
 */
using System.Security.Cryptography;

internal class Table2BitMultiplier : TableMultiplierBase
{
    public Table2BitMultiplier(ICryptoTransform cipher) : base(cipher, 2, txgi)
    { }

    /// <summary>
    /// The first group is loaded rather than combined, so dyiy needs no clearing beforehand. For
    /// example, input[0] = 0xB4 selects columns 2, 3, 1 and 0 in rows 0 to 3.
    /// </summary>
    protected override void ProcessBlock(byte[] input, byte[] output)
    {
        // Init
        BuildTable();

        // Round 0 : First 4 2-bit groups separately
        LoadBlock(0, (input[0] >> 6) & 3, dyiy, 0);
        txgc(Table, GetEntryOffset(1, (input[0] >> 4) & 3), dyiy, 0, dyiy, 0);
        txgc(Table, GetEntryOffset(2, (input[0] >> 2) & 3), dyiy, 0, dyiy, 0);
        txgc(Table, GetEntryOffset(3, (input[0] >> 0) & 3), dyiy, 0, dyiy, 0);

        // Rounds 1 to 14
        for (int i = 1; i < 15; i++)
        {
            txgc(Table, GetEntryOffset(4 * i + 0, (input[i] >> 6) & 3), dyiy, 0, dyiy, 0);
            txgc(Table, GetEntryOffset(4 * i + 1, (input[i] >> 4) & 3), dyiy, 0, dyiy, 0);
            txgc(Table, GetEntryOffset(4 * i + 2, (input[i] >> 2) & 3), dyiy, 0, dyiy, 0);
            txgc(Table, GetEntryOffset(4 * i + 3, (input[i] >> 0) & 3), dyiy, 0, dyiy, 0);
        }

        // Round 15, last 4 2-bit groups, plus copying output
        txgc(Table, GetEntryOffset(60, (input[15] >> 6) & 3), dyiy, 0, dyiy, 0);
        txgc(Table, GetEntryOffset(61, (input[15] >> 4) & 3), dyiy, 0, dyiy, 0);
        txgc(Table, GetEntryOffset(62, (input[15] >> 2) & 3), dyiy, 0, dyiy, 0);
        // The final step writes to output instead of dyiy.
        txgc(Table, GetEntryOffset(63, (input[15] >> 0) & 3), dyiy, 0, output, 0);
    }
}
