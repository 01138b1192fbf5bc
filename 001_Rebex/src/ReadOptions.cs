/*
 * Read flags in which Buffered and Peek combine, and All sets 52 bits.
 */
using System;

[Flags]
internal enum ReadOptions : long
{
	None = 0L,
	Buffered = 1L,
	Peek = 2L,
	All = 4503599627370495L
}
