/// <summary>
/// Common base for derivers that turn a seed into a master secret under the "master secret" label;
/// Dispose releases their key material.
/// </summary>
internal abstract class KeyBlockDeriver : System.IDisposable
{
    protected const string MasterSecretLabel = "master secret";
    public abstract byte[] DeriveKeyBlock(Rebex.Net.TlsProtocol protocol, Rebex.Security.Certificates.SignatureHashAlgorithm hashAlgorithm, byte[] seed);
    public abstract void Dispose();
    protected KeyBlockDeriver() { }
}
