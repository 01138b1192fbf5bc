/*
 * Checks DSA key blobs and DSAParameters before they are read or written, and throws
 * CryptographicException on any mismatch. ValidateBlobHeader reads the blob's leading magic value
 * and accepts either of two values for the requested kind. ValidateKeyParts and ValidateParameters
 * check which DSAParameters fields are present.
 */
using System.Security.Cryptography;

/// <summary>
/// Provides methods for working with NCRYPT_DSAKEY_BLOB and BCRYPT_DSAKEY_BLOB structures:
/// https://msdn.microsoft.com/en-us/library/windows/desktop/bb532646(v=vs.85).aspx
/// </summary>
internal static class DsaBlobValidator
{
    public const byte NoCounterMarker = 0xFF;
    public const string InvalidParametersMessage = "Invalid dsa parameters.";
    public const int SeedSize = 20; // 160 bit
    internal const int DsaPublicMagic = 0x42505344;
    internal const int DsaPublicMagicV2 = 0x32425044;
    internal const int DsaPrivateMagic = 0x56505344;
    internal const int DsaPrivateMagicV2 = 0x32565044;
    private const string PrivateBlobExpectedMessage = "Expected BCRYPT_DSAKEY_BLOB with private key.";
    private const string PublicBlobExpectedMessage = "Expected BCRYPT_DSAKEY_BLOB with public key.";

    /// <summary>
    /// A public magic with isPrivate true, or a private magic with isPrivate false, throws. The
    /// magic is read from the same reader the caller keeps using, so the caller's next read starts
    /// after it.
    /// </summary>
    public static void ValidateBlobHeader(ByteWriter reader, bool isPrivate)
    {
        var magic = reader.gpkd();

        if (isPrivate && magic != DsaPrivateMagic && magic != DsaPrivateMagicV2)
            throw new CryptographicException(PrivateBlobExpectedMessage);
        if (!isPrivate && magic != DsaPublicMagic && magic != DsaPublicMagicV2)
            throw new CryptographicException(PublicBlobExpectedMessage);
    }

    /// <summary>
    /// Only X is checked here, so the writer runs this for private keys in addition to
    /// ValidateKeyParts.
    /// </summary>
    public static void ValidateParameters(ref DSAParameters parameters)
    {
        if (parameters.X == null)
            throw new CryptographicException(InvalidParametersMessage);
    }

    public static void ValidateKeyParts(ref DSAParameters parameters, bool isPrivate)
    {
        // Because && binds tighter than ||, a null Y fails only for public keys. P, Q and G are
        // required in both cases.
        if (
            parameters.P == null ||
            parameters.Q == null ||
            parameters.G == null ||
            parameters.Y == null && !isPrivate)
            throw new CryptographicException(InvalidParametersMessage);
    }
}
