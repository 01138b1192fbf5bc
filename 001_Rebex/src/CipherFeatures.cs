/*
 * Long-backed flags with nine single-bit options; AllFlags sets the low 52 bits.
 */
using System;

[Flags]
internal enum CipherFeatures : long
{
	None = 0L,
	Option1 = 1L,
	Option2 = 2L,
	Option3 = 4L,
	Option4 = 8L,
	Option5 = 16L,
	Option6 = 32L,
	Option7 = 64L,
	Option8 = 128L,
	Option9 = 256L,
	AllFlags = 4503599627370495L
}
