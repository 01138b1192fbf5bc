/*
 * Long-backed flags with fifteen single-bit options up to 16384; AllFlags sets the low 52 bits,
 * well beyond those options.
 */
using System;

[Flags]
internal enum ProtocolOptions : long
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
	Option10 = 512L,
	Option11 = 1024L,
	Option12 = 2048L,
	Option13 = 4096L,
	Option14 = 8192L,
	Option15 = 16384L,
	AllFlags = 4503599627370495L
}
