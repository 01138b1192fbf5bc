/*
 * Processes one 16-byte block in 32 table steps, one per nibble, high nibble first; byte i uses
 * rows 2*i and 2*i+1.
 */
using System.Security.Cryptography;

internal class Table4BitMultiplier : TableMultiplierBase
{
    public Table4BitMultiplier(ICryptoTransform cipher) : base(cipher, 4, txgj)
    { }

    protected override void ProcessBlock(byte[] input, byte[] output)
    {
        // Init
        BuildTable();

        // Round 0 : The first 2 nibbles separately
        LoadBlock(0, (input[0] >> 4), dyiy, 0);
        txgc(Table, GetEntryOffset(1, input[0] & 0xF), dyiy, 0, dyiy, 0);

        // Rounds 1 to 14
        for (int i = 1; i < 15; i++)
        {
            // For input[5] = 0x3C this reads row 10, column 3, and row 11, column 12.
            txgc(Table, GetEntryOffset(2 * i + 0, input[i] >> 4), dyiy, 0, dyiy, 0);
            txgc(Table, GetEntryOffset(2 * i + 1, input[i] & 0xF), dyiy, 0, dyiy, 0);
        }

        // Round 15, last 2 nibbles, plus copying output
        txgc(Table, GetEntryOffset(30, input[15] >> 4), dyiy, 0, dyiy, 0);
        // Only this last step targets output.
        txgc(Table, GetEntryOffset(31, input[15] & 0xF), dyiy, 0, output, 0);
    }
}
