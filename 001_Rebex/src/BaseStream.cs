using System;
using System.IO;
using System.Threading;

/// <summary>
/// Base of the library's streams: the first dispose (Close or Dispose) calls
/// <see cref="ReleaseResources"/> once; later ones do nothing more.
/// </summary>
internal abstract class BaseStream : Stream
{
	private int disposed;

	/// <summary>Frees what the stream holds; called once, on the first dispose.</summary>
	protected virtual void ReleaseResources()
	{
	}

	protected override void Dispose(bool disposing)
	{
		try
		{
			if (disposing && Interlocked.Exchange(ref disposed, 1) == 0)
			{
				ReleaseResources();
			}
		}
		finally
		{
			base.Dispose(disposing);
		}
	}
}
