/*
 * Reads a stream in pieces of a fixed size and passes each piece to a callback, unless the stream
 * already provides its own segments.
 */
using System;
using System.IO;
using Rebex.Utils;

internal static class StreamExtensions
{
  public const string NotReadableMessage = "Stream is not readable.";

  /// <summary>
  /// Exposes the stream's remaining content as a sequence of segments of the given size.
  /// </summary>
  public static IForEachSegment<byte> AsSegments(this Stream stream, int segmentSize)
  {
    if (stream == null)
      throw new NullReferenceException("stream");

    if (!stream.CanRead)
      throw new NotSupportedException(NotReadableMessage);

    // A stream that already implements IForEachSegment is returned unchanged, and segmentSize is
    // not used.
    IForEachSegment<byte> segments = stream as IForEachSegment<byte>;
    if (segments != null)
      return segments;

    return new StreamSegments(stream, segmentSize);
  }

  private class StreamSegments : IForEachSegment<byte>
  {
    private readonly Stream stream;
    private readonly int segmentSize;

    public StreamSegments(Stream stream, int segmentSize)
    {
      this.stream = stream;
      this.segmentSize = segmentSize;
    }

    public void ForEachSegment(Action<ArraySegment<byte>> action)
    {
      // One buffer is reused for every segment, so the action must use the data before it returns.
      byte[] buffer = new byte[segmentSize];
      bool end = false;

      do
      {
        int offset = 0;
        int remaining = segmentSize;
        int filled = 0;

        // Fills the segment fully unless Read returns 0. With segmentSize 4 and 10 bytes left, the
        // action gets 4, 4 and 2 bytes, and with 8 bytes it gets 4 and 4, because the empty last
        // pass calls nothing.
        while (remaining > 0)
        {
          int read = stream.Read(buffer, offset, remaining);
          if (read == 0)
          {
            end = true;
            break;
          }

          offset += read;
          remaining -= read;
          filled += read;
        }

        if (filled > 0)
          action(new ArraySegment<byte>(buffer, 0, filled));
      }
      while (!end);
    }
  }
}
