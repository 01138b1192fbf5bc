/*
 * Wraps a Windows CNG (NCrypt) key handle as an AsymmetricKey for signing, RSA decryption,
 * public-key reading, private-key export, import and deletion. OpenKey and ImportPrivateKey create
 * instances; ImportPrivateKey first writes a PKCS#8 key into the software key storage provider and
 * then reopens it by container name through OpenKey. Most native calls use the same two-step
 * pattern: a first call with no buffer to learn the size, then a second call into a buffer of that
 * size. Each instance holds a key handle and a provider handle, which FreeHandles releases only
 * when ownsHandle is set and skips for a key already deleted.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Rebex.Security.Cryptography;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography.Pkcs;

[SecuritySafeCritical]
internal partial class CngAsymmetricKey : AsymmetricKey
{
    /// <summary>
    /// True only when running on Windows and the OS is Vista or newer; both checks must pass.
    /// </summary>
    public static bool IsCngAvailable
    {
        get
        {
            if (!RsaBlobHeader.IsRunningOnWindows)
            {
                return false;
            }
            return ArgumentValidation.IsWindowsVistaOrNewer;
        }
    }

    /// <summary>
    /// A ProviderType of zero marks CSP parameters as CNG here; MakeCspParameters builds them that
    /// way. When throwIfNotFound is false, any failure returns null instead of throwing.
    /// </summary>
    public static CngAsymmetricKey OpenKey(CspParameters cspParams, bool silent, bool throwIfNotFound)
    {
        if (cspParams.ProviderType != 0)
        {
            if (throwIfNotFound)
            {
                throw new CryptographicException("Not a CNG key.");
            }
            return null;
        }

        IntPtr provider;
        int error = RsaBlobHeader.NCryptOpenStorageProvider(out provider, cspParams.ProviderName, 0);
        try
        {
            if (error != ERROR_SUCCESS)
            {
                if (throwIfNotFound)
                {
                    throw new CryptographicException(String.Format("Unable to open CNG key storage provider (0x{0:X8}).", error));
                }
                return null;
            }

            int flags = 0;
            if (silent)
            {
                flags |= NCRYPT_SILENT_FLAG;
            }
            if ((cspParams.Flags & CspProviderFlags.UseMachineKeyStore) != 0)
            {
                flags |= NCRYPT_MACHINE_KEY_FLAG;
            }

            IntPtr keyHandle;
            error = RsaBlobHeader.NCryptOpenKey(provider, out keyHandle, cspParams.KeyContainerName, cspParams.KeyNumber, flags);
            if (error != ERROR_SUCCESS)
            {
                if (throwIfNotFound)
                {
                    throw new CryptographicException(String.Format("Unable to open CNG key (0x{0:X8}).", error));
                }
                return null;
            }

            // The returned instance receives the same CspParameters object through this delegate,
            // not a copy made here.
            Func<CspParameters> getParamsFunc = delegate () { return cspParams; };

            // Ownership of both handles moves to the new instance.
            IntPtr providerLocal = provider;
            // Zeroing the local stops the finally block from freeing a provider handle the new
            // instance now holds. On every earlier return or throw, the finally block frees it.
            provider = IntPtr.Zero;
            return new CngAsymmetricKey(keyHandle, providerLocal, getParamsFunc, true);
        }
        finally
        {
            if (provider != IntPtr.Zero)
            {
                Kill(provider);
            }
        }
    }

    /// <summary>
    /// RSA accepts PKCS#1, or PSS (the Partial value) only when the digest and mask-generation
    /// hashes match. DSA and ECDsa require the Failure padding value and a supported digest. The
    /// digest must then be MD5, SHA-1 or SHA-2 256/384/512, so MD5SHA1 is rejected here as well.
    /// </summary>
    public override bool CanSignHash(SignVerifyParameters algId)
    {
        switch (key)
        {
            case AsymmetricKeyAlgorithmId.RSA:
                if (algId.SignaturePaddingScheme != ResultCode.Pkcs1 &&
                    (algId.SignaturePaddingScheme != ResultCode.Partial || algId.DigestAlgorithm != algId.MaskGenerationAlgorithm))
                {
                    return false;
                }
                break;
            case AsymmetricKeyAlgorithmId.DSA:
            case AsymmetricKeyAlgorithmId.ECDsa:
                if (algId.SignaturePaddingScheme != ResultCode.Failure ||
                    algId.DigestAlgorithm == SignatureHashAlgorithm.Unsupported)
                {
                    return false;
                }
                break;
            default:
                return false;
        }

        switch (algId.DigestAlgorithm)
        {
            case SignatureHashAlgorithm.MD5:
            case SignatureHashAlgorithm.SHA1:
            case SignatureHashAlgorithm.SHA256:
            case SignatureHashAlgorithm.SHA384:
            case SignatureHashAlgorithm.SHA512:
                return true;
            default:
                return false;
        }
    }

    [SecuritySafeCritical]
    public override byte[] SignHash(byte[] hash, SignVerifyParameters algId)
    {
        CheckDisposed();
        // Before this enum value is passed to CNG, it is turned into the native algorithm name
        // through its ToString text.
        SignatureHashAlgorithm hashAlgorithmName = algId.DigestAlgorithm;
        if (hashAlgorithmName == SignatureHashAlgorithm.MD5SHA1)
        {
            throw new CryptographicException("MD5SHA1 signatures are not supported for CNG keys.");
        }

        IDisposable allocated = null;
        try
        {
            ResultCode paddingScheme = algId.SignaturePaddingScheme;

            IntPtr hKeyPaddingInfo;
            int paddingFlags;
            if (key == AsymmetricKeyAlgorithmId.RSA)
            {
                if (paddingScheme == ResultCode.Pkcs1)
                {
                    // The PKCS#1 padding info is a native block holding a pointer followed by the
                    // UTF-16, NUL-terminated hash name; the pointer targets the name stored right
                    // after it. For example, on 64-bit, SHA256 needs 8 + 14 = 22 bytes, and the
                    // pointer is base + 8.
                    byte[] name = Encoding.Unicode.GetBytes(hashAlgorithmName + "\0");
                    NativeStrings stringAlloc = new NativeStrings(IntPtr.Size + name.Length);
                    allocated = stringAlloc;
                    stringAlloc.SetIntPtrField(0, new IntPtr(stringAlloc.DangerousGetHandle().ToInt64() + IntPtr.Size));
                    stringAlloc.WriteBytes(name, 0, name.Length, IntPtr.Size);
                    hKeyPaddingInfo = stringAlloc.DangerousGetHandle();
                    paddingFlags = NCRYPT_PAD_PKCS1_FLAG;
                }
                else if (paddingScheme == ResultCode.Partial)
                {
                    if (algId.DigestAlgorithm != algId.MaskGenerationAlgorithm)
                    {
                        throw new CryptographicException("RSA/PSS with mismatched hash algorithms is not supported for this key.");
                    }
                    // PSS needs a native structure with the hash name and salt size; it is kept in
                    // allocated so the finally block frees it after both sign calls.
                    SignatureNativeInfo pssInfoAlloc = new SignatureNativeInfo(algId.DigestAlgorithm, algId.SaltSize);
                    allocated = pssInfoAlloc;
                    hKeyPaddingInfo = (IntPtr)pssInfoAlloc;
                    paddingFlags = NCRYPT_PAD_PSS_FLAG;
                }
                else
                {
                    throw new CryptographicException("Padding scheme is not supported for this algorithm.");
                }
            }
            else if (paddingScheme == ResultCode.Failure)
            {
                // DSA and ECDsa signatures take no padding info and no padding flag.
                hKeyPaddingInfo = IntPtr.Zero;
                paddingFlags = 0;
            }
            else
            {
                throw new CryptographicException("Padding scheme is not supported for this algorithm.");
            }

            int error;

            int hashSize;
            // This first call passes no output buffer and only reports the signature size into
            // hashSize.
            error = RsaBlobHeader.NCryptSignHash(keyHandle, hKeyPaddingInfo, hash, hash.Length, null, 0, out hashSize, paddingFlags);
            if (error != ERROR_SUCCESS)
            {
                throw new CryptographicException(String.Format("Unable to prepare to sign hash using CNG key (0x{0:X8}).", error));
            }

            byte[] signature = new byte[hashSize];
            error = RsaBlobHeader.NCryptSignHash(keyHandle, hKeyPaddingInfo, hash, hash.Length, signature, hashSize, out hashSize, paddingFlags);
            if (error != ERROR_SUCCESS)
            {
                throw new CryptographicException(String.Format("Unable to sign hash using CNG key (0x{0:X8}).", error));
            }

            // The second call may report a smaller size than the first, so the result is trimmed
            // to the bytes actually written.
            signature = ByteArrayHelper.Extract(signature, 0, hashSize);

            return signature;
        }
        finally
        {
            if (allocated != null)
            {
                allocated.Dispose();
            }
        }
    }

    /// <summary>
    /// Only RSA keys qualify, and only when the digest and mask-generation hashes are equal. The
    /// padding scheme is not checked here; DecryptValue rejects anything other than OAEP and
    /// PKCS#1.
    /// </summary>
    public override bool CanUseEncryption(EncryptionParameters encAlg)
    {
        if (key != AsymmetricKeyAlgorithmId.RSA)
        {
            return false;
        }

        if (encAlg.DigestAlgorithm != encAlg.MaskGenerationAlgorithm)
        {
            return false;
        }

        return true;
    }

    [SecuritySafeCritical]
    public override byte[] DecryptValue(byte[] data, EncryptionParameters encAlg)
    {
        CheckDisposed();
        if (key != AsymmetricKeyAlgorithmId.RSA)
        {
            throw new CryptographicException("Decryption is only supported with RSA algorithm.");
        }

        IDisposable allocated = null;
        try
        {
            IntPtr hPaddingInfo;
            int dwFlags;
            switch (encAlg.EncryptionPaddingScheme)
            {
                case ListMode.Oaep:
                    if (encAlg.DigestAlgorithm != encAlg.MaskGenerationAlgorithm)
                    {
                        throw new CryptographicException("RSA/OAEP with mismatched hash algorithms is not supported for this key.");
                    }
                    // The OAEP padding info carries the hash name and the optional label; it must
                    // stay alive through both decrypt calls and is disposed in the finally block.
                    HashNativeInfo oaepHandle = new HashNativeInfo(encAlg.MaskGenerationAlgorithm, encAlg.Label);
                    allocated = oaepHandle;
                    hPaddingInfo = (IntPtr)oaepHandle;
                    dwFlags = NCRYPT_PAD_OAEP_FLAG;
                    break;
                case ListMode.Pkcs1:
                    // PKCS#1 v1.5 decryption needs no padding info, only the flag.
                    hPaddingInfo = IntPtr.Zero;
                    dwFlags = NCRYPT_PAD_PKCS1_FLAG;
                    break;
                default:
                    throw new CryptographicException("Padding scheme is not supported for this algorithm.");
            }

            int error;
            int length;
            // This sizing call returns in length the largest plaintext the output may need; a
            // negative value is treated as failure.
            error = RsaBlobHeader.NCryptDecrypt(keyHandle, data, data.Length, hPaddingInfo, null, 0, out length, dwFlags);
            if (error != ERROR_SUCCESS || length < 0)
            {
                throw new CryptographicException(String.Format("Unable to decrypt value using CNG key (0x{0:X8}).", error));
            }

            byte[] buffer = new byte[length];
            error = RsaBlobHeader.NCryptDecrypt(keyHandle, data, data.Length, hPaddingInfo, buffer, length, out length, dwFlags);
            if (error != ERROR_SUCCESS)
            {
                throw new CryptographicException(String.Format("Unable to decrypt value using CNG key (0x{0:X8}).", error));
            }

            // The real plaintext is usually shorter than the buffer size from the sizing call, so
            // it is cut to the length the second call reports.
            return ByteArrayHelper.Extract(buffer, 0, length);
        }
        finally
        {
            if (allocated != null)
            {
                allocated.Dispose();
            }
        }
    }

    /// <summary>
    /// Native NCrypt status and flag values. PKCS1 and ALLOW_PLAINTEXT_EXPORT share the value 2 but
    /// apply to different parameters: padding flags versus the export-policy property.
    /// </summary>
    const int ERROR_SUCCESS = 0;
    const int NCRYPT_PAD_PKCS1_FLAG = 0x00000002;
    const int NCRYPT_PAD_OAEP_FLAG = 0x00000004;
    const int NCRYPT_PAD_PSS_FLAG = 0x00000008;
    const int NCRYPT_MACHINE_KEY_FLAG = 0x00000020;
    const int NCRYPT_SILENT_FLAG = 0x00000040;
    const int NCRYPT_DO_NOT_FINALIZE_FLAG = 0x00000400;
    const int NCRYPT_ALLOW_EXPORT_FLAG = 0x00000001;
    const int NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG = 0x00000002;

    /// <summary>
    /// On success CNG frees the key handle itself, so isKill is set to stop FreeHandles from
    /// freeing it again. When deletion fails and throwOnError is false, the method returns without
    /// disposing the instance.
    /// </summary>
    public void DeleteKey(bool silent, bool throwOnError)
    {
        CheckDisposed();
        int flags = silent ? NCRYPT_SILENT_FLAG : 0;
        int error = RsaBlobHeader.NCryptDeleteKey(keyHandle, flags);
        if (error != ERROR_SUCCESS)
        {
            if (throwOnError)
            {
                throw new CryptographicException(String.Format("Unable to delete CNG key (0x{0:X8}).", error));
            }
            return;
        }
        else
        {
            isKill = true;
        }
        Dispose();
    }

    /// <summary>
    /// Opens silently and without throwing. The using block accepts a null result and disposes any
    /// key it did open.
    /// </summary>
    public static bool Exists(CspParameters cspParams)
    {
        using (CngAsymmetricKey cngKey = OpenKey(cspParams, true, false))
        {
            return cngKey != null;
        }
    }

    /// <summary>
    /// Reads the public key in CNG's own blob layout: the ECC blob for elliptic keys, the generic
    /// public blob otherwise. A matching SSH algorithm codec then decodes it. The key size comes
    /// from the Length property, read as a 4-byte little-endian integer.
    /// </summary>
    public PublicKeyInfo GetPublicKeyInfo()
    {
        CheckDisposed();
        String blobType = IsElliptic ? "ECCPUBLICBLOB" : "PUBLICBLOB";
        byte[] blob = GetKeyBlob(true, blobType);
        KeyAlgorithmInfo kp = new KeyAlgorithmInfo();
        kp.AlgorithmId = key;
        kp.KeySizeInBits = BitConverter.ToInt32(GetProperty("Length"), 0);
        AuxParseAlgId(blob, kp);

        SshAlgorithm algorithm = SshAlgorithm.FromTraits(kp);
        if (algorithm == null || !algorithm.KeyDetails.IsPublicKeyParser)
        {
            throw new CryptographicException(String.Format(msgCouldNotFindParserFor, kp));
        }
        IKeyCodec codec = algorithm.KeyDetails.Encoder;
        return codec.DecodePublicKey(blob);
    }

    /// <summary>
    /// Only elliptic keys get a curve name. When the blob needs a named curve, the CNG curve name
    /// property is read in lower case; otherwise the name is built from the key size, so 384 bits
    /// gives nistp384.
    /// </summary>
    private void AuxParseAlgId(byte[] blob, KeyAlgorithmInfo kp)
    {
        if (!IsElliptic)
        {
            return;
        }
        if (AlgorithmTagMapper.RequiresCurveName(blob))
        {
            kp.Curve = GetPropertyString("ECCCurveName").ToLower();
            return;
        }
        kp.Curve = ECDsaOid + kp.KeySizeInBits;
    }

    bool IsElliptic
    {
        get
        {
            return (key == AsymmetricKeyAlgorithmId.ECDsa || key == AsymmetricKeyAlgorithmId.ECDH);
        }
    }

    /// <summary>
    /// RSA keys on Vista, when legacy export is not disabled, use the full RSA private blob path.
    /// Every other case asks CNG for a PKCS#8 blob and decodes it directly.
    /// </summary>
    [SecuritySafeCritical]
    public override PrivateKeyInfo ExportPrivateKeyInfo(bool exportable)
    {
        CheckDisposed();
        if (key == AsymmetricKeyAlgorithmId.RSA &&
            ArgumentValidation.IsWindowsVista &&
            !ArgumentValidation.IsLegacyExportDisabled)
        {
            return AuxFullPrivateKey(exportable);
        }

        byte[] blob = GetKeyBlob(exportable, "PKCS8_PRIVATEKEY");
        PrivateKeyInfo pki = new PrivateKeyInfo();
        pki.Decode(blob, null);
        return pki;
    }

    /// <summary>
    /// Decodes the full private blob to RSA parameters and clears D. An RSAManaged instance then
    /// imports them and exports the full private parameter set, which becomes the returned key.
    /// This path throws when only FIPS algorithms are allowed.
    /// </summary>
    private PrivateKeyInfo AuxFullPrivateKey(Boolean exportable)
    {
        byte[] fullBlob = GetKeyBlob(exportable, "RSAFULLPRIVATEBLOB");
        IKeyCodec codec = KeyCodecs.RsaCodec;
        PrivateKeyInfo pki = codec.DecodePrivateKey(fullBlob);
        RSAParameters par = pki.GetRSAParameters();
        par.D = null;
        if (CryptoHelper.UseFipsAlgorithmsOnly)
        {
            throw new CryptographicException("Unable to export RSA CNG private key on Windows Vista in FIPS-only mode.");
        }
        RSAManaged rsaManaged = new RSAManaged();
        rsaManaged.ImportParameters(par);
        RSAParameters parFull = rsaManaged.ExportParameters(true);
        return new PrivateKeyInfo(parFull);
    }

    [SecuritySafeCritical]
    protected override void ReleaseHandles()
    {
        FreeHandles();
    }

    /// <summary>
    /// The key is first stored under the container name in the parameters; the returned instance
    /// then comes from reopening that container silently, so a failure to find it throws.
    /// </summary>
    internal static CngAsymmetricKey ImportPrivateKey(PrivateKeyInfo privateKey, PrivateKeyImportParameters parameters)
    {
        if (privateKey == null)
        {
            throw new ArgumentNullException("privateKey");
        }

        ImportIntoStorage(privateKey, parameters);

        CspParameters cspParams = MakeCspParameters(parameters);

        return OpenKey(cspParams, true, true);
    }

    /// <summary>
    /// Does nothing for instances that do not own their handles. A handle that is zero was never
    /// opened, so it is skipped.
    /// </summary>
    private void FreeHandles()
    {
        if (!ownsHandle)
        {
            return;
        }
        if (keyHandle != IntPtr.Zero && !isKill)
        {
            RsaBlobHeader.NCryptFreeObject(keyHandle);
        }
        if (providerHandle != IntPtr.Zero)
        {
            RsaBlobHeader.NCryptFreeObject(providerHandle);
        }
    }

    private static void ImportIntoStorage(PrivateKeyInfo privateKey, PrivateKeyImportParameters parameters)
    {
        IntPtr keyHandle = IntPtr.Zero;
        IntPtr providerHandle = IntPtr.Zero;

        // The outer finally frees the temporary key and provider handles on success and on
        // failure. Kill checks the result, so a failed free can throw from here.
        try
        {
            string keyContainerName = parameters.KeyContainerName;
            byte[] privateKeyBlob = GetRawKey(privateKey);

            NativeBuffer[] parameterArray = new NativeBuffer[1];
            // The container name goes to CNG as a PKCS key-name buffer, so the imported key is
            // persisted under that name.
            parameterArray[0] = new NativeBuffer(BCryptNative.BufferType.PkcsKeyName, keyContainerName);

            NativeBufferArray cngParameters = new NativeBufferArray(parameterArray);
            try
            {
                providerHandle = GetProvider();
                BCryptNative.NCryptBufferDesc hCngParams = cngParameters.BuildArray();

                // DO_NOT_FINALIZE keeps the key open for changes, so the export policy can still
                // be set; the key is finalized only after that.
                uint flags = NCRYPT_DO_NOT_FINALIZE_FLAG | NCRYPT_SILENT_FLAG | parameters.GetCngFlags();
                int error = RsaBlobHeader.NCryptImportKey(providerHandle, IntPtr.Zero, "PKCS8_PRIVATEKEY", ref hCngParams, out keyHandle, privateKeyBlob, privateKeyBlob.Length, flags);
                RsaBlobHeader.VerifyResult(error);
            }
            finally
            {
                if (cngParameters != null)
                {
                    ((IDisposable)cngParameters).Dispose();
                }
            }

            // Order matters: CNG accepts the export policy only before finalization, and
            // finalizing makes the key usable and persisted.
            SetExportPolicy(keyHandle);
            FinalizeKey(keyHandle);
        }
        finally
        {
            if (keyHandle != IntPtr.Zero)
            {
                Kill(keyHandle);
            }
            if (providerHandle != IntPtr.Zero)
            {
                Kill(providerHandle);
            }
        }
    }

    /// <summary>
    /// Frees any NCrypt handle and throws through VerifyResult when the free fails.
    /// </summary>
    private static void Kill(IntPtr handle)
    {
        int error = RsaBlobHeader.NCryptFreeObject(handle);
        RsaBlobHeader.VerifyResult(error);
    }

    /// <summary>
    /// Imports always target the Microsoft software key storage provider, the same provider
    /// MakeCspParameters names for reopening.
    /// </summary>
    private static IntPtr GetProvider()
    {
        IntPtr providerHandle;
        int error = RsaBlobHeader.NCryptOpenStorageProvider(out providerHandle, "Microsoft Software Key Storage Provider", 0);
        RsaBlobHeader.VerifyResult(error);

        return providerHandle;
    }

    private static CspParameters MakeCspParameters(PrivateKeyImportParameters parameters)
    {
        // ProviderType zero is the CNG marker that OpenKey checks for; KeyNumber zero is passed to
        // NCryptOpenKey as its key-spec argument.
        CspParameters cspParams = new CspParameters(0, "Microsoft Software Key Storage Provider", parameters.KeyContainerName);

        if (parameters.MachineStore)
        {
            cspParams.Flags |= CspProviderFlags.UseMachineKeyStore;
        }

        cspParams.KeyNumber = 0;

        return cspParams;
    }

    private static void FinalizeKey(IntPtr keyHandle)
    {
        int error = RsaBlobHeader.NCryptFinalizeKey(keyHandle, 0);
        RsaBlobHeader.VerifyResult(error);
    }

    /// <summary>
    /// Allows both export and plaintext export: 1 | 2 = 3, stored as a 4-byte little-endian
    /// integer.
    /// </summary>
    private static void SetExportPolicy(IntPtr keyHandle)
    {
        int exportPolicy = NCRYPT_ALLOW_EXPORT_FLAG | NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG;

        byte[] policyBytes = BitConverter.GetBytes(exportPolicy);
        int error = RsaBlobHeader.NCryptSetProperty(keyHandle, "Export Policy", policyBytes, policyBytes.Length, 0);
        RsaBlobHeader.VerifyResult(error);
    }

    /// <summary>
    /// Serializes the key to PKCS#8 without a password, the blob type that NCryptImportKey is
    /// given.
    /// </summary>
    private static byte[] GetRawKey(PrivateKeyInfo privateKey)
    {
        MemoryStream stream = new MemoryStream();
        privateKey.Save(stream, null, PrivateKeyFormat.Pkcs8);
        return stream.ToArray();
    }

    /// <summary>
    /// Same two-call pattern as signing: size first, then data, trimmed to the size the second call
    /// reports.
    /// </summary>
    private byte[] GetProperty(String name)
    {
        CheckDisposed();
        int propSize = -1;
        int error = RsaBlobHeader.NCryptGetProperty(keyHandle, name, null, 0, out propSize, 0);
        if (error != ERROR_SUCCESS || propSize < 0)
        {
            throw new CryptographicException(String.Format("Unable to get CNG key property (0x{0:X8}).", error));
        }

        byte[] buffer = new byte[propSize];
        error = RsaBlobHeader.NCryptGetProperty(keyHandle, name, buffer, propSize, out propSize, 0);
        if (error != ERROR_SUCCESS)
        {
            throw new CryptographicException(String.Format("Unable to get CNG key property (0x{0:X8}).", error));
        }
        return ByteArrayHelper.Extract(buffer, 0, propSize);
    }

    private String GetPropertyString(String name)
    {
        byte[] prop = GetProperty(name);
        // CNG string properties are UTF-16 and include a terminating NUL, which is trimmed away.
        return Encoding.Unicode.GetString(prop).TrimEnd('\0');
    }

    private byte[] GetKeyBlob(bool includePrivate, String blobType)
    {
        // This local shadows the class constant: the silent flag is sent only when private
        // material is exported, and public blobs get no flags.
        int NCRYPT_SILENT_FLAG = includePrivate ? 0x00000040 : 0;

        // determine blob size

        int propSize = -1;
        int error;
        // The sizing call has no output buffer; a negative size counts as failure.
        error = RsaBlobHeader.NCryptExportKey(keyHandle, IntPtr.Zero, blobType, IntPtr.Zero, null, 0, out propSize, NCRYPT_SILENT_FLAG);
        if (error != ERROR_SUCCESS || propSize < 0)
        {
            throw new CryptographicException(String.Format("Unable to export CNG key (0x{0:X8}).", error));
        }

        byte[] blob = new byte[propSize];
        error = RsaBlobHeader.NCryptExportKey(keyHandle, IntPtr.Zero, blobType, IntPtr.Zero, blob, propSize, out propSize, NCRYPT_SILENT_FLAG);
        if (error != ERROR_SUCCESS)
        {
            throw new CryptographicException(String.Format("Unable to export CNG key (0x{0:X8}).", error));
        }

        return blob;
    }

    /// <summary>
    /// The key's algorithm, which picks padding rules, blob types and whether curve handling
    /// applies.
    /// </summary>
    readonly AsymmetricKeyAlgorithmId key;
    readonly IntPtr keyHandle;
    /// <summary>
    /// When false, FreeHandles leaves both handles open.
    /// </summary>
    readonly bool ownsHandle;
    readonly IntPtr providerHandle;
    /// <summary>
    /// Set after a successful DeleteKey, when CNG has already freed the key handle.
    /// </summary>
    bool isKill;

    const String msgCouldNotFindParserFor = "Could not find parser for the: {0}";
    /// <summary>
    /// Prefix joined with the key size in bits to form a curve name when the blob does not require
    /// one from CNG.
    /// </summary>
    const String ECDsaOid = "nistp";
}
