/*
 * Adapts the local disk to the library's virtual file system interface. The outer class validates
 * paths, opens files and directories through System.IO, and turns the results into NodeUpdate
 * records. Two nested types carry state: a directory listing that returns "." and ".." before the
 * real entries, and a file stream that flushes to disk on close. Exceptions from System.IO are
 * routed through TranslateException, so callers see VfsException status codes rather than
 * framework exception types.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Rebex.IO
{
	internal class LocalFileSystem : ErrorMessages
	{
		/// <summary>
		/// Returns items in a fixed order: the directory's own record, its parent record, then one
		/// record per name from the wrapped enumerator.
		/// </summary>
		private class DirectoryEnumerator : IDirectory, IItem
		{
			private IEnumerator<string> entries;
			private NodeUpdate currentItem;
			private NodeUpdate parentItem;
			private bool hasMore;
			/// <summary>
			/// Calling MoveNext here means an enumeration error on the first entry is raised while
			/// OpenDirectory's try block is still active.
			/// </summary>
			public DirectoryEnumerator(NodeUpdate current, NodeUpdate parent, IEnumerable<string> names)
			{
				currentItem = current;
				parentItem = parent;
				entries = names.GetEnumerator();
				hasMore = entries.MoveNext();
			}
			/// <summary>
			/// Returns null once the names run out; after Close it throws ObjectDisposedException
			/// instead.
			/// </summary>
			private string ReadNextName()
			{
				if (entries == null)
					throw new ObjectDisposedException(this.GetType().FullName);
				if (!hasMore)
					return null;
				string name;
				name = entries.Current;
				hasMore = entries.MoveNext();
				return name;
			}
			#region IDirectory implementation
			/// <summary>
			/// Each of the two prepared records is cleared after it is returned, so it is handed
			/// out only once. If a listed entry has vanished by the time it is looked up,
			/// GetItemInfoIfExists returns null, which is the same value used for end of listing.
			/// </summary>
			public NodeUpdate ReadNextItem()
			{
				NodeUpdate item = currentItem;
				if (item != null)
				{
					currentItem = null;
					return item;
				}
				item = parentItem;
				if (item != null)
				{
					parentItem = null;
					return item;
				}
				string name = default(string);
				try
				{
					name = this.ReadNextName();
				}
				catch (Exception ex)
				{
					throw LocalFileSystem.TranslateException(ex);
				}
				if (name == null)
					return null;
				return LocalFileSystem.GetItemInfoIfExists(name);
			}
			public void SetItemInfo(NodeUpdate info)
			{
			}
			/// <summary>
			/// Nulling the enumerator makes repeated Close calls do nothing, and makes later reads
			/// throw ObjectDisposedException.
			/// </summary>
			public void Close(bool graceful)
			{
				if (entries != null)
				{
					entries.Dispose();
					entries = null;
				}
			}
			#endregion
		}
		private class LocalFileStream : FileStreamBase
		{
			private FileStream stream;
			public LocalFileStream(FileStream fileStream, ReadFlags accessMode) : base(accessMode)
			{
				stream = fileStream;
			}
			/// <summary>
			/// Flush(true) pushes buffered data through to the disk. The finally block still closes
			/// the stream if the flush throws, and clearing the field makes later operations fail
			/// in EnsureNotClosed.
			/// </summary>
			public override void Close(bool graceful)
			{
				if (stream != null)
				{
					try
					{
						stream.Flush(true);
					}
					finally
					{
						stream.Close();
						stream = null;
					}
				}
			}
			private void EnsureNotClosed()
			{
				if (stream == null)
					throw new ObjectDisposedException(this.GetType().FullName);
			}
			public override int Read(byte[] buffer, int offset, int count)
			{
				ArgumentValidation.CheckBufferRange(buffer, offset, count);
				EnsureNotClosed();
				EnsureReadable();
				try
				{
					return stream.Read(buffer, offset, count);
				}
				catch (Exception ex)
				{
					throw ErrorMessages.WrapError(StatusCode.ReadError, ex);
				}
			}
			public override void Write(byte[] buffer, int offset, int count)
			{
				ArgumentValidation.CheckBufferRange(buffer, offset, count);
				EnsureNotClosed();
				EnsureWritable();
				try
				{
					stream.Write(buffer, offset, count);
				}
				catch (Exception ex)
				{
					throw ErrorMessages.WrapError(StatusCode.Closed01, ex);
				}
			}
			public override void Flush()
			{
				EnsureNotClosed();
				stream.Flush(true);
			}
			public override long Seek(ShutdownMode origin, long offset)
			{
				EnsureNotClosed();
				try
				{
					return stream.Seek(offset, ToSeekOrigin(origin));
				}
				catch (Exception ex)
				{
					throw ErrorMessages.WrapError(StatusCode.SeekError, ex);
				}
			}
			/// <summary>
			/// Only the size flag is honoured; SetLength either truncates the file or extends it to
			/// info.Size.
			/// </summary>
			public override void SetItemInfo(NodeUpdate info)
			{
				EnsureNotClosed();
				try
				{
					if ((info.SetFlags & OptionFlags.Option8) != 0)
						stream.SetLength(info.Size);
				}
				catch (Exception ex)
				{
					throw LocalFileSystem.TranslateException(ex);
				}
			}
			/// <summary>
			/// Maps ShutdownMode values to seek origins: Graceful to Begin, Forced to Current, End
			/// to End; any other value throws.
			/// </summary>
			private SeekOrigin ToSeekOrigin(ShutdownMode origin)
			{
				switch (origin)
				{
					case ShutdownMode.Graceful:
						{
							return SeekOrigin.Begin;
						}
					case ShutdownMode.Forced:
						{
							return SeekOrigin.Current;
						}
					case ShutdownMode.End:
						{
							return SeekOrigin.End;
						}
					default:
						{
							throw new InvalidOperationException(String.Format("Unknown FileSeekOrigin: {0}", origin));
						}
				}
			}
		}
		/// <summary>
		/// An empty or null mask becomes "*". Both dot entries carry the directory's own attributes
		/// and times, with only the name replaced.
		/// </summary>
		public override IDirectory OpenDirectory(string path, string mask)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (mask == null || mask.Length == 0)
				mask = "*";
			FileSystemInfo info = GetDirectoryInfo(path);
			if (!info.Exists)
				throw ErrorMessages.CreateError(StatusCode.DirectoryNotFound);
			NodeUpdate info0 = CreateItemInfo(info, ".");
			NodeUpdate info1 = CreateItemInfo(info, "..");
			DirectoryEnumerator enumerator = null;
			try
			{
				// EnumerateFileSystemEntries reads the directory lazily as items are requested,
				// while GetFileSystemEntries builds the full array before returning.
				if (ArgumentValidation.UseSystemDefaults)
					enumerator = new DirectoryEnumerator(info0, info1, Directory.EnumerateFileSystemEntries(path, mask));
				else
					enumerator = new DirectoryEnumerator(info0, info1, Directory.GetFileSystemEntries(path, mask));
			}
			catch (Exception ex)
			{
				throw TranslateException(ex);
			}
			return enumerator;
		}
		public override IFile OpenFile(string path, ChannelKind openMode, ReadFlags accessMode)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			// The casts below assume ChannelKind and ReadFlags share numeric values with FileMode
			// and FileAccess.
			ErrorMessages.ValidateOpenMode(openMode, accessMode);
			try
			{
				ReadFlags mode = accessMode;
				// When the access bits equal Small and the mode creates or truncates, the
				// FileAccess given to File.Open is widened to Large. LocalFileStream still
				// receives the caller's original accessMode.
				if ((accessMode & ReadFlags.Large) == ReadFlags.Small)
				{
					switch (openMode)
					{
						case ChannelKind.CreateNew:
						case ChannelKind.Create:
						case ChannelKind.Truncate:
							mode = ReadFlags.Large;
							break;
					}
				}
				FileStream stream = File.Open(path, (FileMode)openMode, (FileAccess)mode);
				return new LocalFileStream(stream, accessMode);
			}
			catch (Exception ex)
			{
				throw TranslateException(ex);
			}
		}
		public override void CreateDirectory(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			try
			{
				Directory.CreateDirectory(path);
			}
			catch (Exception ex)
			{
				throw TranslateException(ex);
			}
		}
		public override void DeleteDirectory(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			try
			{
				Directory.Delete(path);
			}
			catch (Exception ex)
			{
				throw TranslateException(ex);
			}
		}
		public override void DeleteFile(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			// This existence check is needed because File.Delete does not throw for a missing
			// file, so without it a missing file would never produce FileNotFound.
			FileInfo info = GetFileInfo(path);
			if (!info.Exists)
				throw ErrorMessages.CreateError(StatusCode.FileNotFound);
			try
			{
				File.Delete(path);
			}
			catch (Exception ex)
			{
				throw TranslateException(ex);
			}
		}
		public override NodeUpdate GetItemInfo(string path)
		{
			return GetItemInfoIfExists(path);
		}
		/// <summary>
		/// Tries the path as a file first, then as a directory; returns null when neither exists.
		/// </summary>
		internal static NodeUpdate GetItemInfoIfExists(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			FileSystemInfo info = GetFileInfo(path);
			if (!info.Exists)
			{
				info = GetDirectoryInfo(path);
				if (!info.Exists)
					return null;
			}
			return CreateItemInfo(info, null);
		}
		/// <summary>
		/// Only six attribute bits are kept. Size is null for directories, and a non-null name
		/// overrides info.Name.
		/// </summary>
		private static NodeUpdate CreateItemInfo(FileSystemInfo info, string name)
		{
			return new NodeUpdate(
				new LogKind?(info is FileInfo ? LogKind.File : LogKind.Directory),
				new PermissionFlags?((PermissionFlags)(info.Attributes & (FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive | FileAttributes.SparseFile | FileAttributes.ReparsePoint))),
				name != null ? name : info.Name,
				!(info is FileInfo) ? new long?() : new long?(((FileInfo)info).Length),
				new DateTime?(info.CreationTime),
				new DateTime?(info.LastAccessTime),
				new DateTime?(info.LastWriteTime));
		}
		/// <summary>
		/// For a directory the call returns without changing anything. When neither a file nor a
		/// directory exists, it fails with DirectoryNotFound.
		/// </summary>
		public override void SetItemInfo(string path, NodeUpdate info)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			FileInfo fileInfo = GetFileInfo(path);
			if (!fileInfo.Exists)
			{
				DirectoryInfo dirInfo = GetDirectoryInfo(path);
				if (dirInfo.Exists)
					return;
				throw ErrorMessages.CreateError(StatusCode.DirectoryNotFound);
			}
			if ((info.SetFlags & (OptionFlags.Option16 | OptionFlags.Option32 | OptionFlags.Option64)) != 0)
			{
				if ((info.SetFlags & OptionFlags.Option64) != 0)
					fileInfo.LastWriteTime = info.LastWriteTime;
				if ((info.SetFlags & OptionFlags.Option32) != 0)
					fileInfo.LastAccessTime = info.LastAccessTime;
				if ((info.SetFlags & OptionFlags.Option16) != 0)
					fileInfo.CreationTime = info.CreationTime;
			}
			// Reopening the file with FileMode.Open means this size change fails if the file is
			// already open elsewhere without sharing.
			if ((info.SetFlags & OptionFlags.Option8) != 0)
			{
				try
				{
					using (FileStream stream = File.Open(path, FileMode.Open))
					{
						stream.SetLength(info.Size);
					}
				}
				catch (Exception ex)
				{
					throw TranslateException(ex);
				}
			}
		}
		public override void Copy(string sourcePath, string targetPath)
		{
			if (sourcePath == null)
				throw new ArgumentNullException("sourcePath");
			if (targetPath == null)
				throw new ArgumentNullException("targetPath");
			try
			{
				// Throwing inside the try block sends NotSupportedException through
				// TranslateException, so the caller receives it as a generic IOError.
				if (Directory.Exists(sourcePath))
					throw new NotSupportedException("COPY is not supported for directories.");
				File.Copy(sourcePath, targetPath);
			}
			catch (Exception ex)
			{
				throw TranslateException(ex);
			}
		}
		public override void Rename(string sourcePath, string targetPath)
		{
			if (sourcePath == null)
				throw new ArgumentNullException("sourcePath");
			if (targetPath == null)
				throw new ArgumentNullException("targetPath");
			try
			{
				Directory.Move(sourcePath, targetPath);
			}
			catch (Exception ex)
			{
				throw TranslateException(ex);
			}
		}
		public override PathSyntax CreateFilesystemInfo()
		{
			bool result;
			result = true;
			return new PathSyntax(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar, false, result, Path.GetInvalidPathChars());
		}
		/// <summary>
		/// Path syntax errors raised by the FileInfo constructor become InvalidPath; this method
		/// does not check whether the file exists.
		/// </summary>
		private static FileInfo GetFileInfo(string path)
		{
			try
			{
				return new FileInfo(path);
			}
			catch (NotSupportedException)
			{
				throw new VfsException(StatusCode.InvalidPath);
			}
			catch (ArgumentException)
			{
				throw new VfsException(StatusCode.InvalidPath);
			}
			catch (Exception ex)
			{
				throw TranslateException(ex);
			}
		}
		private static DirectoryInfo GetDirectoryInfo(string path)
		{
			try
			{
				return new DirectoryInfo(path);
			}
			catch (NotSupportedException)
			{
				throw new VfsException(StatusCode.InvalidPath);
			}
			catch (ArgumentException)
			{
				throw new VfsException(StatusCode.InvalidPath);
			}
			catch (Exception ex)
			{
				throw TranslateException(ex);
			}
		}
		/// <summary>
		/// For an ArgumentException this method throws on its own instead of returning. The path
		/// parameter gives InvalidPath, and any other parameter gives IOError. Everything not
		/// matched by the checks below is wrapped as IOError with the original exception as inner.
		/// </summary>
		private static Exception TranslateException(Exception error)
		{
			var x = error as ArgumentException;
			if (x != null)
			{
				if (x.ParamName == "path")
					throw ErrorMessages.CreateError(StatusCode.InvalidPath);
				throw new VfsException(StatusCode.IOError, 0, "Invalid argument.", error);
			}
			if (error is FileNotFoundException)
				return ErrorMessages.CreateError(StatusCode.FileNotFound);
			if (error is DirectoryNotFoundException)
				return ErrorMessages.CreateError(StatusCode.DirectoryNotFound);
			if (error is DriveNotFoundException)
				return ErrorMessages.CreateError(StatusCode.InvalidPath);
			if (error is PathTooLongException)
				return ErrorMessages.CreateError(StatusCode.InvalidPath);
			return new VfsException(StatusCode.IOError, 0, "I/O error.", error);
		}
	}
}
