/*
 * A single node in the virtual tree, which may be a file, a directory or a link. It reports its
 * name, path, parent, type, length, attributes, times and whether it is deleted. Its Create,
 * Delete, Rename, MoveTo, CopyTo, content, attribute and time methods match the node overloads on
 * the ISimpleVfsProvider reached through FileSystemProvider. Each of them returns an IVfsNode.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rebex.IO.FileSystem.Internal
{
	internal interface IVfsNode : IEnumerable<IVfsNode>, IEnumerable
	{
		ISimpleVfsProvider FileSystemProvider { get; }

		string Protocol { get; }

		string Name { get; }

		string Extension { get; }

		VirtualPath Path { get; }

		/// <summary>
		/// A NodeType flags value; IsDirectory, IsFile and IsLink report the same kind as separate
		/// booleans.
		/// </summary>
		NodeType NodeType { get; }

		IVfsNode ParentNode { get; }

		bool IsDirectory { get; }

		bool IsRootDirectory { get; }

		bool IsFile { get; }

		bool IsLink { get; }

		long Length { get; }

		NodeAttributes Attributes { get; }

		NodeTimeInfo NodeTimeInfo { get; }

		bool IsDeleted { get; }

		/// <summary>
		/// Any settable object, like the Context on ISimpleVfsProvider.
		/// </summary>
		object Context { get; set; }

		ExtendedProperties ExtendedProperties { get; }

		IEnumerable<IVfsNode> GetChildren();

		IEnumerable<IVfsNode> GetChildren(NodeType requiredType);

		NodeContent GetContent(NodeContentParameters contentParameters);

		IVfsNode Create();

		IVfsNode Delete();

		IVfsNode Rename(string newName);

		IVfsNode MoveTo(IVfsNode newParentNode);

		IVfsNode CopyTo(IVfsNode targetNode);

		IVfsNode SetContent(NodeContent content);

		IVfsNode SetAttributes(NodeAttributes attributes);

		IVfsNode SetNodeTimeInfo(NodeTimeInfo newTimeInfo);

		bool Exists();

		IVfsNode ChangeParent(IVfsDirectory newParent);

		/// <summary>
		/// Takes a predicate over IVfsNode and returns a bool.
		/// </summary>
		bool VisitNode(Func<IVfsNode, bool> node);
	}
}
