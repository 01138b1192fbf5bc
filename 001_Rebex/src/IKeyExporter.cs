/// <summary>
/// Exports a key as CSP parameters, public key info or private key info.
/// </summary>
internal interface IKeyExporter {
    System.Security.Cryptography.CspParameters ToCspParameters();
    Rebex.Security.Cryptography.Pkcs.PublicKeyInfo GetPublicKey();
    Rebex.Security.Cryptography.Pkcs.PrivateKeyInfo GetPrivateKey(bool exportable);
}
