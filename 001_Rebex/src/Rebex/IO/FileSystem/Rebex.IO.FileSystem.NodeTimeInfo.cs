namespace Rebex.IO.FileSystem
{
	using System;

	/// <summary>
	/// Represents create, last access and last write time information about a node <see cref="IVirtualFileSystemNode"/>.
	/// </summary>
	public class NodeTimeInfo : IEquatable<NodeTimeInfo>
	{
		/// <summary>
		/// Gets an empty node time info.
		/// </summary>
		public static NodeTimeInfo Empty { get; private set; }

		static NodeTimeInfo()
		{
			Empty = new NodeTimeInfo(DateTime.MinValue, DateTime.MinValue, DateTime.MinValue);
		}

		/// <summary>
		/// Creates a new instance of <see cref="NodeTimeInfo"/>.
		/// </summary>
		/// <param name="createTime">Create time.</param>
		/// <param name="lastAccessTime">Last access time.</param>
		/// <param name="lastWriteTime">Last write time.</param>
		public NodeTimeInfo(DateTime? createTime = default, DateTime? lastAccessTime = default, DateTime? lastWriteTime = default)
		{
			this.CreationTime = EnsureUtcTimeKind(createTime ?? DateTime.UtcNow);
			this.LastAccessTime = EnsureUtcTimeKind(lastAccessTime ?? DateTime.UtcNow);
			this.LastWriteTime = EnsureUtcTimeKind(lastWriteTime ?? DateTime.UtcNow);
		}

		private DateTime EnsureUtcTimeKind(DateTime time)
		{
			if (time.Kind == DateTimeKind.Unspecified)
				return DateTime.SpecifyKind(time, DateTimeKind.Utc);

			if (time.Kind != DateTimeKind.Local)
				return time;

			return time.ToUniversalTime();
		}

		/// <summary>
		/// Gets create time for a node.
		/// </summary>
		public DateTime CreationTime { get; private set; }

		/// <summary>
		/// Gets last access time for a node.
		/// </summary>
		public DateTime LastAccessTime { get; private set; }

		/// <summary>
		/// Gets last write time for a node.
		/// </summary>
		public DateTime LastWriteTime { get; private set; }

		/// <inheritdoc />
		public bool Equals(NodeTimeInfo other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			return CreationTime.Equals(other.CreationTime) && LastAccessTime.Equals(other.LastAccessTime) && LastWriteTime.Equals(other.LastWriteTime);
		}

		/// <summary>
		/// Makes a copy of this instance with a different create time.
		/// </summary>
		/// <param name="createTime">New create time.</param>
		public NodeTimeInfo WithCreateTime(DateTime createTime)
		{
			return new NodeTimeInfo(createTime, LastAccessTime, LastWriteTime);
		}

		/// <summary>
		/// Makes a copy of this instance with a different last access time.
		/// </summary>
		/// <param name="lastAccessTime">New last access time.</param>
		public NodeTimeInfo WithLastAccessTime(DateTime lastAccessTime)
		{
			return new NodeTimeInfo(CreationTime, lastAccessTime, LastWriteTime);
		}

		/// <summary>
		/// Makes a copy of this instance with a different last write time.
		/// </summary>
		/// <param name="lastWriteTime">New last write time.</param>
		public NodeTimeInfo WithLastWriteTime(DateTime lastWriteTime)
		{
			return new NodeTimeInfo(CreationTime, LastAccessTime, lastWriteTime);
		}

		/// <summary>
		/// Indicates whether instance is either null or <see cref="Empty"/>.
		/// </summary>
		public static bool IsNullOrEmpty(NodeTimeInfo timeInfo)
		{
			if (timeInfo == null)
			{
				return true;
			}

			return Equals(timeInfo, Empty);
		}

		/// <summary>
		/// See <see cref="Equals(Object)"/>.
		/// </summary>
		public static bool operator ==(NodeTimeInfo left, NodeTimeInfo right)
		{
			return Equals(left, right);
		}

		/// <summary>
		/// See <see cref="Equals(Object)"/>.
		/// </summary>
		public static bool operator !=(NodeTimeInfo left, NodeTimeInfo right)
		{
			return !Equals(left, right);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			return obj.GetType() == this.GetType() && Equals((NodeTimeInfo)obj);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = CreationTime.GetHashCode();
				hashCode = (hashCode * 397) ^ LastAccessTime.GetHashCode();
				hashCode = (hashCode * 397) ^ LastWriteTime.GetHashCode();
				return hashCode;
			}
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return string.Format("CreateTime: {0}, LastAccessTime: {1}, LastWriteTime: {2}", this.CreationTime, this.LastAccessTime, this.LastWriteTime);
		}
	}
}
