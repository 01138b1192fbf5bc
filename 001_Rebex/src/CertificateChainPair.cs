using Rebex.Security.Certificates;

/// <summary>
/// This container maintains a pair of optional certificate chains
/// </summary>
internal class CertificateChainPair
{
	public CertificateChainPair(Maybe<CertificateChain> primaryChain, Maybe<CertificateChain> secondaryChain)
	{
		PrimaryChain = primaryChain ?? Maybe<CertificateChain>.None;
		SecondaryChain = secondaryChain ?? Maybe<CertificateChain>.None;
	}

	public Maybe<CertificateChain> PrimaryChain { get; private set; }

	public Maybe<CertificateChain> SecondaryChain { get; private set; }
}
