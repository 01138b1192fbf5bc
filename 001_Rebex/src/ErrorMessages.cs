/*
 * Base of the path-based file systems (LocalFileSystem): every ISimpleFileSystem operation is left
 * to the subclass, while the static helpers give each StatusCode its message and build the
 * VfsException that reports it.
 */
using System;
using Rebex.IO;

internal abstract class ErrorMessages : ISimpleFileSystem
{
	/// <summary>
	/// Each listed StatusCode has a fixed English message; any code not listed gets the generic
	/// text in the default branch.
	/// </summary>
	public static string GetMessage(StatusCode error)
	{
		switch (error)
		{
			case StatusCode.FileNotFound:
				return "File not found.";
			case StatusCode.DirectoryNotFound:
				return "Directory not found.";
			case StatusCode.Cancelled:
				return "Operation was cancelled.";
			case StatusCode.InvalidPath:
				return "Invalid path.";
			// The case alone picks the text: Closed01 gives the write message and Closed02 gives
			// the not-open-for-reading message.
			case StatusCode.Closed01:
				return "Cannot write to file.";
			case StatusCode.IOError:
				return "I/O error.";
			case StatusCode.ReadError:
				return "Cannot read from file.";
			case StatusCode.SeekError:
				return "Cannot seek in file.";
			case StatusCode.Closed02:
				return "File not open for reading.";
			default:
				return "File system operation failed.";
		}
	}

	/// <summary>
	/// The exception is returned, not thrown, so the caller writes the throw; WrapError also keeps
	/// the cause as the inner exception.
	/// </summary>
	public static VfsException CreateError(StatusCode error)
	{
		return new VfsException(error);
	}

	public static VfsException WrapError(StatusCode error, Exception innerException)
	{
		return new VfsException(error, innerException);
	}

	/// <summary>
	/// Open mode must lie from CreateNew to Truncate by numeric value, so any value outside that
	/// span, including an undefined cast, throws. Access mode must be exactly the Large flag: Large
	/// alone passes, while zero, or Large together with any other bit, throws.
	/// </summary>
	public static void ValidateOpenMode(ChannelKind openMode, ReadFlags accessMode)
	{
		if (openMode < ChannelKind.CreateNew || openMode > ChannelKind.Truncate)
		{
			throw ArgumentErrors.ArgumentOutOfRange("openMode", openMode, "Invalid open mode.");
		}
		if ((accessMode & ReadFlags.Large) == 0 || (accessMode & ~ReadFlags.Large) != 0)
		{
			throw ArgumentErrors.ArgumentOutOfRange("accessMode", accessMode, "Invalid access mode.");
		}
	}

	public abstract IDirectory OpenDirectory(string path, string mask);

	public abstract IFile OpenFile(string path, ChannelKind openMode, ReadFlags accessMode);

	public abstract void CreateDirectory(string path);

	public abstract void DeleteDirectory(string path);

	public abstract void DeleteFile(string path);

	public abstract NodeUpdate GetItemInfo(string path);

	public abstract void SetItemInfo(string path, NodeUpdate info);

	public abstract void Copy(string sourcePath, string targetPath);

	public abstract void Rename(string sourcePath, string targetPath);

	public abstract PathSyntax CreateFilesystemInfo();
}
