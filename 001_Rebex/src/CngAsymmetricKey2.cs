/*
 * Wraps a CNG-backed ECDsaCng or ECDiffieHellmanCng object as a library key. Signing, verification
 * and key agreement check the wrapped object's type and fall back to the base class for any other
 * type. The static factories either create a new ephemeral key on one of three named curves or
 * import a PKCS#8 private key or a public key, and they always pass ownership of the new algorithm
 * object. Public keys are exported as an ECC public blob and tagged with the curve OID. Private
 * keys are exported as PKCS#8 only when the key's policy allows plaintext export. Key agreement
 * hands a new ECDH object over the same key and an imported peer key to a nested deriver.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Pkcs;

internal partial class CngAsymmetricKey2 : PermanentBinder, IKeyDeriverFactory
{
  private readonly AsymmetricKeyAlgorithmId algorithmId;
  private readonly string algorithmOid;
  /// <summary>
  /// The CNG key used for private export, provider selection and container details; when it is
  /// null, those methods defer to the base class.
  /// </summary>
  private readonly CngKey key;
  private readonly CngAlgorithm cngAlgorithm;
  /// <summary>
  /// Curve OID written into the algorithm identifier of the exported public key.
  /// </summary>
  private readonly string curveOid;
  /// <summary>
  /// Passed to imxp when a peer public key is imported for key agreement.
  /// </summary>
  private readonly int coordinateSize;

  /// <summary>
  /// Wraps a key algorithm (<see cref="T:System.Security.Cryptography.ECDsaCng" /> or <see cref="T:System.Security.Cryptography.ECDiffieHellmanCng" />) that supports CNG key representation as an internal key wrapper.
  /// </summary>
  /// <param name="algorithm">The key algorithm to be wrapped.</param>
  /// <param name="ownsAlgorithm">Indicates whether or not the key algorithm object is owned by this instance.</param>
  public static CngAsymmetricKey2 FromAsymmetricAlgorithm(AsymmetricAlgorithm algorithm, bool ownsAlgorithm)
  {
    if (algorithm is ECDsaCng)
      return new CngAsymmetricKey2((ECDsaCng) algorithm, ownsAlgorithm);
    if (algorithm is ECDiffieHellmanCng)
      return new CngAsymmetricKey2((ECDiffieHellmanCng) algorithm, ownsAlgorithm);
    // Any other algorithm, including an ECDsa that is not ECDsaCng, yields null rather than an
    // exception.
    return (CngAsymmetricKey2) null;
  }

  private static void GetAlgorithmInfo(
    string name,
    out string oid,
    out string curve,
    out int size)
  {
    AsymmetricKeyAlgorithmId index;
    int bit;
    HashingAlgorithmId hashingAlgorithmId;
    // Only the oid, curve and size outputs are kept; the same local receives two of the discarded
    // outputs.
    if (AlgorithmIdentifiers.kfya(name, out oid, out index, out curve, out bit, out size, out bit, out hashingAlgorithmId))
      return;
    // Names that kfya does not recognise throw instead of returning a default.
    throw new CryptographicException("Unsupported CNG key algorithm: '" + name + "'.");
  }

  public override AsymmetricKeyAlgorithmId Algorithm
  {
    get
    {
      return this.algorithmId;
    }
  }

  public override string Oid
  {
    get
    {
      return this.algorithmOid;
    }
  }

  public override bool IsPaddingSupported(SignVerifyParameters parameters)
  {
    int num;
    if (!(this.xpdp is ECDsa))
      num = 1;
    else
      num = 0;
    // For ECDsa, padding counts as supported only when taif equals ResultCode.Failure, the same
    // condition SignHash and VerifyHash require; other algorithms defer to the base class.
    if (num == 0)
      return parameters.taif == ResultCode.Failure;
    return base.IsPaddingSupported(parameters);
  }

  public override byte[] SignHash(byte[] hash, SignVerifyParameters parameters)
  {
    ECDsa ecDsa = this.xpdp as ECDsa;
    if (ecDsa != null)
    {
      // Any other taif value is rejected, since ECDSA signs the hash directly with no padding
      // scheme.
      if (parameters.taif != ResultCode.Failure)
        throw new CryptographicException("Padding scheme is not supported for this algorithm.");
      return ecDsa.SignHash(hash);
    }
    return base.SignHash(hash, parameters);
  }

  public override bool VerifyHash(byte[] hash, byte[] signature, SignVerifyParameters parameters)
  {
    ECDsa ecDsa = this.xpdp as ECDsa;
    if (ecDsa != null)
    {
      if (parameters.taif != ResultCode.Failure)
        throw new CryptographicException("Padding scheme is not supported for this algorithm.");
      return ecDsa.VerifyHash(hash, signature);
    }
    return base.VerifyHash(hash, signature, parameters);
  }

  public virtual KeyMaterialDeriver CreateDeriver(PublicKeyInfo otherPublicKey)
  {
    ECDiffieHellmanCng dhCng = this.xpdp as ECDiffieHellmanCng;
    // The peer's encoded public key goes through imxp with ConstantTag.Tag2 and this key's
    // coordinate size, and is imported as an ECC public blob into the same provider as this key;
    // the deriver receives both a new ECDH object over this key and the new peer key.
    if (dhCng != null)
      return (KeyMaterialDeriver) new CngAsymmetricKey2.EcdhKeyMaterialDeriver(new ECDiffieHellmanCng(dhCng.Key), CngKey.Import(AlgorithmTagMapper.imxp(otherPublicKey.ToBytes(), ConstantTag.Tag2, this.coordinateSize), CngKeyBlobFormat.EccPublicBlob, this.key.Provider));
    // ECDsa keys and all other algorithms cannot derive key material here.
    throw new CryptographicException("Not supported for this key algorithm.");
  }

  public override PublicKeyInfo GetPublicKey()
  {
    CngKey cngKey1 = (CngKey) null;
    ECDsaCng ecDsaCng = this.xpdp as ECDsaCng;
    if (ecDsaCng != null)
      cngKey1 = ecDsaCng.Key;
    ECDiffieHellmanCng hellmanCng = this.xpdp as ECDiffieHellmanCng;
    if (hellmanCng != null)
      cngKey1 = hellmanCng.Key;
    // Neither CNG type is wrapped, so the base implementation decides.
    if (cngKey1 == null)
      return base.GetPublicKey();
    byte[] inArray = cngKey1.Export(CngKeyBlobFormat.EccPublicBlob);
    // The exported blob is passed through imxq to get the public key bits, which are paired with
    // an identifier built from a fixed algorithm OID and this key's curve OID.
    byte[] publicKeyBit = AlgorithmTagMapper.imxq(inArray);
    PublicKeyInfo publicKeyInfo = new PublicKeyInfo(AlgorithmIdentifier.vcph((ObjectIdentifier) "1.2.840.10045.2.1", (ObjectIdentifier) this.curveOid), publicKeyBit);
    return publicKeyInfo;
  }

  public override PrivateKeyInfo ExportPrivateKeyInfo(bool exportable)
  {
    CngKey cngKey = this.key;
    if (cngKey != null)
    {
      // Keys whose export policy lacks AllowPlaintextExport throw here; keys built by CreateCngKey
      // always carry this flag.
      if ((cngKey.ExportPolicy & CngExportPolicies.AllowPlaintextExport) == CngExportPolicies.None)
        throw new CryptographicException("Private key is not exportable.");
      byte[] blob = cngKey.Export(CngKeyBlobFormat.Pkcs8PrivateBlob);
      PrivateKeyInfo privateKeyInfo = new PrivateKeyInfo();
      // The PKCS#8 blob is loaded with yrih and then tagged with this key's algorithm id through
      // yrhp.
      privateKeyInfo.yrih(blob, (string) null);
      privateKeyInfo.yrhp(new AsymmetricKeyAlgorithmId?(this.algorithmId));
      return privateKeyInfo;
    }
    return base.ExportPrivateKeyInfo(exportable);
  }

  public override CspParameters GetCspParameters()
  {
    CngKey cngKey = this.key;
    if (cngKey != null)
    {
      // Ephemeral keys have no name, so there is no container to describe and null is returned.
      if (cngKey.KeyName == null)
        return (CspParameters) null;
      // Machine-wide keys get UseMachineKeyStore; user keys get no flags.
      return new CspParameters()
      {
        KeyContainerName = cngKey.KeyName,
        ProviderName = cngKey.Provider.Provider,
        ProviderType = 0,
        KeyNumber = -1,
        Flags = cngKey.IsMachineKey ? CspProviderFlags.UseMachineKeyStore : CspProviderFlags.NoFlags
      };
    }
    return base.GetCspParameters();
  }

  public static CngAsymmetricKey2 CreateFromOid(AsymmetricKeyAlgorithmId algorithm, string curve)
  {
    string name;
    // Only three curve OIDs map to CNG curve names. Any other curve returns null before the
    // algorithm is checked, while a known curve with an unsupported algorithm throws. Example:
    // ECDH with 1.3.132.0.35 gives name P521 and CNG algorithm ECDH_P521.
    if (curve == "1.2.840.10045.3.1.7")
      name = "P256";
    else if (curve == "1.3.132.0.34")
      name = "P384";
    else if (curve == "1.3.132.0.35")
      name = "P521";
    else
      return (CngAsymmetricKey2) null;
    switch (algorithm)
    {
      case AsymmetricKeyAlgorithmId.ECDsa:
        CngKey key1 = CngAsymmetricKey2.CreateCngKey("ECDSA_" + name);
        ECDsaCng ecDsaCng = new ECDsaCng(key1);
        return new CngAsymmetricKey2(ecDsaCng, true);
      case AsymmetricKeyAlgorithmId.ECDH:
        CngKey key2 = CngAsymmetricKey2.CreateCngKey("ECDH_" + name);
        ECDiffieHellmanCng dhCng = new ECDiffieHellmanCng(key2);
        return new CngAsymmetricKey2(dhCng, true);
      default:
        throw new CryptographicException("Unsupported key algorithm.");
    }
  }

  private static CngKey CreateCngKey(string algorithmName)
  {
    CngKeyCreationParameters creationParameters1 = new CngKeyCreationParameters();
    // Plaintext export is enabled so that ExportPrivateKeyInfo can later export these keys as
    // PKCS#8.
    creationParameters1.ExportPolicy = new CngExportPolicies?(CngExportPolicies.AllowExport | CngExportPolicies.AllowPlaintextExport);
    CngKeyCreationParameters creationParameters2 = creationParameters1;
    // A null key name makes the key ephemeral, so GetCspParameters returns null for it.
    return CngKey.Create(new CngAlgorithm(algorithmName), (string) null, creationParameters2);
  }

  public static CngAsymmetricKey2 FromPrivateKeyInfo(AsymmetricKeyAlgorithmId algorithm, PrivateKeyInfo privateKey)
  {
    // Unsupported algorithms return null here, unlike CreateFromOid, which throws.
    switch (algorithm)
    {
      case AsymmetricKeyAlgorithmId.ECDsa:
        CngKey key1 = CngAsymmetricKey2.ImportPrivateKey(privateKey, ConstantTag.Tag1);
        ECDsaCng ecDsaCng = new ECDsaCng(key1);
        return new CngAsymmetricKey2(ecDsaCng, true);
      case AsymmetricKeyAlgorithmId.ECDH:
        CngKey key2 = CngAsymmetricKey2.ImportPrivateKey(privateKey, ConstantTag.Tag2);
        ECDiffieHellmanCng dhCng = new ECDiffieHellmanCng(key2);
        return new CngAsymmetricKey2(dhCng, true);
      default:
        return (CngAsymmetricKey2) null;
    }
  }

  public static CngAsymmetricKey2 FromPublicKeyInfo(AsymmetricKeyAlgorithmId algorithm, int size, PublicKeyInfo publicKey)
  {
    switch (algorithm)
    {
      case AsymmetricKeyAlgorithmId.ECDsa:
        CngKey key1 = CngAsymmetricKey2.ImportPublicKey(publicKey, ConstantTag.Tag1, size);
        ECDsaCng ecDsaCng = new ECDsaCng(key1);
        return new CngAsymmetricKey2(ecDsaCng, true);
      case AsymmetricKeyAlgorithmId.ECDH:
        CngKey key2 = CngAsymmetricKey2.ImportPublicKey(publicKey, ConstantTag.Tag2, size);
        ECDiffieHellmanCng dhCng = new ECDiffieHellmanCng(key2);
        return new CngAsymmetricKey2(dhCng, true);
      default:
        return (CngAsymmetricKey2) null;
    }
  }

  private static CngKey ImportPrivateKey(PrivateKeyInfo privateKey, ConstantTag tag)
  {
    byte[] blob;
    using (MemoryStream memoryStream = new MemoryStream())
    {
      // The key is serialized as raw PKCS#8 in memory so that CNG can import it as a PKCS#8
      // private blob.
      privateKey.Save((Stream) memoryStream, (string) null, PrivateKeyFormat.RawPkcs8);
      blob = memoryStream.ToArray();
    }
    return CngKey.Import(blob, CngKeyBlobFormat.Pkcs8PrivateBlob);
  }

  private static CngKey ImportPublicKey(PublicKeyInfo publicKey, ConstantTag tag, int size)
  {
    // size is passed to imxp together with the tag, and the result is imported as an ECC public
    // blob with no provider argument.
    byte[] blob = AlgorithmTagMapper.imxp(publicKey.ToBytes(), tag, size);
    return CngKey.Import(blob, CngKeyBlobFormat.EccPublicBlob);
  }

  /// <summary>
  /// Holds an ECDH object and the peer's public key, applies the derivation settings on each call
  /// and owns both objects for disposal.
  /// </summary>
  private class EcdhKeyMaterialDeriver : KeyMaterialDeriver
  {
    private readonly ECDiffieHellmanCng diffieHellman;
    private readonly CngKey otherPublicKey;

    public EcdhKeyMaterialDeriver(ECDiffieHellmanCng dh, CngKey otherPublicKey)
    {
      if (dh == null)
        throw new ArgumentNullException("dh");
      if (otherPublicKey == null)
        throw new ArgumentNullException("otherPublicKey");
      this.diffieHellman = dh;
      this.otherPublicKey = otherPublicKey;
    }

    public override byte[] DeriveKeyMaterial(KeyDerivationParameters parameters)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");
      ECDiffieHellmanCng ecDiffieHellmanCng = this.diffieHellman;
      CngAlgorithm cngAlgorithm;
      // None clears the hash algorithm; any other value uses the enum member's name as the CNG
      // algorithm name, so those names must match CNG identifiers.
      if (parameters.HashAlgorithm == KeyMaterialHashAlgorithm.None)
        cngAlgorithm = (CngAlgorithm) null;
      else
        cngAlgorithm = new CngAlgorithm(parameters.HashAlgorithm.ToString());
      ecDiffieHellmanCng.HashAlgorithm = cngAlgorithm;
      this.diffieHellman.HmacKey = parameters.HmacKey;
      string keyDerivationFunction = parameters.KeyDerivationFunction;
      // Only the exact strings HASH and HMAC are accepted; anything else throws after the hash
      // algorithm and HMAC key are already set on the shared object.
      if (keyDerivationFunction == "HASH")
        this.diffieHellman.KeyDerivationFunction = ECDiffieHellmanKeyDerivationFunction.Hash;
      else if (keyDerivationFunction == "HMAC")
        this.diffieHellman.KeyDerivationFunction = ECDiffieHellmanKeyDerivationFunction.Hmac;
      else
        throw new NotSupportedException("Key derivation function not supported.");
      // All settings live on the ECDH object, so each call overwrites what the previous call set,
      // and all of them must be in place before DeriveKeyMaterial reads them.
      this.diffieHellman.Label = parameters.cave;
      this.diffieHellman.SecretAppend = parameters.SecretAppend;
      this.diffieHellman.SecretPrepend = parameters.SecretPrepend;
      return this.diffieHellman.DeriveKeyMaterial(this.otherPublicKey);
    }

    internal override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      // On the finalizer path the managed objects are left alone.
      if (!disposing)
        return;
      // Disposing the deriver also disposes the ECDH object it was given and the imported peer
      // key.
      this.diffieHellman.Dispose();
      this.otherPublicKey.Dispose();
    }
  }
}
