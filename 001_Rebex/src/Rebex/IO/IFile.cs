/*
 * File handle that can read, write, seek and flush, plus close and info update from IItem.
 */
namespace Rebex.IO
{
	internal interface IFile : IItem
	{
		int Read(byte[] buffer, int offset, int count);

		void Write(byte[] buffer, int offset, int count);

		long Seek(ShutdownMode origin, long offset);

		void Flush();
	}
}
