/*
 * Supplies a reader delegate, created on first request, that ignores its buffer and returns an
 * already completed task holding ByteSegment<byte>.Empty.
 */
using System;
using System.Threading.Tasks;

internal static class EmptyReaderFactory {
   private static Func<SegmentBuffer, Task<ByteSegment<byte>>> emptyReader = null;
   public static Func<SegmentBuffer, Task<ByteSegment<byte>>> GetEmptyReader() {
   if (emptyReader == null) emptyReader = ReadEmpty;
      
      return emptyReader;
   }
   
   private static Task<ByteSegment<byte>> ReadEmpty(SegmentBuffer buffer) => TaskExtensions2.FromResult(ByteSegment<byte>.Empty);
   
}
