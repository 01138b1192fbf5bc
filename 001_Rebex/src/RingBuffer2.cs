/// <summary>
/// A fixed-capacity circular byte queue whose Write and Read lock one shared object, so a producer
/// and a consumer on different threads can use it.
/// </summary>
internal class RingBuffer2
{
    private readonly byte[] buffer;
    private int head;
    private int count;
    private readonly object syncRoot;

    public int Capacity { get { return this.buffer.Length; } }

    public int FreeSpace { get { return this.buffer.Length - this.count; } }

    public int Count { get { return this.count; } }

    public RingBuffer2(int capacity)
    {
        this.buffer = new byte[capacity];
        this.syncRoot = new object();
    }

    public void Write(byte[] data, int offset, int length)
    {
        lock (this.syncRoot)
        {
            // Writes are all or nothing: a write larger than FreeSpace throws before any byte is
            // stored.
            if (length > this.FreeSpace)
                throw new System.InvalidOperationException("Not enough space in the buffer.");
            // The write starts just past the last stored byte and wraps at the end. For example,
            // capacity 8, head 6 and count 1 writing 3 bytes puts 1 byte at index 7 and 2 at
            // indexes 0 and 1.
            int index = (this.head + this.count) % this.buffer.Length;
            this.count += length;
            int tailSpace = this.buffer.Length - index;
            if (length <= tailSpace)
            {
                System.Array.Copy(data, offset, this.buffer, index, length);
            }
            else
            {
                System.Array.Copy(data, offset, this.buffer, index, tailSpace);
                System.Array.Copy(data, offset + tailSpace, this.buffer, 0, length - tailSpace);
            }
        }
    }

    public int Read(byte[] data, int offset, int length)
    {
        lock (this.syncRoot)
        {
            // Reads may be partial: at most count bytes are copied, and an empty buffer returns 0
            // without blocking.
            length = System.Math.Min(length, this.count);
            if (length == 0)
                return 0;
            int tailLength = this.buffer.Length - this.head;
            if (length <= tailLength)
            {
                System.Array.Copy(this.buffer, this.head, data, offset, length);
                this.head = (this.head + length) % this.buffer.Length;
            }
            else
            {
                System.Array.Copy(this.buffer, this.head, data, offset, tailLength);
                // After a wrapped read, the new head equals the number of bytes taken from the
                // front. For example, head 6 and capacity 8 reading 4 copies 2 bytes, then 2 more,
                // and leaves head at 2.
                this.head = length - tailLength;
                System.Array.Copy(this.buffer, 0, data, offset + tailLength, this.head);
            }
            this.count -= length;
            return length;
        }
    }
}
