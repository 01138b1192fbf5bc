/*
 * Wraps a stream that holds a node's data so that changes made through it reach the node when the
 * stream is released. Reads, seeks and position changes pass straight to the inner stream. Write,
 * WriteByte, BeginWrite and SetLength first record that the data changed. On release, a modified
 * stream is rewound and its NodeContent is handed to the node with SetContent before the inner
 * stream is disposed; an unmodified stream is only disposed.
 */
using System;
using System.IO;
using Rebex.IO.FileSystem;
using Rebex.IO.FileSystem.Internal;

internal class VfsFileStream : BaseStream
{
    private readonly object syncRoot;
    private readonly NodeContent content;
    private readonly IVfsNode node;
    private readonly Stream innerStream;
    private bool isClosing;
    private bool isClosed;
    /// <summary>
    /// Set by any writing call and never cleared; decides whether release pushes content to the
    /// node.
    /// </summary>
    private bool isModified;

    public VfsFileStream(Stream originalStream, NodeContent content, IVfsNode node)
    {
        if (content == null)
        {
            throw new ArgumentNullException(nameof(content));
        }

        if (node == null)
        {
            throw new ArgumentNullException(nameof(node));
        }

        if (originalStream == null)
        {
            throw new ArgumentNullException(nameof(originalStream));
        }

        innerStream = originalStream;
        this.content = content;
        this.node = node;
        isClosed = false;
        isModified = false;
        isClosing = false;
        syncRoot = new object();
    }

    /// <summary>
    /// Read-only variant: the content is built from the same stream with
    /// NodeContent.CreateReadOnlyContent.
    /// </summary>
    public VfsFileStream(Stream originalStream, IVfsNode node)
        : this(originalStream, NodeContent.CreateReadOnlyContent(originalStream), node)
    {
    }

    public override bool CanRead => innerStream.CanRead;

    public override bool CanSeek => innerStream.CanSeek;

    public override bool CanWrite => innerStream.CanWrite;

    public override long Length => innerStream.Length;

    public override long Position
    {
        get
        {
            return innerStream.Position;
        }
        set
        {
            innerStream.Position = value;
        }
    }

    public override void Flush()
    {
        innerStream.Flush();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return innerStream.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
        MarkModified();
        innerStream.SetLength(value);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        return innerStream.Read(buffer, offset, count);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        MarkModified();
        innerStream.Write(buffer, offset, count);
    }

    public override void WriteByte(byte value)
    {
        MarkModified();
        base.WriteByte(value);
    }

    public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
    {
        MarkModified();
        return base.BeginWrite(buffer, offset, count, callback, state);
    }

    protected override void ReleaseResources()
    {
        // Only the first caller gets past this guard; a concurrent or nested release while
        // isClosing is set returns at once instead of saving the content twice.
        lock (syncRoot)
        {
            if (isClosed || isClosing)
                return;
            isClosing = true;
        }

        try
        {
            if (isModified)
            {
                // Saving happens while the inner stream is still open, with its position reset to
                // the start.
                Position = 0L;
                node.SetContent(content);
            }

            innerStream.Dispose();
            base.ReleaseResources();
        }
        finally
        {
            // Marks the stream closed even if saving or disposing threw, so later releases do
            // nothing.
            lock (syncRoot)
            {
                isClosed = true;
                isClosing = false;
            }
        }
    }

    private void MarkModified()
    {
        isModified = true;
    }
}
