/// <summary>
/// Creates a key material deriver bound to a given public key.
/// </summary>
internal interface IKeyDeriverFactory {
    Rebex.Security.Cryptography.KeyMaterialDeriver CreateDeriver(Rebex.Security.Cryptography.Pkcs.PublicKeyInfo publicKey);
}
