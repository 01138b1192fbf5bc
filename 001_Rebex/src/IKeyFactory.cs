/// <summary>
/// Creates asymmetric keys, either freshly or from existing private or public key info.
/// </summary>
internal interface IKeyFactory {
    IAsymmetricKey CreateKey();
    IAsymmetricKey CreateKeyFromPrivate(Rebex.Security.Cryptography.Pkcs.PrivateKeyInfo privateKey);
    IAsymmetricKey CreateKeyFromPublic(Rebex.Security.Cryptography.Pkcs.PublicKeyInfo publicKey);
}
