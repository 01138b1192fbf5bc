/// <summary>
/// Derives the master secret in-process from a raw secret array, returning 48 bytes of the TLS PRF,
/// and wipes that array on Dispose.
/// </summary>
internal class LegacyKeyDeriver : KeyBlockDeriver
{
    private readonly byte[] secret;
    public byte[] Secret { get { return this.secret; } }

    public LegacyKeyDeriver(byte[] secret)
    {
        this.secret = secret;
    }

    public override byte[] DeriveKeyBlock(Rebex.Net.TlsProtocol protocol, Rebex.Security.Certificates.SignatureHashAlgorithm hashAlgorithm, byte[] seed)
    {
        // Protocol values below 771 ignore the requested hash and use the MD5SHA1 split PRF.
        if ((int)protocol < 771)
            hashAlgorithm = Rebex.Security.Certificates.SignatureHashAlgorithm.MD5SHA1;
        TlsPrfDeriveBytes prf = new TlsPrfDeriveBytes(hashAlgorithm, this.secret, KeyBlockDeriver.MasterSecretLabel, seed);
        try
        {
            return prf.GetBytes(48);
        }
        finally
        {
            prf.Reset();
        }
    }

    public override void Dispose()
    {
        // Zeroes the caller's array in place; Secret exposes the same array, so it reads as zeros
        // afterward.
        System.Array.Clear(this.secret, 0, this.secret.Length);
    }
}
