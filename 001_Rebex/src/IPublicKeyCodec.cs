/// <summary>
/// Converts public key info to and from an encoded byte array.
/// </summary>
internal interface IPublicKeyCodec {
    Rebex.Security.Cryptography.Pkcs.PublicKeyInfo DecodePublicKey(byte[] data);
    byte[] EncodePublicKey(Rebex.Security.Cryptography.Pkcs.PublicKeyInfo publicKey);
}
