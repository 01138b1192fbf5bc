/// <summary>
/// Decrypts a private key from ByteWriter data with a password; encrypting a private key yields an
/// ewqb.
/// </summary>
internal interface IPrivateKeyProtector {
    Rebex.Security.Cryptography.Pkcs.PrivateKeyInfo DecryptPrivateKey(ByteWriter data, string password);
    ewqb EncryptPrivateKey(Rebex.Security.Cryptography.Pkcs.PrivateKeyInfo privateKey);
}
