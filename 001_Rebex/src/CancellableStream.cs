/*
 * Adds cancellation to the forwarding stream through a CancellationTokenSource. Once it is
 * cancelled, the Can properties report false, and every operation except reading Length and
 * Position throws the error built by the supplied factory. Each operation goes through Execute,
 * which first checks closure and cancellation and then runs the base call. If that call fails
 * after cancellation was requested, the failure is replaced by the factory's error. Failures
 * without cancellation propagate unchanged.
 */
using System;
using System.IO;
using System.Threading;

internal partial class CancellableStream : NonClosingStream
{
    /// <summary>
    /// Receives null when a call is refused before it starts, or the caught exception when an
    /// operation fails after a cancel. Its result is what gets thrown.
    /// </summary>
    private readonly Func<Exception, Exception> exceptionFactory;
    private readonly CancellationTokenSource cancellation;

    public bool IsCancelled => cancellation.IsCancellationRequested;

    public CancellableStream(Stream inner, CancellationTokenSource cancellation, Func<Exception, Exception> exceptionFactory)
        : this(inner, false, cancellation, exceptionFactory)
    {
    }

    /// <summary>
    /// Closure is checked first, so a disposed stream raises ObjectDisposedException even when it
    /// is also cancelled.
    /// </summary>
    private void ThrowIfUnavailable()
    {
        EnsureOpen();
        if (IsCancelled)
        {
            throw exceptionFactory(null);
        }
    }

    /// <summary>
    /// Refuses once disposed. Otherwise it requests cancellation on the source, so an operation
    /// still running that then fails reports the factory's error instead of its own exception.
    /// </summary>
    public void CancelOperations()
    {
        EnsureOpen();
        cancellation.Cancel();
    }

    public override bool CanRead
    {
        get
        {
            // The base property is read first, so a disposed stream throws instead of reporting
            // false.
            var canRead = base.CanRead;
            if (IsCancelled)
            {
                return false;
            }

            return canRead;
        }
    }

    public override bool CanSeek
    {
        get
        {
            var canSeek = base.CanSeek;
            if (IsCancelled)
            {
                return false;
            }

            return canSeek;
        }
    }

    public override bool CanWrite
    {
        get
        {
            var canWrite = base.CanWrite;
            if (IsCancelled)
            {
                return false;
            }

            return canWrite;
        }
    }

    /// <summary>
    /// Length and the Position getter skip the cancellation check and keep working after a cancel.
    /// They still fail once the stream is closed.
    /// </summary>
    public override long Length => base.Length;

    public override long Position
    {
        get
        {
            return base.Position;
        }
        set
        {
            ThrowIfUnavailable();
            base.Position = value;
        }
    }

    public override void Flush()
    {
        Execute(FlushInner);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        return Execute(() => ReadBase(buffer, offset, count));
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return Execute(() => SeekBase(offset, origin));
    }

    public override void SetLength(long value)
    {
        Execute(() => SetLengthBase(value));
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        Execute(() => WriteBase(buffer, offset, count));
    }

    public override int ReadByte()
    {
        return Execute(ReadByteInner);
    }

    public override void WriteByte(byte value)
    {
        Execute(() => WriteByteBase(value));
    }

    private T Execute<T>(Func<T> operation)
    {
        ThrowIfUnavailable();
        try
        {
            return operation();
        }
        catch (Exception ex)
        {
            // Cancellation is tested after the failure, so a call that was cut short by a cancel
            // during the call is reported through the factory, with the original exception passed
            // in.
            if (IsCancelled)
            {
                throw exceptionFactory(ex);
            }

            // A bare throw keeps the original stack trace.
            throw;
        }
    }

    private void Execute(Action operation)
    {
        ThrowIfUnavailable();
        try
        {
            operation();
        }
        catch (Exception ex)
        {
            if (IsCancelled)
            {
                throw exceptionFactory(ex);
            }

            throw;
        }
    }

    private void FlushBase()
    {
        base.Flush();
    }

    private void FlushInner()
    {
        FlushBase();
    }

    private int ReadBase(byte[] buffer, int offset, int count)
    {
        return base.Read(buffer, offset, count);
    }

    private long SeekBase(long offset, SeekOrigin origin)
    {
        return base.Seek(offset, origin);
    }

    private void SetLengthBase(long value)
    {
        base.SetLength(value);
    }

    private void WriteBase(byte[] buffer, int offset, int count)
    {
        base.Write(buffer, offset, count);
    }

    private int ReadByteBase()
    {
        return base.ReadByte();
    }

    private int ReadByteInner()
    {
        return ReadByteBase();
    }

    private void WriteByteBase(byte value)
    {
        base.WriteByte(value);
    }
}
