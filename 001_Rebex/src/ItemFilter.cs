/*
 * A filter of a file set: tells whether a path, split by the given separators, is selected in the
 * given match mode. Each kind of filter decides that its own way.
 */
using Rebex.IO;

internal abstract class ItemFilter
{
	public abstract bool IsMatch(string path, char[] separators, FileSetMatchMode mode);
}
