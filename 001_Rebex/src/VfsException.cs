using System;

/// <summary>
/// The exception that is thrown when a virtual file system operation fails.
/// </summary>
internal partial class VfsException : Exception
{
	/// <summary>
	/// Gets the status code of the error.
	/// </summary>
	public StatusCode Error { get; private set; }

	/// <summary>
	/// Gets the numeric code of the error.
	/// </summary>
	public int Code { get; private set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="VfsException"/> class with the default message for the status code.
	/// </summary>
	/// <param name="error">Status code of the error.</param>
	public VfsException(StatusCode error)
		: this(error, 0, ErrorMessages.GetMessage(error), null)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="VfsException"/> class with the default message for the status code.
	/// </summary>
	/// <param name="error">Status code of the error.</param>
	/// <param name="innerException">Exception that caused this exception.</param>
	public VfsException(StatusCode error, Exception innerException)
		: this(error, 0, ErrorMessages.GetMessage(error), innerException)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="VfsException"/> class.
	/// </summary>
	/// <param name="error">Status code of the error.</param>
	/// <param name="message">The message that describes the cause of the error.</param>
	public VfsException(StatusCode error, string message)
		: this(error, 0, message, null)
	{
	}
}
