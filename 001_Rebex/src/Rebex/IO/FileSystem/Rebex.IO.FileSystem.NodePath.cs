namespace Rebex.IO.FileSystem
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Represents a path within <see cref="IVirtualFileSystem"/>.
	/// Unlike regular file system paths, there can be only one type of directory separator.
	/// "Directory separator" is always a forward slash ('/')
	/// Also every path, if not empty, always begins with a separator - meaning it is actually an absolute path from the root ('/')
	/// Since this structure is mostly used in VFSs, it is intentionally CASE-INSENSITIVE
	/// </summary>
	public sealed class NodePath : IEnumerable<string>, IEquatable<NodePath>
	{
		/// <summary>
		/// A separator character used to separate directories in the path.
		/// </summary>
		public const char DirectorySeparator = '/';

		/// <summary>
		/// A name that represents the root directory in an absolute path.
		/// </summary>
		public const string RootDirectoryName = "/";

		private static readonly char[] s_invalidFileNameChars = VirtualPath.InvalidChars;

		private VirtualPath _internalPath;

		/// <summary>
		/// Gets <see cref="IEqualityComparer{T}"/> for this type.
		/// </summary>
		public static IEqualityComparer<NodePath> Comparer { get; } = new PathEqualityComparer();

		/// <summary>
		/// Represents an empty file system path.
		/// </summary>
		public static readonly NodePath Empty = new NodePath(string.Empty);

		/// <summary>
		/// Initializes a new instance of the <see cref="NodePath"/> class.
		/// </summary>
		/// <param name="stringPath">The string path - the path cannot be relative, empty string means root path.</param>
		/// <exception cref="ArgumentNullException">The string path is null.</exception>
		/// <exception cref="NodePathException">The string path is not null and is not empty and was not a valid file system path - it was not absolute, contained invalid characters or components.</exception>
		public NodePath(string stringPath)
		{
			if (stringPath == null)
				throw new ArgumentNullException(nameof(stringPath));
			if (stringPath.Equals(string.Empty))
				_internalPath = VirtualPath.Empty;
			else
				InitNamePath(stringPath);
		}

		internal NodePath(VirtualPath absolutePath)
		{
			if (absolutePath == null)
				throw new ArgumentNullException(nameof(absolutePath));
			_internalPath = absolutePath;
		}

		/// <summary>
		/// Gets the array of invalid file name path characters.
		/// </summary>
		/// <returns >The array of characters.</returns>
		public static char[] GetInvalidFileNameChars()
		{
			return s_invalidFileNameChars.ToArray();
		}

		/// <summary>
		/// Gets a file name component of the path
		/// </summary>
		/// <returns>The file name or empty string</returns>
		public string FileName => IsRootPath ? string.Empty : _internalPath.FileName;

		/// <summary>
		/// Gets the file name component of the path without an extension.
		/// </summary>
		/// <returns>The file name or empty string</returns>
		public string FileNameWithoutExtension => IsRootPath ? string.Empty : _internalPath.BaseName;

		/// <summary>
		/// Gets a value indicating whether the path has a file extension.
		/// </summary>
		public bool HasExtension => _internalPath.HasExtension;

		/// <summary>
		/// Gets the number of path individual parts in this path. If the path is empty (<see cref="Empty"/> or not specified), the number of parts is zero.
		/// </summary>
		/// <returns>The number of path parts</returns>
		public int PathPartsCount => _internalPath.SegmentCount() != 0 ? _internalPath.SegmentCount() - 1 : 0;

		/// <summary>
		/// Gets a subsequence of this path as a collection of individual directory-like child nodes.
		/// If the path string contains only root character (/), the result is an empty collection.
		/// </summary>
		public IEnumerable<string> PathParts => _internalPath.Segments.Skip(1);

		/// <summary>
		/// Gets the parent path of this object. If this object represents a root node, an empty path object is returned.
		/// </summary>
		/// <returns>Parent path</returns>
		public NodePath ParentPath => new NodePath(_internalPath.Parent);

		/// <summary>
		/// Gets the extension part of the path.
		/// </summary>
		public string Extension => _internalPath.Extension;

		/// <summary>
		/// Checks whether the path is empty
		/// </summary>
		/// <returns>true, if the path is empty</returns>
		public bool IsEmpty => _internalPath.IsEmpty;

		/// <summary>
		/// Gets the string path.
		/// </summary>
		public string StringPath => _internalPath.Directory;

		private string ComparerPath
		{
			get
			{
				return IsEmpty ? string.Empty : (IsRootPath ? RootDirectoryName : PathUtilities.EnsureLeadingSlash(PathUtilities.EnsureTrailingSlash(StringPath)));
			}
		}

		/// <summary>
		/// Gets a value indicating whether this path this path points to the root node of a file system.
		/// </summary>
		/// <returns>True, if the path is absolute and points to root of VFS</returns>
		public bool IsRootPath => _internalPath.IsRoot;

		/// <summary>
		/// Gets an individual node path part at the specified index. For example, if you have "/First/Second/Third" path, path at index 1 would be Second
		/// </summary>
		/// <param name="index">Index of a path part. If index is an invalid value, exception is thrown.</param>
		/// <exception cref="ArgumentOutOfRangeException">If the index is invalid (negative or more than the total number of path parts), this exception is thrown.</exception>
		public string this[int index] => PathParts.ElementAt(index);

		private VirtualPath InternalNodePath
		{
			get { return _internalPath; }
			set { _internalPath = value; }
		}

		/// <inheritdoc />
		public IEnumerator<string> GetEnumerator()
		{
			return PathParts.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Determines whether this path is equal to another <see cref="NodePath"/>.
		/// </summary>
		/// <param name="other">The other <see cref="NodePath"/>.</param>
		/// <returns><c>true</c> if both paths are equal; otherwise <c>false</c>.</returns>
		public bool Equals(NodePath other)
		{
			return other != null && ComparerPath.Equals(other.ComparerPath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Gets sub-path - subset of the current path. For example, for path /First/Second/Third, method with argument 2 would return /First/Second path.
		/// </summary>
		/// <param name="subPathEndIndex">0-based index of the path part at which the new path should end.</param>
		/// <exception cref="NodePathException">Thrown when indicated an invalid index.</exception>
		public NodePath GetSubPath(int subPathEndIndex)
		{
			var subPathEndIndexZeroBased = subPathEndIndex + 1;
			return new NodePath(_internalPath.GetSubPath(subPathEndIndexZeroBased));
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
			return obj.GetType() == this.GetType() && Equals((NodePath)obj);
		}

		/// <summary>
		/// Adds a new path part to the current path.
		/// </summary>
		/// <param name="pathPart">Individual directory-like node path part. Path part cannot be null or an empty string. It also cannot be relative or empty.</param>
		/// <exception cref="NodePathException">Thrown when the path is not valid.</exception>
		/// <exception cref="ArgumentNullException">Thrown when the path is not valid.</exception>
		/// <returns></returns>
		public NodePath AddPathPart(string pathPart)
		{
			return new NodePath(_internalPath.Append(pathPart));
		}

		/// <summary>
		/// Adds an extension to the current path.
		/// </summary>
		/// <param name="extension">Extension to append.</param>
		public NodePath AddExtension(string extension)
		{
			return new NodePath(_internalPath.WithExtension(extension));
		}

		/// <summary>
		/// Changes the extension of the current path. If there was not extension, the extension is instead added to the path.
		/// </summary>
		/// <param name="extension">Extension to use instead of the current extension, or add if the were none.</param>
		public NodePath ChangeExtension(string extension)
		{
			return RemoveExtension().AddExtension(extension);
		}

		/// <summary>
		/// Removes extension from the current path, if it has one.
		/// </summary>
		public NodePath RemoveExtension()
		{
			if (IsRootPath)
				return this;

			return new NodePath(_internalPath.WithoutExtension());
		}

		/// <summary>
		/// Check whether this path starts with the path specified as an argument.
		/// If the other path ends with a trailing slash, it is removed for the purposes of this method.
		/// </summary>
		/// <param name="otherPath">A path to check.</param>
		public bool StartsWith(NodePath otherPath)
		{
			if (otherPath == null)
			{
				throw new ArgumentNullException(nameof(otherPath));
			}
			if (IsEmpty || otherPath.IsEmpty)
			{
				return IsEmpty && otherPath.IsEmpty;
			}
			return this.ComparerPath.StartsWith(otherPath.ComparerPath, StringComparison.OrdinalIgnoreCase);
		}

		/// <inheritdoc />
		public static bool operator ==(NodePath left, NodePath right)
		{
			return object.Equals(left, right);
		}

		/// <inheritdoc />
		public static bool operator !=(NodePath left, NodePath right)
		{
			return !object.Equals(left, right);
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return this.StringPath;
		}

		/// <summary>
		/// Defines an explicit conversion of a <see  cref="NodePath"/> to its string value.
		/// For example: string path = (string)NodePath path.
		/// </summary>
		/// <param name="path">Path to convert to a string.</param>
		public static explicit operator string(NodePath path)
		{
			return (path).StringPath;
		}

		/// <summary>
		/// Defines an implicit conversion of a <see  cref="string"/> value to its <see cref="NodePath"/> equivalent.
		/// For example: NodePath path = string path.
		/// </summary>
		/// <param name="path">Path to convert to a NodePath.</param>
		public static implicit operator NodePath(string path)
		{
			return new NodePath(path);
		}

		/// <summary>
		/// Combines a sequence of string path parts into a single path, starting with root '/' and using '/' as a seperator.
		/// Path parts should not contain any slashes.
		/// Empty node path parts are ignored.
		/// </summary>
		/// <param name="pathParts">Path parts to combine into a path.</param>
		public static NodePath Combine(params string[] pathParts)
		{
			return PathUtilities.CombinePaths(pathParts);
		}

		/// <summary>
		/// Checks whether the <see  cref="NodePath"/> is null or empty.
		/// </summary>
		/// <param name="path">Path to check.</param>
		public static bool IsNullOrEmpty(NodePath path)
		{
			if (path == null)
			{
				return true;
			}

			return path.IsEmpty;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(this.ComparerPath);
		}

		internal VirtualPath GetPathData() => _internalPath;

		private void InitNamePath(string stringPath)
		{
			if (!PathUtilities.IsValidRelativePath(stringPath))
				ThrowInvalidPathException(stringPath);

			try
			{
				_internalPath = VirtualPath.CombineParts("placeholder", new[] { PathUtilities.TrimLeadingSlash(stringPath) });
			}
			catch (NodePathException)
			{
				ThrowInvalidPathException(stringPath);
			}
		}

		private static void ThrowInvalidPathException(string path)
		{
			throw new NodePathException($"Invalid Path - {path}.");
		}

		private sealed class PathEqualityComparer : IEqualityComparer<NodePath>
		{
			public bool Equals(NodePath firstPath, NodePath secondPath)
			{
				if (ReferenceEquals(firstPath, secondPath))
				{
					return true;
				}
				if (ReferenceEquals(firstPath, null))
				{
					return false;
				}
				if (ReferenceEquals(secondPath, null))
				{
					return false;
				}
				if (firstPath.GetType() != secondPath.GetType())
				{
					return false;
				}
				return string.Equals(firstPath.ComparerPath, secondPath.ComparerPath, StringComparison.OrdinalIgnoreCase);
			}

			public int GetHashCode(NodePath obj)
			{
				return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ComparerPath);
			}
		}
	}
}
