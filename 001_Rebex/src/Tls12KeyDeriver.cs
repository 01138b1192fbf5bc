/// <summary>
/// Derives the master secret through a Rebex KeyMaterialDeriver rather than from a raw secret
/// array. This class only describes the TLS_PRF call and owns the deriver, disposing it on Dispose.
/// </summary>
internal class Tls12KeyDeriver : KeyBlockDeriver
{
    private readonly Rebex.Security.Cryptography.KeyMaterialDeriver deriver;

    public Tls12KeyDeriver(Rebex.Security.Cryptography.KeyMaterialDeriver deriver)
    {
        this.deriver = deriver;
    }

    public override byte[] DeriveKeyBlock(Rebex.Net.TlsProtocol protocol, Rebex.Security.Certificates.SignatureHashAlgorithm hashAlgorithm, byte[] seed)
    {
        Rebex.Security.Cryptography.KeyDerivationParameters derivationParameters = new Rebex.Security.Cryptography.KeyDerivationParameters();
        derivationParameters.KeyDerivationFunction = "TLS_PRF";
        // cavg receives the protocol number, cavf the seed and cave the ASCII label bytes.
        derivationParameters.cavg = (int)protocol;
        derivationParameters.cavf = seed;
        derivationParameters.cave = Rebex.EncodingTools.ASCII.GetBytes(KeyBlockDeriver.MasterSecretLabel);
        // A hash is set only for protocol values of 771 and above; below that no explicit hash is
        // passed to the deriver.
        if ((int)protocol >= 771)
            derivationParameters.HashAlgorithm = AlgorithmIdentifiers.kfyj(hashAlgorithm.ToString());
        return this.deriver.DeriveKeyMaterial(derivationParameters);
    }

    public override void Dispose()
    {
        this.deriver.Dispose();
    }
}
