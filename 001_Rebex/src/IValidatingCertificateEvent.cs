using Rebex.Net;

/// <summary>
/// The owner of a server certificate validation event: its settings, whether a handler is attached,
/// and raising the event.
/// </summary>
internal interface IValidatingCertificateEvent
{
	SslSettings Settings { get; }

	bool HasValidatingCertificate { get; }

	void CallValidatingCertificateEvent(SslCertificateValidationEventArgs e);
}
