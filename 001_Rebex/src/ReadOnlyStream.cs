/*
 * Outer read-only wrapper around a node's content stream; the flag says whether disposing the
 * wrapper also closes the wrapped stream.
 */
using System.IO;

internal class ReadOnlyStream : ReadOnlyStream2
{
	public ReadOnlyStream(Stream stream, bool closeInner)
		: base(stream, closeInner)
	{
	}
}
