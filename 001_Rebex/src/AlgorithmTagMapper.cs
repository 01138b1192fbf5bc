/*
 * Converts EC keys between a fixed binary blob layout and ASN.1 encodings, and maps key-type tags
 * to related tags. The writers check the key size and emit an eight-byte header: the tag with a
 * size suffix in its low byte, one size byte and three zero bytes. The X and Y coordinates follow,
 * and for private keys the scalar comes last. The readers reverse this, using IsGeneric to decide
 * whether the tag must carry a suffix from GetMagicSuffix and, for private keys, which curve
 * identifier to attach. All tag tables are built once in the static constructor and only read
 * afterwards.
 */
#pragma warning disable 109, 114, 219, 429, 162, 618

using System.Collections.Generic;
using System.Security.Cryptography;
using Rebex.Security.Cryptography;

internal static class AlgorithmTagMapper {
    /// <summary>
    /// Tags written with no size suffix; when reading, a private blob with one of these tags gets
    /// its curve identifier from GetBrainpoolCurveOid.
    /// </summary>
    private static List<ConstantTag> genericTags;
    /// <summary>
    /// Public-side tags; pairedTags maps each of them to one entry of privateTags and back.
    /// </summary>
    private static List<ConstantTag> publicTags;
    private static List<ConstantTag> privateTags;
    /// <summary>
    /// Each dictionary has keys only for Zero and the eight named tags, so the lookup methods throw
    /// KeyNotFoundException for any other tag value.
    /// </summary>
    private static Dictionary<ConstantTag, ConstantTag> firstVariants;
    private static Dictionary<ConstantTag, ConstantTag> secondVariants;
    private static Dictionary<ConstantTag, ConstantTag> genericCounterparts;
    private static Dictionary<ConstantTag, ConstantTag> pairedTags;

