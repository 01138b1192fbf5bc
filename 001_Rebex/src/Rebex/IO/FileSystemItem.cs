/*
 * Abstract, serializable description of a file system entry. The public time properties forward to
 * protected getters that subclasses implement, and each getter may return null.
 */
using System;

namespace Rebex.IO
{
	[Serializable]
	public abstract class FileSystemItem
	{
		public DateTime? LastWriteTime => GetLastWriteTime();

		public DateTime? LastAccessTime => GetLastAccessTime();

		public DateTime? CreationTime => GetCreationTime();

		public abstract long Length { get; }

		public abstract bool IsFile { get; }

		public abstract bool IsDirectory { get; }

		public abstract bool IsLink { get; }

		public abstract string Name { get; }

		public abstract string Path { get; }

		protected abstract DateTime? GetLastWriteTime();

		protected abstract DateTime? GetLastAccessTime();

		protected abstract DateTime? GetCreationTime();
	}
}
