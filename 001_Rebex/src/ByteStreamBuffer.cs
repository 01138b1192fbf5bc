/// <summary>
/// A MemoryStream used as a growable byte queue. Callers append with Write and inspect bytes with
/// the indexer or PeekRange. DiscardFront drops consumed bytes from the front by shifting the rest
/// down, and Clear empties it for reuse.
/// </summary>
internal class ByteStreamBuffer : System.IO.MemoryStream
{
    public ByteStreamBuffer()
    {
    }

    public ByteStreamBuffer(int capacity)
        : base(capacity)
    {
    }

    [System.Runtime.CompilerServices.IndexerName("Item")]
    public byte this[int n] { get { return this.GetBuffer()[n]; } }

    /// <summary>
    /// Moves the bytes after count down to offset zero and shortens the stream. SetLength also
    /// clamps Position to the new length, so later writes append right after the kept bytes.
    /// </summary>
    public void DiscardFront(int count)
    {
        if (count < 0)
            throw new System.ArgumentException();
        if (count > this.Length)
            throw new System.ArgumentException();
        int remaining = (int)this.Length - count;
        if (remaining == 0)
        {
            this.SetLength(0L);
            return;
        }
        byte[] buffer = this.GetBuffer();
        System.Array.Copy(buffer, count, buffer, 0, remaining);
        this.SetLength(remaining);
    }

    public byte[] PeekRange(int offset, int count)
    {
        if (offset + count > this.Length)
            throw new System.ArgumentException();
        byte[] buffer1 = this.GetBuffer();
        byte[] buffer2 = new byte[count];
        System.Array.Copy(buffer1, offset, buffer2, 0, count);
        return buffer2;
    }

    public void Clear()
    {
        this.SetLength(0L);
    }
}
