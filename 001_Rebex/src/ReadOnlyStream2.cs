/*
 * Forwards reads to the wrapped stream through the base class and makes every write path,
 * including SetLength and asynchronous writes, throw an IOException.
 */
using System;
using System.IO;

/// <summary>
/// Wraps a stream and rejects all write operations.
/// </summary>
internal class ReadOnlyStream2 : NonClosingStream, IDisposable
{
  public const string ReadOnlyMessage = "The stream is read-only.";

  /// <summary>
  /// leaveOpen is inverted before it reaches the base constructor.
  /// </summary>
  public ReadOnlyStream2(Stream stream, bool leaveOpen) : base(stream, !leaveOpen)
  {
  }

  public override bool CanWrite
  {
    get
    {
      // The open check runs first, so on a closed wrapper its failure is reported instead of the
      // read-only answer.
      EnsureOpen();
      return false;
    }
  }

  public override void Flush()
  {
    EnsureOpen();
  }

  public override void SetLength(long value)
  {
    EnsureOpen();
    ThrowReadOnly();
  }

  public override void Write(byte[] buffer, int offset, int count)
  {
    EnsureOpen();
    ThrowReadOnly();
  }

  public override void WriteByte(byte value)
  {
    EnsureOpen();
    ThrowReadOnly();
  }

  private static void ThrowReadOnly()
  {
    throw new IOException(ReadOnlyMessage);
  }

  public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
  {
    ThrowReadOnly();
    return null;
  }

  public override void EndWrite(IAsyncResult asyncResult)
  {
    ThrowReadOnly();
  }
}
