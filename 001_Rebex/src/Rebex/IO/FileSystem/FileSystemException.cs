/*
 * Base of the exceptions thrown by the virtual file system provider and its settings.
 */
namespace Rebex.IO.FileSystem
{
	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public class FileSystemException : Exception
	{
		public FileSystemException()
		{
		}

		public FileSystemException(string message)
			: base(message)
		{
		}

		public FileSystemException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected FileSystemException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
