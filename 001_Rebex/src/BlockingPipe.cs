/*
 * Passes bytes from writers to readers through a fixed-capacity ring buffer, exposed as two
 * one-way streams that forward to the private Write, Read, ReadByte and close methods. syncRoot
 * guards the buffer and the closed flags, while writeLock and readLock serialize whole calls on
 * each side, so concurrent writers never interleave their chunks. Each side resets its event while
 * syncRoot is held and waits on it after releasing the lock, which lets the other side take the
 * lock, change the buffer and set the event. A reader drains the remaining data before it sees end
 * of stream, and Shutdown discards data and wakes both sides.
 */
using System;
using System.IO;
using System.Threading;
using Rebex.IO;

/// <summary>
/// A bounded in-memory pipe connecting a writer stream to a reader stream.
/// Writers block while the buffer is full, readers block while it is empty.
/// </summary>
internal class BlockingPipe
{
  /// <summary>
  /// Guards the buffer and both closed flags; both events are set and reset only while this is
  /// held, so a reset made just before waiting cannot erase a set that belongs to a later change.
  /// </summary>
  private readonly object syncRoot;
  /// <summary>
  /// Held for the whole of a Write, including its waits, so one caller's data stays contiguous in
  /// the buffer.
  /// </summary>
  private readonly object writeLock;
  private readonly object readLock;
  /// <summary>
  /// Set when the buffer goes from empty to non-empty or when the writer closes; readers reset it
  /// under syncRoot just before they wait.
  /// </summary>
  private readonly ManualResetEvent dataAvailable;
  /// <summary>
  /// Set when a read starts on a full buffer, when the reader closes or by Shutdown; writers reset
  /// it under syncRoot just
  /// before they wait.
  /// </summary>
  private readonly ManualResetEvent spaceAvailable;
  private readonly RingBuffer buffer;
  private readonly Stream writeStream;
  private readonly Stream readStream;
  private volatile bool writerClosed;
  private volatile bool readerClosed;

  public BlockingPipe(int capacity)
  {
    syncRoot = new object();
    writeLock = new object();
    readLock = new object();
    dataAvailable = new ManualResetEvent(false);
    spaceAvailable = new ManualResetEvent(false);
    buffer = new RingBuffer(capacity);
    writeStream = new PipeWriteStream(this);
    readStream = new PipeReadStream(this);
  }

  /// <summary>
  /// Raised after data was read from a full buffer.
  /// </summary>
  public event EventHandler DataRead;

  /// <summary>
  /// Raised after data was written or the writing side was closed.
  /// </summary>
  public event EventHandler DataWritten;

  /// <summary>
  /// Gets a value indicating whether a read would not block.
  /// </summary>
  public bool IsReadable
  {
    get
    {
      lock (syncRoot)
      {
        // A closed writer means reads return at once: Read gives 0 and ReadByte gives -1 once the
        // buffer is empty.
        return writerClosed || buffer.Filled > 0;
      }
    }
  }

  public Stream WriteStream
  {
    get { return writeStream; }
  }

  public Stream ReadStream
  {
    get { return readStream; }
  }

  public int FreeSpace
  {
    get
    {
      lock (syncRoot)
      {
        return buffer.FreeSpace;
      }
    }
  }

  private void Write(byte[] data, int offset, int count)
  {
    ArgumentValidation.CheckBuffer(data, offset, count);

    bool written = false;
    lock (writeLock)
    {
      while (count > 0)
      {
        lock (syncRoot)
        {
          if (writerClosed || readerClosed)
            throw new ObjectDisposedException("Stream");

          // Writes as much as fits, for example capacity 4, an empty buffer and 10 bytes give 4
          // bytes now, then a wait, and the rest in later passes as readers free space.
          int length = Math.Min(count, buffer.FreeSpace);
          if (length > 0)
          {
            // Setting the event before writing is fine because syncRoot is still held, so a woken
            // reader cannot look at the buffer until the bytes are in it.
            if (buffer.Filled == 0)
              dataAvailable.Set();

            buffer.Write(data, offset, length);
            offset += length;
            count -= length;
            written = true;
            continue;
          }

          // Full buffer: the reset happens under the lock so that only a reader's later Set, made
          // when it reads from this full buffer, releases the wait.
          spaceAvailable.Reset();
        }

        // Waits outside syncRoot so a reader can take it; Shutdown also sets this event, and the
        // next pass then throws because writerClosed is set.
        spaceAvailable.WaitOne(-1, false);
      }
    }

    // DataWritten is raised once per call, after all locks are released, and only if some bytes
    // went into the buffer.
    if (written)
    {
      EventHandler handler = DataWritten;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }
  }

