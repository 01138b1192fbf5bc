/*
 * Path-based file system operations: open a directory with a mask, or a file with mode and access
 * flags; create, delete, copy and rename items; read and set item info as NodeUpdate values; and
 * build a PathSyntax.
 */
namespace Rebex.IO
{
	internal interface ISimpleFileSystem
	{
		IDirectory OpenDirectory(string path, string mask);

		IFile OpenFile(string path, ChannelKind openMode, ReadFlags accessMode);

		void CreateDirectory(string path);

		void DeleteDirectory(string path);

		void DeleteFile(string path);

		NodeUpdate GetItemInfo(string path);

		void SetItemInfo(string path, NodeUpdate info);

		void Copy(string sourcePath, string targetPath);

		void Rename(string sourcePath, string targetPath);

		PathSyntax CreateFilesystemInfo();
	}
}
