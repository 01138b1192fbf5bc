/*
 * An item known only by its name and path: it is neither a file nor a directory nor a link yet,
 * has no length and no times.
 */
using System;
using Rebex.IO;

internal class PathItem : FileSystemItem
{
	private readonly string name;

	private readonly string path;

	private PathItem(string name, string path)
	{
		this.name = name;
		this.path = path;
	}

	public static PathItem Create(string name, string path)
	{
		return new PathItem(name, path);
	}

	public override string Name => name;

	public override string Path => path;

	public override long Length => 0;

	public override bool IsFile => false;

	public override bool IsDirectory => false;

	public override bool IsLink => false;

	protected override DateTime? GetLastWriteTime()
	{
		return null;
	}

	protected override DateTime? GetLastAccessTime()
	{
		return null;
	}

	protected override DateTime? GetCreationTime()
	{
		return null;
	}
}
