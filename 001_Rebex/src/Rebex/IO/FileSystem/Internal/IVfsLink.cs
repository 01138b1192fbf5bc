/*
 * Link node that exposes TargetNode and GetRealTargetNode, plus Try variants that return a
 * LookupResult instead of a node.
 */
using System.Collections;
using System.Collections.Generic;

namespace Rebex.IO.FileSystem.Internal
{
	internal interface IVfsLink : IVfsNode, IEnumerable<IVfsNode>, IEnumerable
	{
		IVfsNode TargetNode { get; }

		IVfsNode GetRealTargetNode();

		LookupResult TryGetTargetNode();

		LookupResult TryGetRealTargetNode();
	}
}
