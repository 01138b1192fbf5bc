using System;

/// <summary>
/// This is internal factory class that is used when the type of the extension is unknown.
/// </summary>
internal struct UnknownExtensionFactory
{
	#region Constants

	private const string exceptionMessage = "Could not create typed unknown extension {0}.";
	#endregion

	/// <summary>
	/// Typed unknown extensions cannot be created; this method always throws.
	/// </summary>
	public static UnknownExtensionFactory CreateUnknown(Extension extension)
	{
		throw new InvalidOperationException(exceptionMessage);
	}
}
