/*
 * Multiplies by H bit by bit, without tables: for each set bit of the input, from the first
 * byte's high bit on, the running power of H is added, and the power moves on by one factor x.
 */
using System;
using System.Security.Cryptography;

internal class BitwiseMultiplier : MultiplierBase
{
    private readonly byte[] power = new byte[16];

    public BitwiseMultiplier(ICryptoTransform cipher) : base(cipher)
    { }

    protected override void ProcessBlock(byte[] input, byte[] output)
    {
        Array.Clear(dyiy, 0, 16);
        Buffer.BlockCopy(dyis, 0, power, 0, 16);
        for (int i = 0; i < 16; i++)
        {
            int value = input[i];
            for (int bit = 7; bit >= 0; bit--)
            {
                if (((value >> bit) & 1) != 0)
                    txgc(dyiy, 0, power, 0, dyiy, 0);
                txgh(power, 0, power, 0);
            }
        }
        Buffer.BlockCopy(dyiy, 0, output, 0, 16);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !dyio)
            Array.Clear(power, 0, power.Length);
        base.Dispose(disposing);
    }
}
