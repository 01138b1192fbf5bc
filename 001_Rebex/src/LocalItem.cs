/*
 * A file or directory of the local file system, described by its FileSystemInfo.
 */
using System;
using System.IO;
using Rebex.IO;

internal class LocalItem : FileSystemItem
{
	private readonly FileSystemInfo info;

	public LocalItem(FileSystemInfo info)
	{
		if (info == null)
			throw new ArgumentNullException("info");
		this.info = info;
	}

	public string FullPath => info.FullName;

	public override string Name => info.Name;

	public override string Path => info.FullName;

	public override long Length
	{
		get
		{
			// A DirectoryInfo has no length, so it reports 0; for a FileInfo the length comes from
			// FileInfo.Length, which throws if the file does not exist.
			FileInfo file = info as FileInfo;
			return file != null ? file.Length : 0;
		}
	}

	public override bool IsFile => info is FileInfo;

	public override bool IsDirectory => info is DirectoryInfo;

	/// <summary>
	/// Any reparse point counts as a link, whatever kind of reparse point it is.
	/// </summary>
	public override bool IsLink => (info.Attributes & FileAttributes.ReparsePoint) != 0;

	/// <summary>
	/// Each time getter returns a non-null DateTime, so the nullable result of these overrides
	/// always holds a value here.
	/// </summary>
	protected override DateTime? GetLastWriteTime()
	{
		return info.LastWriteTime;
	}

	protected override DateTime? GetLastAccessTime()
	{
		return info.LastAccessTime;
	}

	protected override DateTime? GetCreationTime()
	{
		return info.CreationTime;
	}
}
