using System;

internal partial class VfsException
{
	/// <summary>
	/// Initializes a new instance of the <see cref="VfsException"/> class.
	/// </summary>
	/// <param name="error">Status code of the error.</param>
	/// <param name="code">Numeric code of the error.</param>
	/// <param name="message">The message that describes the cause of the error.</param>
	/// <param name="innerException">Exception that caused this exception.</param>
	public VfsException(StatusCode error, int code, string message, Exception innerException)
		: base(message, innerException)
	{
		Error = error;
		Code = code;
	}
}
