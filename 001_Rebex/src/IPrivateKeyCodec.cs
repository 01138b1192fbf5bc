/// <summary>
/// Converts private key info to and from an encoded byte array.
/// </summary>
internal interface IPrivateKeyCodec {
    Rebex.Security.Cryptography.Pkcs.PrivateKeyInfo DecodePrivateKey(byte[] data);
    byte[] EncodePrivateKey(Rebex.Security.Cryptography.Pkcs.PrivateKeyInfo privateKey);
}
