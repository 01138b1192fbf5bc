/*
 * Wraps another file system item under its own name and path, while length, kind and timestamps
 * come from the wrapped item. A wrapper made by FromPath holds a PathItem built from the path
 * alone and reports IsProxy.
 */
using Rebex.IO;

internal class ItemWrapper : FileSystemItem
{
	private FileSystemItem inner;

	private string name;

	private string path;

	private FileSystemItem linkTarget;

	public FileSystemItem Inner => inner;

	public bool IsProxy => inner is PathItem;

	public FileSystemItem LinkTarget
	{
		get
		{
			return linkTarget;
		}
		set
		{
			linkTarget = value;
		}
	}

	public override string Name => name;

	public override string Path => path;

	public override bool IsLink
	{
		get
		{
			// The item counts as a link when the wrapped item is one or when a LinkTarget has been
			// attached.
			if (!inner.IsLink)
			{
				return LinkTarget != null;
			}
			return true;
		}
	}

	public override long Length => inner.Length;

	public override bool IsFile => inner.IsFile;

	public override bool IsDirectory => inner.IsDirectory;

	public ItemWrapper(LocalItem localItem)
		: this((FileSystemItem)localItem, localItem.Name, localItem.FullPath)
	{
	}

	public ItemWrapper(FileSystemItem inner, string name, string path)
	{
		this.inner = inner;
		this.name = name;
		this.path = path;
	}

	public static ItemWrapper FromPath(string path)
	{
		// The path is also used as the name, so Name and Path are equal for such wrappers.
		return new ItemWrapper((FileSystemItem)PathItem.Create(path, path), path, path);
	}

	protected override System.Nullable<System.DateTime> GetLastWriteTime()
	{
		return inner.LastWriteTime;
	}

	protected override System.Nullable<System.DateTime> GetLastAccessTime()
	{
		return inner.LastAccessTime;
	}

	protected override System.Nullable<System.DateTime> GetCreationTime()
	{
		return inner.CreationTime;
	}

	public override string ToString()
	{
		return path;
	}
}
