/*
 * Wraps a node's content stream together with a mode chosen at creation: read-only, delayed-write
 * or immediate-write. Read-only content stores the caller's stream inside two read-only wrappers,
 * while the write modes store the stream as given. When a VfsNode is assigned to delayed-write
 * content, the held stream is replaced by the result of NodeStreamExtensions.ToVfsStream, bound to
 * the node and to this content. After Dispose, which also disposes the held stream, every member
 * except Dispose throws ObjectDisposedException. Extended properties are created lazily on first
 * access and start empty.
 */
using System;
using System.IO;
using System.Threading;
using Rebex.IO.FileSystem.Internal;

namespace Rebex.IO.FileSystem
{
    /// <summary>
    /// Represents file node content.
    /// </summary>
    public sealed class NodeContent : IDisposable, IReadOnlyExtendedPropertiesHolder
    {
        private readonly ContentMode _contentType;

        private readonly Lazy<ExtendedProperties> _extendedProperties;

        private bool _streamClosedForcefully;

        private bool _disposed;

        /// <summary>
        /// Can be replaced after construction: by the node stream when VfsNode is set, and by null
        /// when AsReadOnly hands the stream to a new instance.
        /// </summary>
        private AtomicReference<Stream> _stream;

        private IVfsNode _node;

        /// <summary>
        /// Shared by all instances and assigned by the first constructor to run; each call produces
        /// a new, empty ExtendedProperties.
        /// </summary>
        private static Func<ExtendedProperties> _emptyReadOnlyExtendedProperties;

        private NodeContent(Stream stream, ContentMode contentType)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Only ReadOnly mode is wrapped; the two wrappers are passed true, so disposing the
            // outer wrapper is meant to reach the caller's stream.
            _stream = new AtomicReference<Stream>(contentType != ContentMode.ReadOnly ? stream : new ReadOnlyStream(new ReadOnlyStream2(stream, true), true));

            _contentType = contentType;
            _disposed = false;
            if (_emptyReadOnlyExtendedProperties == null) _emptyReadOnlyExtendedProperties = () => new ExtendedProperties();
            // With PublicationOnly, threads that reach Value together may each run the factory,
            // but all of them see the one result that is kept.
            _extendedProperties = new Lazy<ExtendedProperties>(_emptyReadOnlyExtendedProperties, LazyThreadSafetyMode.PublicationOnly);
        }

        internal IVfsNode VfsNode
        {
            get { ThrowIfDisposed(); return _node; }
            set
            {
                ThrowIfDisposed();
                _node = value;
                // Only delayed-write content is rewrapped. Immediate-write and read-only content
                // keep their stream when a node is attached. Each assignment wraps whatever stream
                // is held at that moment.
                if (IsWriteable)
                {
                    var stream = _stream.Value;
                    _stream.Set(NodeStreamExtensions.ToVfsStream(stream, _node, this));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether file node content is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { ThrowIfDisposed(); return _contentType == ContentMode.ReadOnly; }
        }

        internal ExtendedProperties ExtendedPropertyBag
        {
            get { ThrowIfDisposed(); return _extendedProperties.Value; }
        }

        private bool IsWriteable
        {
            // True only for DelayedWrite; ImmediateWrite content is not treated as writeable here.
            get { ThrowIfDisposed(); return _contentType == ContentMode.DelayedWrite; }
        }

        /// <summary>
        /// Gets a value that identifies if a stream was closed by a explicit call to dispose.
        /// </summary>
        public bool WasStreamClosedForcefully
        {
            get { ThrowIfDisposed(); return _streamClosedForcefully; }
        }

        internal void SetStreamClosedForcefully(bool value)
        {
            ThrowIfDisposed();
            _streamClosedForcefully = value;
        }

        /// <summary>
        /// Releases all resources used by this <see cref="T:NodeContent"/>.
        /// </summary>
        public void Dispose()
        {
            do
            {
                if (_disposed)
                {
                    return;
                }

                // _disposed is set only after the held stream has been disposed, so a throwing
                // stream leaves the instance usable for another Dispose attempt.
                Dispose(true);
            }
            while (false);

            _disposed = true;
        }

        IReadOnlyExtendedProperties IReadOnlyExtendedPropertiesHolder.ExtendedProperties
        {
            get { ThrowIfDisposed(); return ExtendedPropertyBag; }
        }

        /// <summary>
        /// Creates a new instance of <see cref="NodeContent"/> class with specified content of file.
        /// </summary>
        /// <param name="stream">The stream that represents content of the file node.</param>
        /// <returns>Read-only <see cref="NodeContent"/>.</returns>
        public static NodeContent CreateReadOnlyContent(Stream stream)
        {
            return new NodeContent(stream, ContentMode.ReadOnly);
        }

        /// <summary>
        /// Creates a new instance of <see cref="NodeContent"/> class with specified content of file.
        /// </summary>
        /// <param name="stream">The stream that represents content of the file node which data are written to memory or disk.</param>
        /// <returns><see cref="NodeContent"/> supporting delayed write to the underlying file system.</returns>
        public static NodeContent CreateDelayedWriteContent(Stream stream)
        {
            return new NodeContent(stream, ContentMode.DelayedWrite);
        }

        internal static NodeContent CreateEmptyContent()
        {
            // A fresh empty MemoryStream in ImmediateWrite mode, which is never rewrapped for a
            // node.
            return new NodeContent(new MemoryStream(), ContentMode.ImmediateWrite);
        }

        internal static NodeContent CreateForNode(Stream stream, IVfsNode node)
        {
            // The node is checked before the stream, so a call with both null reports "node".
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            var content = new NodeContent(stream, ContentMode.DelayedWrite);
            // Because the mode is DelayedWrite, this assignment replaces the stream with the
            // node-bound wrapper.
            content.VfsNode = node;
            return content;
        }

        /// <summary>
        /// Creates a new instance of <see cref="NodeContent"/> class with specified content of file.
        /// </summary>
        /// <param name="stream">The stream that represents content of the file node. Data are written immediately to the underlying file system.</param>
        /// <returns><see cref="NodeContent"/> supporting immediate write to the underlying file system.</returns>
        public static NodeContent CreateImmediateWriteContent(Stream stream)
        {
            return new NodeContent(stream, ContentMode.ImmediateWrite);
        }

        internal NodeContent AsReadOnly()
        {
            ThrowIfDisposed();
            do
            {
                if (IsReadOnly)
                {
                    break;
                }

                // The new read-only content wraps the currently held stream, including any node
                // wrapper.
                var readOnlyContent = CreateReadOnlyContent(GetStream());
                // Clearing the holder hands the stream over to the returned content, whose Dispose
                // now disposes it.
                _stream = null;
                return readOnlyContent;
            }
            while (false);

            // Content that is already read-only is returned itself, not copied.
            return this;
        }

        /// <summary>
        /// Gets the <see cref="Stream"/> associated with the current content.
        /// </summary>
        /// <returns>A new <see cref="Stream"/> associated with the current content.</returns>
        public Stream GetStream()
        {
            ThrowIfDisposed();
            // Returns the held stream, the same object on every call until VfsNode or AsReadOnly
            // replaces it.
            return (Stream)_stream;
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_stream != null)
                {
                    _stream.Value.Dispose();
                }
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// The values are distinct bits but are only compared with == in this class.
        /// </summary>
        private enum ContentMode
        {
            ReadOnly = 0x0001,
            DelayedWrite = 0x0002,
            ImmediateWrite = 0x0004,
        }
    }
}
