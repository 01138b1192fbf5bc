/*
 * Processes one 16-byte block in 16 table steps, using row i and the full byte value input[i] as
 * the column.
 */
using System.Security.Cryptography;

internal class Table8BitMultiplier : TableMultiplierBase
{
    public Table8BitMultiplier(ICryptoTransform cipher) : base(cipher, 8, txgk)
    { }

    protected override void ProcessBlock(byte[] input, byte[] output)
    {
        BuildTable();
        // Round 0 : The first byte separately
        LoadBlock(0, input[0], dyiy, 0);

        for (int i = 1; i < 15; i++)
        {
            txgc(Table, GetEntryOffset(i, input[i]), dyiy, 0, dyiy, 0);
        }

        // The last byte writes straight into output.
        txgc(Table, GetEntryOffset(15, input[15]), dyiy, 0, output, 0);
    }
}
