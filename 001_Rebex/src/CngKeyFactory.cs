/*
 * Maps an algorithm name to a factory for CNG elliptic-curve keys and returns null whenever CNG
 * cannot serve that name, so callers can fall back. The factory keeps the algorithm, curve OID and
 * coordinate size found for the name and forwards key creation and key import to
 * CngAsymmetricKey2.
 */
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Pkcs;

internal class CngKeyFactory : IKeyFactory
{
  private readonly AsymmetricKeyAlgorithmId algorithmId;
  private readonly string curveOid;
  private readonly int coordinateSize;

  private CngKeyFactory(AsymmetricKeyAlgorithmId algorithmId, string curveOid, int coordinateSize)
  {
    this.algorithmId = algorithmId;
    this.curveOid = curveOid;
    this.coordinateSize = coordinateSize;
  }

  public static IKeyFactory Create(string algorithmName)
  {
    // When fxjc is false, no factory is offered for any name.
    if (!ArgumentValidation.fxjc)
      return (IKeyFactory) null;
    AsymmetricKeyAlgorithmId algorithmId;
    string curve;
    int keyLength;
    int size;
    if (!CngKeyFactory.TryGetAlgorithmInfo(algorithmName, out algorithmId, out curve, out keyLength, out size))
      return (IKeyFactory) null;
    switch (algorithmId)
    {
      case AsymmetricKeyAlgorithmId.ECDsa:
      case AsymmetricKeyAlgorithmId.ECDH:
        // Only the three curves that CreateFromOid can name are accepted, so CreateKey never gets
        // null for an unknown curve.
        if (curve == "1.2.840.10045.3.1.7" || curve == "1.3.132.0.34" || curve == "1.3.132.0.35")
          return (IKeyFactory) new CngKeyFactory(algorithmId, curve, size);
        return (IKeyFactory) null;
      default:
        return (IKeyFactory) null;
    }
  }

  IAsymmetricKey IKeyFactory.CreateKey()
  {
    return CngAsymmetricKey2.CreateFromOid(this.algorithmId, this.curveOid);
  }

  IAsymmetricKey IKeyFactory.CreateKeyFromPrivate(PrivateKeyInfo privateKey)
  {
    return CngAsymmetricKey2.FromPrivateKeyInfo(this.algorithmId, privateKey);
  }

  IAsymmetricKey IKeyFactory.CreateKeyFromPublic(PublicKeyInfo publicKey)
  {
    // Only public key imports need the coordinate size taken from the name lookup.
    return CngAsymmetricKey2.FromPublicKeyInfo(this.algorithmId, this.coordinateSize, publicKey);
  }

  private static bool TryGetAlgorithmInfo(
    string name,
    out AsymmetricKeyAlgorithmId algorithmId,
    out string curve,
    out int keyLength,
    out int size)
  {
    string oid;
    int bits;
    HashingAlgorithmId hashingAlgorithmId;
    // The OID, bit count and hash outputs are discarded; only the algorithm, curve, key length and
    // size reach the caller.
    return AlgorithmIdentifiers.kfya(name, out oid, out algorithmId, out curve, out keyLength, out size, out bits, out hashingAlgorithmId);
  }
}
