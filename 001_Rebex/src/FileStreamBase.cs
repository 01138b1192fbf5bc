/*
 * Base class for open file streams. It keeps the flags given at construction and tests their bits,
 * so callers can check access before reading or writing, while subclasses do the actual I/O,
 * flushing and closing.
 */
using Rebex.IO;

internal abstract class FileStreamBase : IFile, IItem
{
	private ReadFlags flags;

	public bool IsWritable
	{
		get
		{
			// This tests the same bit that CheckWritable demands, so IsWritable is true exactly
			// when EnsureWritable would not throw.
			return (flags & ReadFlags.Medium) != 0;
		}
	}

	public abstract int Read(byte[] buffer, int offset, int count);

	public abstract void Write(byte[] buffer, int offset, int count);

	public abstract long Seek(ShutdownMode origin, long offset);

	public abstract void SetItemInfo(NodeUpdate info);

	protected FileStreamBase(ReadFlags flags)
	{
		this.flags = flags;
	}

	public void EnsureReadable()
	{
		CheckReadable(flags);
	}

	public void EnsureWritable()
	{
		CheckWritable(flags);
	}

	public static void CheckReadable(ReadFlags flags)
	{
		if ((flags & ReadFlags.Small) == 0)
		{
			throw new VfsException(StatusCode.Closed02, "File not open for reading.");
		}
	}

	public static void CheckWritable(ReadFlags flags)
	{
		if ((flags & ReadFlags.Medium) == 0)
		{
			throw new VfsException(StatusCode.Closed01, "File not open for writing.");
		}
	}

	public void CloseGracefully()
	{
		Close(graceful: true);
	}

	public abstract void Close(bool graceful);

	public abstract void Flush();
}
