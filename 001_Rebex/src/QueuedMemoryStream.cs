/*
 * Buffers written bytes in a queue of 64 KiB blocks and returns them in the same order, dropping
 * each block from the queue once reading reaches it. Write fills the newest block and enqueues a
 * fresh one when it is full, while Read consumes from the oldest one. The length field counts
 * bytes that have been written but not yet read.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// A forward-only memory stream that stores written data in a queue of fixed-size blocks
/// and releases them as they are read.
/// </summary>
internal class QueuedMemoryStream : Stream
{
  private const int BlockSize = 65536;

  private byte[] readBlock;
  private int readPosition;
  private byte[] writeBlock;
  private int writePosition;
  private Queue<byte[]> blocks;
  private long length;

  public QueuedMemoryStream()
  {
    readBlock = null;
    // Both positions start at BlockSize so that the first write allocates a block and the first
    // read dequeues one.
    writePosition = readPosition = BlockSize;
    blocks = new Queue<byte[]>();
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
    get { return true; }
  }

  /// <summary>
  /// Bytes still unread, not the total ever written; every read lowers it.
  /// </summary>
  public override long Length
  {
    get { return length; }
  }

  public override long Position
  {
    get { throw new NotSupportedException(); }
    set { throw new NotSupportedException(); }
  }

  public override long Seek(long offset, SeekOrigin origin)
  {
    throw new NotSupportedException();
  }

  public override void SetLength(long value)
  {
    throw new NotSupportedException();
  }

  public override void Flush()
  {
  }

  /// <summary>
  /// Closing keeps the queued data, so it can still be read afterwards.
  /// </summary>
  public override void Close()
  {
  }

  public override void WriteByte(byte value)
  {
    if (writePosition == BlockSize)
    {
      writeBlock = new byte[BlockSize];
      writePosition = 0;
      blocks.Enqueue(writeBlock);
    }

    writeBlock[writePosition] = value;
    writePosition++;
    length++;
  }

  public override void Write(byte[] buffer, int offset, int count)
  {
    while (count > 0)
    {
      int chunk = Math.Min(count, BlockSize - writePosition);
      if (chunk == 0)
      {
        writeBlock = new byte[BlockSize];
        writePosition = 0;
        blocks.Enqueue(writeBlock);
        chunk = Math.Min(count, BlockSize);
      }

      Array.Copy(buffer, offset, writeBlock, writePosition, chunk);
      offset += chunk;
      count -= chunk;
      writePosition += chunk;
      length += chunk;
    }
  }

  public override int Read(byte[] buffer, int offset, int count)
  {
    int total = 0;
    while (true)
    {
      // Clamping to the unread length keeps Read from dequeuing an empty queue and makes it return
      // 0 once everything is consumed.
      count = (int)Math.Min(count, length);
      if (count == 0)
        return total;

      // With 70000 bytes written, a 70000-byte read dequeues the full first block and copies 65536
      // bytes, then dequeues the second block, copies its 4464 bytes and returns 70000.
      if (readPosition == BlockSize)
      {
        readBlock = blocks.Dequeue();
        readPosition = 0;
      }

      int chunk = Math.Min(count, BlockSize - readPosition);
      Array.Copy(readBlock, readPosition, buffer, offset, chunk);
      readPosition += chunk;
      offset += chunk;
      count -= chunk;
      length -= chunk;
      total += chunk;
    }
  }

  /// <summary>
  /// Reads all remaining data into a new array.
  /// </summary>
  public byte[] ToArray()
  {
    // Consumes the stream, so Length is 0 afterwards.
    int offset = 0;
    int remaining = (int)length;
    byte[] result = new byte[remaining];

    while (remaining > 0)
    {
      int read = Read(result, offset, remaining);
      if (read == 0)
        throw new InvalidOperationException("Corrupted queue stream.");

      offset += read;
      remaining -= read;
    }

    return result;
  }
}
