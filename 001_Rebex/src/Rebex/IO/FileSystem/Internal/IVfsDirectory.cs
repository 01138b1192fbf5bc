/*
 * Directory node that lists its subdirectories and files separately, adds a child node and returns
 * it, and can create an ISimpleVfsProvider.
 */
using System.Collections;
using System.Collections.Generic;

namespace Rebex.IO.FileSystem.Internal
{
	internal interface IVfsDirectory : IVfsNode, IEnumerable<IVfsNode>, IEnumerable
	{
		IEnumerable<IVfsDirectory> GetDirectories();

		IEnumerable<IVfsFile> GetFiles();

		IVfsNode Add(IVfsNode newNode);

		ISimpleVfsProvider CreateFileSystem();
	}
}
