namespace Rebex.IO.FileSystem
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// The exception that is thrown when a node path is not valid.
	/// </summary>
	[Serializable]
	public class NodePathException : FileSystemException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NodePathException"/> class.
		/// </summary>
		public NodePathException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NodePathException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the cause of the error.</param>
		public NodePathException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NodePathException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the cause of the error.</param>
		/// <param name="innerException">Exception that caused this exception.</param>
		public NodePathException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NodePathException"/> class.
		/// </summary>
		/// <param name="info">Deserialization info.</param>
		/// <param name="context">Stream context for deserialization.</param>
		protected NodePathException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