  private int Read(byte[] data, int offset, int count)
  {
    ArgumentValidation.CheckBuffer(data, offset, count);

    // A zero-length read returns at once instead of blocking on an empty pipe.
    if (count == 0)
      return 0;

    bool freed = false;
    lock (readLock)
    {
      while (true)
      {
        lock (syncRoot)
        {
          if (readerClosed)
            return 0;

          if (buffer.Filled > 0)
          {
            // Reading from a full buffer is the only change that can release a blocked writer, so
            // only this case sets spaceAvailable and raises DataRead.
            if (buffer.FreeSpace == 0)
            {
              spaceAvailable.Set();
              freed = true;
            }

            // Returns what buffer.Read reports, which may be fewer bytes than requested; the call
            // does not wait for more.
            count = buffer.Read(data, offset, count);
            break;
          }

          // Checked after Filled, so data written before the writer closed is still delivered
          // before end of stream.
          if (writerClosed)
            return 0;

          // Empty and writer still open: reset under the lock, then wait outside it so the writer
          // can add data.
          dataAvailable.Reset();
        }

        dataAvailable.WaitOne(-1, false);
      }
    }

    if (freed)
    {
      EventHandler handler = DataRead;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    return count;
  }

  private int ReadByte()
  {
    if (readerClosed)
      throw new ObjectDisposedException("Stream");

    bool freed = false;
    int value;
    lock (readLock)
    {
      while (true)
      {
        lock (syncRoot)
        {
          if (buffer.Filled > 0)
          {
            if (buffer.FreeSpace == 0)
            {
              spaceAvailable.Set();
              freed = true;
            }

            value = buffer.ReadByte();
            break;
          }

          // -1 is the end-of-stream value of Stream.ReadByte.
          if (writerClosed)
            return -1;

          dataAvailable.Reset();
        }

        dataAvailable.WaitOne(-1, false);
      }
    }

    if (freed)
    {
      EventHandler handler = DataRead;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    return value;
  }

  private void CloseWriter()
  {
    lock (syncRoot)
    {
      writerClosed = true;
      // Wakes any blocked reader so it can see the closed writer and return end of stream.
      dataAvailable.Set();
    }

    EventHandler handler = DataWritten;
    if (handler != null)
      handler(this, EventArgs.Empty);
  }

  private void CloseReader()
  {
    lock (syncRoot)
    {
      readerClosed = true;
      // Wakes any writer blocked on a full buffer so it can see the closed reader.
      spaceAvailable.Set();
    }
  }

  /// <summary>
  /// Discards buffered data and closes both ends of the pipe.
  /// </summary>
  public void Shutdown()
  {
    lock (syncRoot)
    {
      // Monitor locks are reentrant, so CloseWriter can take syncRoot again here.
      buffer.Reset();
      CloseWriter();
      CloseReader();
      // Releases a writer blocked on a full buffer, which then finds writerClosed and throws
      // ObjectDisposedException.
      spaceAvailable.Set();
    }
  }

  private class PipeWriteStream : BaseStream
  {
    private readonly BlockingPipe pipe;

    public PipeWriteStream(BlockingPipe pipe)
    {
      this.pipe = pipe;
    }

    public override bool CanRead
    {
      get { return false; }
    }

    public override bool CanSeek
    {
      get { return false; }
    }

    public override bool CanWrite
    {
      get { return true; }
    }

    /// <summary>
    /// Nothing to flush, because Write puts the bytes straight into the shared buffer.
    /// </summary>
    public override void Flush()
    {
    }

    public override long Length
    {
      get { throw new NotSupportedException(); }
    }

    public override long Position
    {
      get { throw new NotSupportedException(); }
      set { throw new NotSupportedException(); }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      throw new NotSupportedException();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      pipe.Write(buffer, offset, count);
    }

    /// <summary>
    /// Marks the writing side closed, so readers get end of stream after draining the buffer and
    /// later writes throw ObjectDisposedException.
    /// </summary>
    protected override void ReleaseResources()
    {
      pipe.CloseWriter();
    }
  }

  private class PipeReadStream : BaseStream
  {
    private readonly BlockingPipe pipe;

    public PipeReadStream(BlockingPipe pipe)
    {
      this.pipe = pipe;
    }

    public override bool CanRead
    {
      get { return true; }
    }

    public override bool CanSeek
    {
      get { return false; }
    }

    public override bool CanWrite
    {
      get { return false; }
    }

    public override void Flush()
    {
    }

    public override long Length
    {
      get { throw new NotSupportedException(); }
    }

    public override long Position
    {
      get { throw new NotSupportedException(); }
      set { throw new NotSupportedException(); }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      return pipe.Read(buffer, offset, count);
    }

    public override int ReadByte()
    {
      return pipe.ReadByte();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Marks the reading side closed, after which Read returns 0 and ReadByte throws
    /// ObjectDisposedException.
    /// </summary>
    protected override void ReleaseResources()
    {
      pipe.CloseReader();
    }
  }
}
