/*
 * Virtual file system provider that resolves and builds nodes through its base interfaces and adds
 * create, rename, copy, move, delete, content, attribute, length and time operations. Most
 * operations come in pairs, one overload taking an IVfsNode and one taking a VirtualPath, and
 * NodeToPath turns a node into its path. Every mutating call returns an IVfsNode rather than void.
 * Protocol and Capabilities describe the provider, and Context holds any settable object.
 */
using System;
using System.Collections.Generic;

namespace Rebex.IO.FileSystem.Internal
{
	internal interface ISimpleVfsProvider : IExtendedPropertyAccessor, IVfsNodeFactory, IDisposable, IVfsNodeResolver
	{
		string Protocol { get; }

		FlagState Capabilities { get; }

		object Context { get; set; }

		IVfsNode Create(IVfsNode parentNode, IVfsNode childNode);

		IVfsNode Create(VirtualPath parentPath, IVfsNode childNode);

		IVfsNode Rename(IVfsNode node, string newName);

		IVfsNode Rename(VirtualPath originalPath, string newName);

		/// <summary>
		/// Copy has no overload that takes paths at both ends, while Move does.
		/// </summary>
		IVfsNode Copy(IVfsNode sourceFile, IVfsNode targetNode);

		IVfsNode Copy(IVfsNode sourceFile, VirtualPath targetPath);

		IVfsNode Copy(VirtualPath sourceFile, IVfsNode targetNode);

		IVfsNode Move(IVfsNode nodeToMove, IVfsNode newParentNode);

		/// <summary>
		/// This is the only Move overload that takes a VirtualPath for both the node and the
		/// target.
		/// </summary>
		IVfsNode Move(VirtualPath nodeToMove, VirtualPath targetNodePath);

		IVfsNode Move(VirtualPath nodeToMove, IVfsNode newParentNode);

		IVfsNode Move(IVfsNode nodeToMove, VirtualPath newParentNodePath);

		IVfsNode Delete(IVfsNode nodeToDelete);

		IVfsNode Delete(VirtualPath path);

		NodeContent GetContent(VirtualPath nodePath, NodeContentParameters contentParameters);

		NodeContent GetContent(IVfsNode node, NodeContentParameters contentParameters);

		IVfsNode SetContent(VirtualPath nodePath, NodeContent newContent);

		IVfsNode SetContent(IVfsNode node, NodeContent newContent);

		IVfsNode SetNodeAttributes(IVfsNode node, NodeAttributes nodeAttributes);

		IVfsNode SetNodeAttributes(VirtualPath nodePath, NodeAttributes attributes);

		long GetNodeLength(IVfsNode node);

		long GetNodeLength(VirtualPath nodePath);

		NodeAttributes GetNodeAttributes(IVfsNode node);

		NodeAttributes GetNodeAttributes(VirtualPath nodePath);

		NodeTimeInfo GetNodeTimeInfo(IVfsNode node);

		NodeTimeInfo GetNodeTimeInfo(VirtualPath nodePath);

		IVfsNode SetNodeTimeInfo(IVfsNode node, NodeTimeInfo newTimeInfo);

		IVfsNode SetNodeTimeInfo(VirtualPath nodePath, NodeTimeInfo newTimeInfo);

		/// <summary>
		/// nodeType defaults to NodeType.All, the value with every bit set; TNode must be a
		/// reference type that implements IVfsNode.
		/// </summary>
		IEnumerable<TNode> GetChildrenForNode<TNode>(IVfsNode parentNode, NodeType nodeType = NodeType.All) where TNode : class, IVfsNode;

		IEnumerable<TNode> GetChildrenForNode<TNode>(VirtualPath parentNodePath, NodeType nodeType = NodeType.All) where TNode : class, IVfsNode;

		/// <summary>
		/// Gives the VirtualPath for a node, the bridge between the node overloads and the path
		/// overloads above.
		/// </summary>
		VirtualPath NodeToPath(IVfsNode node);
	}
}
