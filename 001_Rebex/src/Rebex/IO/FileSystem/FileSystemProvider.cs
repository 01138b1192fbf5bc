/*
 * Answers service lookups and handles disposal for a file system whose work may be spread over
 * child components. Resolve<T> first checks whether the provider itself is a T and otherwise asks
 * each child from GetChildNodes in order. Dispose(true) resolves IDisposable on every child and
 * disposes what it finds. Subclasses supply CreateChildFileSystem and override GetChildNodes to
 * expose their parts. The base returns no children, so on its own a lookup yields null and
 * disposal touches nothing else.
 */
using System;
using System.Collections.Generic;
using Rebex.IO.FileSystem.Internal;

namespace Rebex.IO.FileSystem
{
    /// <summary>
    /// Represents abstraction of file system.
    /// </summary>
    public abstract class FileSystemProvider : IServiceLocator, IDisposable
    {
        /// <summary>
        /// Set only after Dispose(true) has returned, so a second Dispose call does nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Creates new instance of the file system instance representing the subdirectory of the file system.
        /// </summary>
        /// <param name="directoryPath">Path to the subdirectory to be used as root by a new file system instance.</param>
        /// <returns>New instance of the file system instance representing the subdirectory of the file system.</returns>
        public abstract FileSystemProvider CreateChildFileSystem(NodePath directoryPath);

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemProvider"/> class.
        /// </summary>
        protected FileSystemProvider()
        {
            _disposed = false;
        }

        /// <summary>
        /// Disposes the instance and releases all used resources.
        /// </summary>
        public void Dispose()
        {
            // The loop body runs once; the early return lets an already disposed instance skip
            // both the disposal work and setting the flag again.
            do
            {
                if (_disposed)
                {
                    return;
                }

                Dispose(true);
                GC.SuppressFinalize(this);
            }
            while (false);

            // If Dispose(true) throws, this line is not reached and a later Dispose call tries
            // again.
            _disposed = true;
        }

        T IServiceLocator.Resolve<T>()
        {
            // The provider wins over its children: Resolve<IDisposable> returns the provider
            // itself, because every provider implements IDisposable.
            return (this as T) ?? QueryInterfaces<T>();
        }

        internal virtual IEnumerable<IServiceLocator> GetChildNodes()
        {
            return new IServiceLocator[0];
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="FileSystemProvider" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeChildNodes();
            }
        }

        private T QueryInterfaces<T>()
            where T : class
        {
            // The first non-null answer is returned and later children are not asked; a child that
            // is itself a provider searches its own children the same way.
            foreach (var childNode in GetChildNodes())
            {
                T result = childNode.Resolve<T>();
                if (result != null)
                {
                    return result;
                }
            }
            return default(T);
        }

        private void DisposeChildNodes()
        {
            foreach (var childNode in GetChildNodes())
            {
                // A child that is a provider resolves to itself here, so disposal cascades down
                // the tree of children; an exception from one child stops the rest from being
                // disposed.
                IDisposable disposable = childNode.Resolve<IDisposable>();
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }
    }
}
