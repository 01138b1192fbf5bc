using System;

internal partial class Tls13Exception
{
	/// <summary>
	/// Creates the exception with the alert that is (or would be) sent to the peer; the alert also
	/// sets the TLS exception's alert details.
	/// </summary>
	public Tls13Exception(string message, Exception innerException, Maybe<TlsAlert> registry)
		: base(message, innerException)
	{
		Details = registry ?? Maybe<TlsAlert>.None;
		AlertDetails = Details.Match(ToAlert, NoAlert);
	}
}
