/*
 * Builds, on first use, a flat table of 16-byte entries in rows and columns, which derived classes
 * index by slices of an input block. BuildTable seeds row 0 from dyis, derives each later row's
 * power-of-two columns through Multiplier, then fills the remaining columns by combining entries.
 * GetEntryOffset is the one mapping from row and column to a byte offset.
 */
using System;
using System.Security.Cryptography;

internal abstract partial class TableMultiplierBase : MultiplierBase
{
    #region Fields

    protected byte[] Table;

    protected readonly int BitsPerStep;

    protected readonly int RowCount;

    protected readonly int ColumnCount;

    protected readonly int RowShift;

    protected readonly BlockMultiplyDelegate Multiplier;

    #endregion

    protected delegate void BlockMultiplyDelegate(byte[] X, int offsetX, byte[] output, int offset);

    protected void BuildTable()
    {
        // Once Table exists nothing is rebuilt, so ProcessBlock can call BuildTable on every
        // block.
        if (Table != null)
            return;

        Table = new byte[RowCount * ColumnCount * 16];

        for (int level = 0; level < RowCount; level++)
        {
            if (level == 0)
            {
                StoreBlock(dyis, 0, level, ColumnCount / 2);

                // Walks down from ColumnCount/4, so each power-of-two column is derived from the
                // column above it, which is already filled.
                for (int i = ColumnCount / 4; i > 0; i >>= 1)
                {
                    txgh(Table, GetEntryOffset(level, i << 1), Table, GetEntryOffset(level, i));
                }
            }
            else
            {
                for (int i = 1; i <= ColumnCount / 2; i <<= 1)
                {
                    Multiplier(Table, GetEntryOffset((level - 1), i), Table, GetEntryOffset(level, i));
                }
            }

            // Column i+j combines column i with column j. With 16 columns, column 13 uses 8 and 5,
            // and 5 was filled earlier from 4 and 1. Column 0 keeps the zeros it got at
            // allocation.
            for (int i = 2; i <= ColumnCount / 2; i <<= 1)
            {
                for (int j = 1; j < i; j++)
                {
                    txgc(Table, GetEntryOffset(level, i), Table, GetEntryOffset(level, j), Table, GetEntryOffset(level, i + j));
                }
            }
        }
    }

    protected int GetEntryOffset(int row, int column)
    {
        // Entries only stay apart when the row stride, 1 << RowShift, is at least ColumnCount*16
        // bytes.
        return (row << RowShift) + (column << 4);
    }

    protected void StoreBlock(byte[] source, int sourceOffset, int row, int column)
    {
        Buffer.BlockCopy(source, sourceOffset, Table, GetEntryOffset(row, column), 16);
    }

    protected void LoadBlock(int row, int column, byte[] destination, int destinationOffset)
    {
        Buffer.BlockCopy(Table, GetEntryOffset(row, column), destination, destinationOffset, 16);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !dyio && Table != null)
        {
            // Zeroes the entries before dropping the reference.
            Array.Clear(Table, 0, Table.Length);
            Table = null;
        }

        base.Dispose(disposing);
    }
}
