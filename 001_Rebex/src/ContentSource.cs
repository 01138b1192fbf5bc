/*
 * Keeps a growable, seekable byte stream in memory as a list of equal-sized arrays called chunks,
 * with a separate logical length and a cursor position. Writes fill the chunk at the cursor and
 * add one new chunk each time the cursor reaches the end of the allocated space. Reads, GetByte
 * and the indexer all map a byte index to a chunk number and an offset within it. ForEachChunk
 * hands each chunk to a callback with the count of its bytes that are in use, and WriteTo and
 * ForEachSegment both go through it. SaveState and Restore round-trip the chunk list, chunk size
 * and length.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal class ContentSource : BaseStream, IIndexedSequence<byte>, Rebex.Utils.IForEachSegment<byte> {
    public const int MinChunkSize = 1024;
    public const int DefaultChunkSize = 65536;
    private const int ChunkGrowth = 1;
    private readonly List<byte[]> chunks;
    private readonly int chunkSize;
    private long length;
    private long position;

    public ContentSource() : this(DefaultChunkSize) {
    }

    public ContentSource(int chunkSize) {
        // The chunk size must be a positive multiple of MinChunkSize and also a power of two, so
        // 4096 passes but 3072 is rejected, since 3072 & 3071 is 2048.
        if (chunkSize <= 0 || chunkSize % MinChunkSize != 0 || !IsPowerOfTwo(chunkSize)) {
            throw new ArgumentException("chunkSize");
        }
        this.chunkSize = chunkSize;
        chunks = new List<byte[]>();
        position = 0L;
        length = 0L;
    }

    public override bool CanRead {
        get {
            return true;
        }
    }

    public override bool CanSeek {
        get {
            return true;
        }
    }

    public override bool CanWrite {
        get {
            return true;
        }
    }

    public long Capacity {
        get {
            // The count is widened to long before multiplying, so large chunk counts do not
            // overflow int.
            return (long)chunks.Count * chunkSize;
        }
    }

    public override long Position {
        get {
            return position;
        }
        set {
            if (value < 0L || value > Length) {
                throw ArgumentErrors.CreateArgumentOutOfRange("value", value, "Argument is out of range of valid values.");
            }
            position = value;
        }
    }

    public override long Length {
        get {
            return length;
        }
    }

    public override void Flush() {
    }

    public override long Seek(long offset, SeekOrigin origin) {
        switch (origin) {
        case SeekOrigin.Begin:
            Position = offset;
            break;
        case SeekOrigin.Current:
            Position = Position + offset;
            break;
        case SeekOrigin.End:
            Position = Length + offset;
            break;
        }
        return Position;
    }

    public override void SetLength(long value) {
        if (value < 0L) {
            throw new ArgumentException("value");
        }
        if (value == 0L) {
            ClearChunks();
        }
        // Grows to enough chunks and then trims any surplus. For example, with 65536-byte chunks
        // and no chunks yet, a value of 65536 adds 65536/65536+1 = 2 chunks, and the removal step
        // below then drops 1. A value of 100 adds 1 chunk and removes 0.
        if (value > Capacity) {
            long missing = value - Capacity;
            long chunksToAdd = missing / chunkSize + 1L;
            AddChunks(chunksToAdd);
        }
        if (value < Capacity) {
            long surplus = Capacity - value;
            // Integer division removes only whole unused chunks, so the partly used last chunk is
            // kept.
            long chunksToRemove = surplus / chunkSize;
            RemoveChunks(chunksToRemove);
        }
        length = value;
        if (Position > Length - 1L) {
            Position = Length != 0L ? Length - 1L : 0L;
        }
    }

    public virtual byte GetByte(long index) {
        if (index < 0L || index > Length - 1L) {
            throw new ArgumentOutOfRangeException("index");
        }
        byte[] chunk = GetChunk(index);
        int chunkOffset = GetChunkOffset(index);
        return chunk[chunkOffset];
    }

    public override int Read(byte[] buffer, int offset, int count) {
        if (buffer == null) {
            throw new ArgumentNullException("buffer");
        }
        if (offset < 0) {
            throw new ArgumentException("offset");
        }
        if (count < 0) {
            throw new ArgumentException("count");
        }
        if (!FitsInBuffer(buffer, offset, count)) {
            throw new ArgumentException("buffer");
        }
        // Copying can cross chunk boundaries. With 1024-byte chunks, position 1000, length 1500
        // and count 300, the first pass copies 24 bytes, the rest of chunk 0, and the second
        // copies 276 bytes from chunk 1, leaving position at 1300.
        int remaining = count;
        int targetOffset = offset;
        int bytesRead = 0;
        // With no chunks the stream is empty, so the method returns 0 without moving the position.
        if (!HasChunks()) {
            return bytesRead;
        }
        byte[] chunk = GetCurrentChunk();
        int chunkOffset = GetCurrentChunkOffset();
        long available = Length - Position;
        while (chunk != null && remaining > 0 && available > 0L) {
            int chunkAvailable = chunk.Length - chunkOffset;
            // The remaining length is only clamped when it fits in an int; otherwise the chunk's
            // own remaining space already limits the copy.
            if (available <= int.MaxValue) {
                chunkAvailable = Math.Min(chunkAvailable, Convert.ToInt32(available));
            }
            int toCopy = Math.Min(remaining, chunkAvailable);
            Array.Copy(chunk, chunkOffset, buffer, targetOffset, toCopy);
            bytesRead += toCopy;
            remaining -= toCopy;
            targetOffset += toCopy;
            position += toCopy;
            available -= toCopy;
            // Every chunk after the first is read from its start.
            chunkOffset = 0;
            // The chunk is looked up again from the advanced position, and becomes null once the
            // position passes the last allocated chunk, which ends the loop.
            chunk = GetCurrentChunk();
        }
        return bytesRead;
    }

    public override void Write(byte[] buffer, int offset, int count) {
        if (buffer == null) {
            throw new ArgumentNullException("buffer");
        }
        if (offset < 0) {
            throw new ArgumentException("offset");
        }
        if (count < 0) {
            throw new ArgumentException("count");
        }
        int sourceOffset = offset;
        int remaining = count;
        // Only the first chunk is written from a mid-chunk offset; each later pass begins at
        // offset 0.
        int chunkOffset = GetCurrentChunkOffset();
        while (remaining > 0) {
            // The position never exceeds the length, and the length never exceeds the capacity, so
            // at most one chunk is missing at the cursor. Adding a single chunk is therefore
            // enough.
            byte[] chunk = GetOrAddCurrentChunk();
            int chunkAvailable = chunk.Length - chunkOffset;
            int toCopy = Math.Min(remaining, chunkAvailable);
            Array.Copy(buffer, sourceOffset, chunk, chunkOffset, toCopy);
            remaining -= toCopy;
            sourceOffset += toCopy;
            long newPosition = position + toCopy;
            // Overwriting inside the existing data leaves the length unchanged; only writing past
            // the end extends it.
            if (length < newPosition) {
                length = newPosition;
            }
            position = newPosition;
            chunkOffset = 0;
        }
    }

    public void WriteTo(Stream stream) {
        StreamWriterAdapter adapter = new StreamWriterAdapter();
        adapter.stream = stream;
        if (adapter.stream == null) {
            throw new ArgumentNullException("stream");
        }
        ForEachChunk(new Action<byte[], int>(adapter.WriteChunk));
    }

    /// <summary>
    /// Each chunk is passed along with how many of its bytes fall within the length. For a length
    /// of 70000 and 65536-byte chunks, the counts are 65536 and then 4464.
    /// </summary>
    public virtual void ForEachChunk(Action<byte[], int> action) {
        if (action == null) {
            throw new ArgumentNullException("action");
        }
        // As a side effect, the cursor is set back to 0 before the chunks are visited.
        ResetPosition();
        long remaining = Length;
        long size = chunkSize;
        foreach (byte[] chunk in chunks) {
            int count = Convert.ToInt32(Math.Min(remaining, size));
            action(chunk, count);
            remaining -= count;
        }
    }

    public void ForEachSegment(Action<ArraySegment<byte>> action) {
        SegmentCallbackAdapter adapter = new SegmentCallbackAdapter();
        adapter.callback = action;
        if (adapter.callback == null) {
            throw new ArgumentNullException("action");
        }
        ForEachChunk(new Action<byte[], int>(adapter.InvokeSegment));
    }

    public ChunkView CreateRangeView(long offset, long count) {
        return new ChunkView(this, offset, count, ChunkView.ViewMode.View);
    }

    public ChunkView CreateRangeWindow(long offset, long count) {
        return new ChunkView(this, offset, count, ChunkView.ViewMode.Window);
    }

    private void ResetPosition() {
        position = 0L;
    }

    private void RemoveChunks(long count) {
        for (int i = 0; i < count; i++) {
            chunks.RemoveAt(chunks.Count - 1);
        }
    }

    private void ClearChunks() {
        chunks.Clear();
    }

    private void AddChunks(long count) {
        for (int i = 0; i < count; i++) {
            chunks.Add(new byte[chunkSize]);
        }
    }

    /// <summary>
    /// When no chunk covers the position, the newly appended chunk is the one that covers it.
    /// </summary>
    private byte[] GetOrAddCurrentChunk() {
        byte[] chunk = GetCurrentChunk();
        if (chunk != null) {
            return chunk;
        }
        AddChunks(1L);
        return chunks[chunks.Count - 1];
    }

    private bool IsPowerOfTwo(int value) {
        // A power of two has a single bit set, so clearing its lowest set bit with value - 1
        // leaves zero.
        return (value & value - 1) == 0;
    }

    private int GetCurrentChunkOffset() {
        return GetChunkOffset(position);
    }

    private int GetChunkOffset(long index) {
        return Convert.ToInt32(index % chunkSize);
    }

    private byte[] GetCurrentChunk() {
        return GetChunk(position);
    }

    /// <summary>
    /// Maps a byte index to its chunk. With 65536-byte chunks, index 70000 falls in chunk 1 at
    /// offset 4464, the latter coming from GetChunkOffset. The method returns null when there are
    /// no chunks or the index lies beyond the last allocated one.
    /// </summary>
    private byte[] GetChunk(long index) {
        if (!HasChunks()) {
            return null;
        }
        long chunkIndex = index / chunkSize;
        if (chunkIndex >= chunks.Count) {
            return null;
        }
        return chunks[Convert.ToInt32(chunkIndex)];
    }

    private bool HasChunks() {
        return chunks.Count > 0;
    }

    private bool FitsInBuffer(byte[] buffer, int offset, int count) {
        return buffer.Length >= offset + count;
    }

    int IIndexedSequence<byte>.Count {
        get {
            return (int)Length;
        }
    }

    byte IIndexedSequence<byte>.this[int index] {
        get {
            return GetByte(index);
        }
    }

    /// <summary>
    /// The cursor position is not saved, so a restored instance starts at position 0.
    /// </summary>
    public void SaveState(Rebex.SafeSerializer serializer, string prefix) {
        serializer.AddValue(prefix + ".chunks", chunks);
        serializer.AddValue(prefix + ".chunkSize", chunkSize);
        serializer.AddValue(prefix + ".length", length);
    }

    public static ContentSource Restore(Rebex.SafeSerializer serializer, string prefix) {
        return new ContentSource(serializer, prefix);
    }

    private ContentSource(Rebex.SafeSerializer serializer, string prefix) {
        // Fills the fields straight from the serializer, without the constructor's checks on the
        // chunk size.
        chunks = (List<byte[]>)serializer.GetValueOfType(string.Concat(prefix, ".chunks"), typeof(List<byte[]>));
        chunkSize = (int)serializer.GetValueOfType(string.Concat(prefix, ".chunkSize"), typeof(int));
        length = (long)serializer.GetValueOfType(string.Concat(prefix, ".length"), typeof(long));
    }

    private sealed class StreamWriterAdapter {
        public Stream stream;

        /// <summary>
        /// Writes only the used prefix of each chunk, so WriteTo copies exactly Length bytes, in
        /// order.
        /// </summary>
        public void WriteChunk(byte[] chunk, int count) {
            stream.Write(chunk, 0, count);
        }
    }

    private sealed class SegmentCallbackAdapter {
        public Action<ArraySegment<byte>> callback;

        /// <summary>
        /// Wraps the chunk without copying, so the callback sees the stream's own storage.
        /// </summary>
        public void InvokeSegment(byte[] chunk, int count) {
            callback(new ArraySegment<byte>(chunk, 0, count));
        }
    }
}
