/// <summary>
/// Creates the record protection streams of both directions for the TLS 1.3 cipher suites it
/// supports (see <see cref="AeadCipherRegistry"/>).
/// </summary>
internal interface HashProvider : IRsaSessionSource, IEcdsaSessionSource, ICbcSessionSource, IGcmSessionSource, ISessionSource, System.IDisposable
{
}
