/*
 * Wraps any stream in a VfsFileStream tied to vfsNode and content, after null checks; a stream
 * that already is a VfsFileStream is returned as is, and both arguments are then ignored.
 */
using System;
using System.IO;
using Rebex.IO.FileSystem;
using Rebex.IO.FileSystem.Internal;

internal static class NodeStreamExtensions
{
  public static Stream ToVfsStream(this Stream originalStream, IVfsNode vfsNode, NodeContent content)
  {
    if (originalStream == null)
      throw new ArgumentNullException(nameof (originalStream));
    if (vfsNode == null)
      throw new ArgumentNullException(nameof (vfsNode));
    if (!(originalStream is VfsFileStream _stream))
      _stream = new VfsFileStream(originalStream, content, vfsNode);
    return (Stream) _stream;
  }
}
