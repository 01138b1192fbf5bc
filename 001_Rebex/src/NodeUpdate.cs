using System;

/// <summary>
/// Object that holds values to be set on an item (file or directory) in the virtual file system.
/// Each specified value is marked in <see cref="SetFlags"/>.
/// </summary>
internal class NodeUpdate
{
	/// <summary>
	/// Gets the flags that mark which values were specified.
	/// </summary>
	public OptionFlags SetFlags { get; }

	/// <summary>
	/// Gets the kind of the node.
	/// </summary>
	public LogKind Kind { get; }

	/// <summary>
	/// Gets the flags to set on the file or directory.
	/// </summary>
	public PermissionFlags Flags { get; }

	/// <summary>
	/// Gets or sets the name of the node.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Gets the size of the file.
	/// </summary>
	public long Size { get; }

	/// <summary>
	/// Gets the created time for the file or directory.
	/// </summary>
	public DateTime CreationTime { get; }

	/// <summary>
	/// Gets the last access time for the file or directory.
	/// </summary>
	public DateTime LastAccessTime { get; }

	/// <summary>
	/// Gets the last write time for the file or directory.
	/// </summary>
	public DateTime LastWriteTime { get; }

	/// <summary>
	/// Initializes a new instance of the <see cref="NodeUpdate"/> class.
	/// </summary>
	/// <param name="kind">Kind of the node, if it should be set.</param>
	/// <param name="flags">Flags to set on the file or directory, if they should be set.</param>
	/// <param name="name">Name of the node, if it should be set.</param>
	/// <param name="size">Size of the file, if it should be set.</param>
	/// <param name="creationTime">Created time for the file or directory, if it should be set.</param>
	/// <param name="lastAccessTime">Last access time for the file or directory, if it should be set.</param>
	/// <param name="lastWriteTime">Last write time for the file or directory, if it should be set.</param>
	public NodeUpdate
	(
		LogKind? kind,
		PermissionFlags? flags,
		string name,
		long? size,
		DateTime? creationTime,
		DateTime? lastAccessTime,
		DateTime? lastWriteTime
	)
	{
		if (kind.HasValue)
		{
			this.SetFlags |= OptionFlags.Option1;
			this.Kind = kind.Value;
		}
		if (flags.HasValue)
		{
			this.SetFlags |= OptionFlags.Flags;
			this.Flags = flags.Value;
		}
		if (name != null)
		{
			this.SetFlags |= OptionFlags.Option4;
			this.Name = name;
		}
		if (size.HasValue)
		{
			this.SetFlags |= OptionFlags.Option8;
			this.Size = size.Value;
		}
		if (creationTime.HasValue)
		{
			this.SetFlags |= OptionFlags.Option16;
			this.CreationTime = creationTime.Value;
		}
		if (lastAccessTime.HasValue)
		{
			this.SetFlags |= OptionFlags.Option32;
			this.LastAccessTime = lastAccessTime.Value;
		}
		if (lastWriteTime.HasValue)
		{
			this.SetFlags |= OptionFlags.Option64;
			this.LastWriteTime = lastWriteTime.Value;
		}
	}
}
