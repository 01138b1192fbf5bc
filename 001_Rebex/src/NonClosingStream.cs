/*
 * Wraps a stream and passes every read, write, seek, length and flush call to it. Each call
 * reaches the inner stream through one check, which throws ObjectDisposedException once the
 * wrapper has been disposed. Dispose clears the reference first, so all later calls fail. The
 * inner stream is closed then only when leaveOpen was false.
 */
using System;
using System.IO;

internal class NonClosingStream : BaseStream
{
    private readonly bool leaveOpen;
    private Stream innerStream;

    protected Stream ActiveStream => GetActiveStream();

    /// <summary>
    /// Closed and disposed mean the same here, because only Dispose sets the field to null.
    /// </summary>
    internal bool IsClosed => this.innerStream == null;

    /// <summary>
    /// Lets subclasses check for closure without touching the inner stream, and throws the same
    /// ObjectDisposedException.
    /// </summary>
    internal void EnsureOpen()
    {
        GetActiveStream();
    }

    private Stream GetActiveStream()
    {
        // Reads the field once into a local, so the null check and the returned stream are the
        // same value.
        var innerStream = this.innerStream;
        var stream = innerStream;
        if (stream == null)
        {
            throw new ObjectDisposedException(null, "Cannot access a closed stream.");
        }

        return stream;
    }

    /// <summary>
    /// The one-argument form always closes the inner stream on dispose.
    /// </summary>
    public NonClosingStream(Stream inner)
        : this(inner, leaveOpen: false)
    {
    }

    public NonClosingStream(Stream inner, bool leaveOpen)
    {
        if (inner == null)
        {
            throw new ArgumentNullException("inner");
        }

        innerStream = inner;

        this.leaveOpen = leaveOpen;
    }

    public override bool CanRead => ActiveStream.CanRead;

    public override bool CanSeek => ActiveStream.CanSeek;

    public override bool CanWrite => ActiveStream.CanWrite;

    public override void Flush()
    {
        ActiveStream.Flush();
    }

    public override long Length => ActiveStream.Length;

    public override long Position
    {
        get
        {
            return ActiveStream.Position;
        }
        set
        {
            ActiveStream.Position = value;
        }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        return ActiveStream.Read(buffer, offset, count);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        var result = ActiveStream.Seek(offset, origin);
        return result;
    }

    public override void SetLength(long value)
    {
        ActiveStream.SetLength(value);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        ActiveStream.Write(buffer, offset, count);
    }

    public override int ReadByte()
    {
        return ActiveStream.ReadByte();
    }

    public override void WriteByte(byte value)
    {
        ActiveStream.WriteByte(value);
    }

    protected override void ReleaseResources()
    {
        var innerStream = this.innerStream;
        var stream = innerStream;
        if (stream != null)
        {
            // Clears the field before closing, so a second Dispose does nothing and the wrapper
            // counts as closed even if Close throws.
            this.innerStream = null;
            if (!leaveOpen)
            {
                stream.Close();
            }
        }
    }
}