    static AlgorithmTagMapper() {
        List<ConstantTag> generic = new List<ConstantTag>();
        generic.Add((ConstantTag)1162036310);
        generic.Add(ConstantTag.Tag3);
        generic.Add(ConstantTag.Tag6);
        generic.Add(ConstantTag.Tag5);
        generic.Add(ConstantTag.Tag7);
        generic.Add(ConstantTag.Tag8);
        genericTags = generic;
        List<ConstantTag> publics = new List<ConstantTag>();
        publics.Add(ConstantTag.Tag7);
        publics.Add(ConstantTag.Tag1);
        publics.Add(ConstantTag.Tag4);
        publics.Add(ConstantTag.Tag3);
        publicTags = publics;
        List<ConstantTag> privates = new List<ConstantTag>();
        privates.Add(ConstantTag.Tag8);
        privates.Add(ConstantTag.Tag2);
        privates.Add(ConstantTag.Tag6);
        privates.Add(ConstantTag.Tag5);
        privateTags = privates;
        Dictionary<ConstantTag, ConstantTag> paired = new Dictionary<ConstantTag, ConstantTag>();
        paired.Add(ConstantTag.Zero, ConstantTag.Zero);
        paired.Add(ConstantTag.Tag7, ConstantTag.Tag8);
        paired.Add(ConstantTag.Tag8, ConstantTag.Tag7);
        paired.Add(ConstantTag.Tag3, ConstantTag.Tag5);
        paired.Add(ConstantTag.Tag4, ConstantTag.Tag6);
        paired.Add(ConstantTag.Tag5, ConstantTag.Tag3);
        paired.Add(ConstantTag.Tag6, ConstantTag.Tag4);
        paired.Add(ConstantTag.Tag2, ConstantTag.Tag1);
        paired.Add(ConstantTag.Tag1, ConstantTag.Tag2);
        pairedTags = paired;
        Dictionary<ConstantTag, ConstantTag> genericMap = new Dictionary<ConstantTag, ConstantTag>();
        genericMap.Add(ConstantTag.Zero, ConstantTag.Zero);
        genericMap.Add(ConstantTag.Tag7, ConstantTag.Tag7);
        genericMap.Add(ConstantTag.Tag8, ConstantTag.Tag8);
        genericMap.Add(ConstantTag.Tag3, ConstantTag.Tag7);
        genericMap.Add(ConstantTag.Tag4, ConstantTag.Tag7);
        genericMap.Add(ConstantTag.Tag5, ConstantTag.Tag8);
        genericMap.Add(ConstantTag.Tag6, ConstantTag.Tag8);
        genericMap.Add(ConstantTag.Tag2, ConstantTag.Tag2);
        genericMap.Add(ConstantTag.Tag1, ConstantTag.Tag1);
        genericCounterparts = genericMap;
        Dictionary<ConstantTag, ConstantTag> first = new Dictionary<ConstantTag, ConstantTag>();
        first.Add(ConstantTag.Zero, ConstantTag.Zero);
        first.Add(ConstantTag.Tag7, ConstantTag.Tag4);
        first.Add(ConstantTag.Tag8, ConstantTag.Tag6);
        first.Add(ConstantTag.Tag3, ConstantTag.Tag4);
        first.Add(ConstantTag.Tag4, ConstantTag.Tag4);
        first.Add(ConstantTag.Tag5, ConstantTag.Tag6);
        first.Add(ConstantTag.Tag6, ConstantTag.Tag6);
        first.Add(ConstantTag.Tag2, ConstantTag.Tag2);
        first.Add(ConstantTag.Tag1, ConstantTag.Tag1);
        firstVariants = first;
        Dictionary<ConstantTag, ConstantTag> second = new Dictionary<ConstantTag, ConstantTag>();
        second.Add(ConstantTag.Zero, ConstantTag.Zero);
        second.Add(ConstantTag.Tag7, ConstantTag.Tag3);
        second.Add(ConstantTag.Tag8, ConstantTag.Tag5);
        second.Add(ConstantTag.Tag3, ConstantTag.Tag3);
        second.Add(ConstantTag.Tag4, ConstantTag.Tag3);
        second.Add(ConstantTag.Tag5, ConstantTag.Tag5);
        second.Add(ConstantTag.Tag6, ConstantTag.Tag5);
        second.Add(ConstantTag.Tag2, ConstantTag.Tag2);
        second.Add(ConstantTag.Tag1, ConstantTag.Tag1);
        secondVariants = second;
    }
    /// <summary>
    /// Swaps a public tag for its private partner and back, e.g. Tag3 gives Tag5 and Tag5 gives
    /// Tag3; Zero maps to itself.
    /// </summary>
    public static ConstantTag GetPairedTag(this ConstantTag tag) {
        return pairedTags[tag];
    }
    /// <summary>
    /// Reduces Tag3 and Tag4 to Tag7 and Tag5 and Tag6 to Tag8, leaving Tag7, Tag8, Tag1, Tag2 and
    /// Zero unchanged.
    /// </summary>
    public static ConstantTag GetGenericTag(this ConstantTag tag) {
        return genericCounterparts[tag];
    }
    public static bool IsPublicTag(this ConstantTag tag) {
        return publicTags.Contains(tag);
    }
    public static bool IsPrivateTag(this ConstantTag tag) {
        return privateTags.Contains(tag);
    }
    /// <summary>
    /// Public-side tags other than Tag1 become Tag4 and private-side tags other than Tag2 become
    /// Tag6; Tag1, Tag2 and Zero are unchanged.
    /// </summary>
    public static ConstantTag GetFirstVariant(this ConstantTag tag) {
        return firstVariants[tag];
    }
    /// <summary>
    /// Tag7, Tag3 and Tag4 become Tag3, while Tag8, Tag5 and Tag6 become Tag5; Tag1, Tag2 and Zero
    /// are unchanged.
    /// </summary>
    public static ConstantTag GetSecondVariant(this ConstantTag tag) {
        return secondVariants[tag];
    }
    /// <summary>
    /// Decodes an ASN.1 EC private key and repacks it as header, X and Y, then the scalar; keySize
    /// must equal the scalar length, so for 32 the result is 8 + 64 + 32 = 104 bytes.
    /// </summary>
    public static byte[] ToPrivateKeyBlob(byte[] privateKey, ConstantTag tag, int keySize) {
        EcKeyEncoder encoder = new EcKeyEncoder();
        Asn1Codec.Decode(encoder, privateKey);
        byte[] privateValue = encoder.PrivateKey.Value;
        int size = privateValue.Length;
        // The suffix is computed before the size check, so a non-generic tag with a scalar length
        // other than 32, 48 or 66 throws from GetMagicSuffix first.
        byte suffix = IsGeneric(tag) ? (byte)0 : GetMagicSuffix(size, true);
        if (size != keySize) {
            throw new CryptographicException("Unsupported EC key size.");
        }
        byte[] publicPoint = encoder.PublicKey.Value;
        if (publicPoint.Length == 0) {
            throw new CryptographicException("Invalid EC public key.");
        }
        // Only the uncompressed point form is accepted, a 0x04 prefix followed by X and Y, because
        // the blob stores both coordinates without the prefix.
        if (publicPoint[0] != (byte)4) {
            throw new CryptographicException("Unsupported EC key.");
        }
        // Each coordinate must be as long as the scalar, so a 48-byte scalar needs a 97-byte
        // point.
        if (publicPoint.Length != privateValue.Length * 2 + 1) {
            throw new CryptographicException("Unexpected EC public key size.");
        }
        ByteWriter writer = new ByteWriter();
        writer.WriteInt32((int)tag | suffix);
        // The size byte and three zero bytes complete the header that the readers step over with
        // ReadByte and Skip(3).
        writer.WriteByte((byte)privateValue.Length);
        writer.WriteByte((byte)0);
        writer.WriteByte((byte)0);
        writer.WriteByte((byte)0);
        // The 0x04 prefix is dropped here and restored by the readers.
        writer.Write(publicPoint, 1, publicPoint.Length - 1);
        writer.Write(privateValue, 0, privateValue.Length);
        return writer.ToArray();
    }
    public static byte[] FromPrivateKeyBlob(byte[] blob) {
        ByteWriter reader = new ByteWriter(blob);
        int magic = reader.ReadInt32();
        // Clearing the low byte removes the size suffix, leaving the base tag to compare with Tag1
        // and Tag2.
        ConstantTag baseTag = (ConstantTag)(int)(magic & 4294967040L);
        int keySize = reader.ReadByte();
        string curveOid;
        // The generic test uses the full tag including its low byte, since generic tags are
        // written without a suffix.
        if (!IsGeneric((ConstantTag)magic)) {
            switch (baseTag) {
                case ConstantTag.Tag1:
                case ConstantTag.Tag2:
                    // The suffix is checked as private whether the base tag is Tag1 or Tag2; size
                    // 66 requires the character '6' (54).
                    if ((magic & 255) != GetMagicSuffix(keySize, true)) {
                        throw new CryptographicException("Unsupported EC private key blob.");
                    }
                    curveOid = GetNistCurveOid(keySize);
                    break;
                default:
                    throw new CryptographicException("Unsupported EC private key blob.");
            }
        } else {
            // Generic blobs take their identifier from GetBrainpoolCurveOid, which accepts sizes
            // 32, 48 and 64.
            curveOid = GetBrainpoolCurveOid(keySize);
        }
        reader.Skip(3);
        // Rebuilds the uncompressed point from 2 × keySize coordinate bytes, giving 65 bytes for
        // size 32.
        byte[] publicPoint = new byte[1 + keySize * 2];
        publicPoint[0] = (byte)4;
        reader.Read(publicPoint, 1, keySize * 2);
        byte[] privateValue = new byte[keySize];
        reader.Read(privateValue, 0, keySize);
        // Bytes left after the header, point and scalar make the blob invalid.
        if (reader.Position != reader.Length) {
            throw new CryptographicException("Unexpected EC private key blob data.");
        }
        EcKeyEncoder encoder = new EcKeyEncoder(privateValue, publicPoint, (ObjectIdentifier)curveOid);
        return Asn1Writer.Encode(encoder);
    }
    private static string GetBrainpoolCurveOid(int keySize) {
        switch (keySize) {
            case 32:
                return "1.3.36.3.3.2.8.1.1.7";
            case 48:
                return "1.3.36.3.3.2.8.1.1.11";
            case 64:
                return "1.3.36.3.3.2.8.1.1.13";
            default:
                throw new CryptographicException("Invalid EC key size.");
        }
    }
    /// <summary>
    /// Returns the standard P-256, P-384 or P-521 curve identifier for 32, 48 or 66 bytes; a
    /// 521-bit value needs 66 bytes.
    /// </summary>
    private static string GetNistCurveOid(int keySize) {
        switch (keySize) {
            case 32:
                return "1.2.840.10045.3.1.7";
            case 48:
                return "1.3.132.0.34";
            case 66:
                return "1.3.132.0.35";
            default:
                throw new CryptographicException("Invalid EC key size.");
        }
    }
    /// <summary>
    /// Builds a public blob from an uncompressed point: the same header, then the point without its
    /// first byte. If GetKeySize reports 32 for a 65-byte point, the blob is 8 + 64 = 72 bytes.
    /// </summary>
    public static byte[] ToPublicKeyBlob(byte[] publicKey, ConstantTag tag, int keySize) {
        int size = EcKeySizes.GetKeySize(publicKey);
        byte suffix = IsGeneric(tag) ? (byte)0 : GetMagicSuffix(size, false);
        if (size != keySize) {
            throw new CryptographicException("Unsupported EC key size.");
        }
        ByteWriter writer = new ByteWriter();
        writer.WriteInt32((int)tag | suffix);
        writer.WriteByte((byte)size);
        writer.WriteByte((byte)0);
        writer.WriteByte((byte)0);
        writer.WriteByte((byte)0);
        writer.Write(publicKey, 1, publicKey.Length - 1);
        return writer.ToArray();
    }
    /// <summary>
    /// Returns the bare uncompressed point, not an ASN.1 structure; no curve identifier is looked
    /// up, so a generic blob passes with any size byte.
    /// </summary>
    public static byte[] FromPublicKeyBlob(byte[] blob) {
        ByteWriter reader = new ByteWriter(blob);
        int magic = reader.ReadInt32();
        int keySize = reader.ReadByte();
        if (!IsGeneric((ConstantTag)magic)) {
            ConstantTag baseTag = (ConstantTag)(int)(magic & 4294967040L);
            switch (baseTag) {
                case ConstantTag.Tag1:
                case ConstantTag.Tag2:
                    // The suffix is checked as public here, so size 32 requires the character '1'
                    // (49).
                    if ((magic & 255) != GetMagicSuffix(keySize, false)) {
                        throw new CryptographicException("Unsupported EC public key blob.");
                    }
                    break;
                default:
                    throw new CryptographicException("Unsupported EC public key blob.");
            }
        }
        reader.Skip(3);
        byte[] publicPoint = new byte[1 + keySize * 2];
        publicPoint[0] = (byte)4;
        reader.Read(publicPoint, 1, keySize * 2);
        if (reader.Position != reader.Length) {
            throw new CryptographicException("Unexpected EC public key blob data.");
        }
        return publicPoint;
    }
    /// <summary>
    /// Reads only the first four bytes, so a blob counts as generic only when its whole tag, suffix
    /// byte included, is in genericTags.
    /// </summary>
    public static bool IsGenericBlob(byte[] blob) {
        ByteWriter reader = new ByteWriter(blob);
        int magic = reader.ReadInt32();
        return IsGeneric((ConstantTag)magic);
    }
    private static bool IsGeneric(ConstantTag tag) {
        return genericTags.Contains(tag);
    }
    /// <summary>
    /// Maps 32, 48 and 66 bytes to digits 1, 3 and 5, adds one for private keys and returns the
    /// digit as an ASCII character: for 48 bytes private that is 3 + 1 + 48 = 52, the character
    /// '4'. Other sizes throw, so 64-byte keys have no suffix.
    /// </summary>
    private static byte GetMagicSuffix(int keySize, bool isPrivate) {
        int digit;
        switch (keySize) {
            case 32:
                digit = 1;
                break;
            case 48:
                digit = 3;
                break;
            case 66:
                digit = 5;
                break;
            default:
                throw new CryptographicException("Invalid EC key size.");
        }
        if (isPrivate) {
            digit = digit + 1;
        }
        return (byte)(digit + 48);
    }
}
