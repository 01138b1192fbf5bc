/*
 * Looks up nodes by VirtualPath, one at a time or in batches, either untyped or narrowed to a
 * TNode; it also checks existence by path or by node and returns the root directory.
 */
using System.Collections.Generic;

namespace Rebex.IO.FileSystem.Internal
{
	internal interface IVfsNodeResolver
	{
		IEnumerable<IVfsNode> GetNodes(IEnumerable<VirtualPath> nodePaths);

		IEnumerable<TNode> GetNodes<TNode>(IEnumerable<VirtualPath> nodePaths) where TNode : class, IVfsNode;

		IVfsNode GetNode(VirtualPath nodePath);

		TNode GetNode<TNode>(VirtualPath nodePath) where TNode : class, IVfsNode;

		bool Exists(VirtualPath nodePath);

		bool Exists(IVfsNode node);

		IVfsDirectory GetRootDirectory();
	}
}
