/// <summary>
/// Answers whether moving from a current state to a next one is allowed, for CertificateProfile
/// pairs or for IMessageTree pairs.
/// </summary>
internal interface HandshakeStateStore
{
	bool IsAllowed(CertificateProfile current, CertificateProfile next);

	bool IsAllowed(IMessageTree current, IMessageTree next);
}
