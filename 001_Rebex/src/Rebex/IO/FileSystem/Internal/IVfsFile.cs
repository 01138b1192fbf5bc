/*
 * File node of the virtual tree: a node that holds content rather than children.
 */
using System.Collections;
using System.Collections.Generic;

namespace Rebex.IO.FileSystem.Internal
{
	internal interface IVfsFile : IVfsNode, IEnumerable<IVfsNode>, IEnumerable
	{
	}
}
