/*
 * Parses and builds the TLS 1.3 signature_algorithms extension, a list of two-byte signature
 * scheme codes. FromExtension reads a two-byte data length, a two-byte list length and then
 * length/2 scheme values, and it rejects odd, too-short or oversized lists and any trailing bytes.
 * ToExtension computes both length prefixes from the scheme count and defers the writing to a task
 * run by TypedExtension. The struct is immutable, and IsInitialized marks a value that was
 * actually constructed.
 */
using System;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal struct SignatureAlgorithmsExtension : IEquatable<SignatureAlgorithmsExtension>
{
    public ByteSegment<SignatureScheme>
    SupportedSchemes
    {
        get
        {
            return schemes;
        }
    }

    public bool
    IsInitialized
    {
        get
        {
            return isInitialized;
        }
    }

    public const int MinSchemesLength = 2;

    /// <summary>
    /// The largest even value that fits the two-byte list length, since each scheme takes two
    /// bytes.
    /// </summary>
    public const int MaxSchemesLength = 65534;

    [ReadOnlyFieldAttribute]
    private bool isInitialized;

    [ReadOnlyFieldAttribute]
    private ByteSegment<SignatureScheme> schemes;

    public SignatureAlgorithmsExtension(ByteSegment<SignatureScheme>
        supportedSignatureAlgorithms) : this()
    {
        // Only null is refused here. The length limits are checked when parsing, not when
        // constructing.
        if (supportedSignatureAlgorithms.IsNull)
        {
            throw new ArgumentNullException("supportedSignatureAlgorithms");
        }

        schemes = supportedSignatureAlgorithms;
        isInitialized = true;
    }

    public static
    implicit operator Extension(SignatureAlgorithmsExtension
        signatureSchemeListExtension)
    {
        return signatureSchemeListExtension.ToExtension();
    }

    public static
    explicit operator SignatureAlgorithmsExtension(Extension
        extension)
    {
        return FromExtension(extension);
    }

    public static SignatureAlgorithmsExtension FromExtension(Extension
        extension)
    {
        if (extension.Type != ExtensionType.SignatureAlgorithms)
        {
            throw new InvalidCastException();
        }

        ByteSegment<byte> dataField = extension.Data;
        IBinaryReader reader = new ByteWriter(dataField);

        ushort extensionDataLength = reader.ReadUInt16();
        // Four bytes is the minimum: the two-byte list length plus one two-byte scheme.
        if (extensionDataLength < sizeof(ushort) * 2)
        {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        ushort algorithmsLength = reader.ReadUInt16();
        // A list length must hold at least one scheme and be a whole number of two-byte entries. A
        // length of 5, for example, is rejected.
        if (algorithmsLength < sizeof(ushort) || algorithmsLength > MaxSchemesLength ||
            IsUnevenNumber(algorithmsLength))
        {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        // For example, a list length of 6 yields three schemes.
        int algorithmsCount = algorithmsLength / sizeof(ushort);
        SignatureScheme[] algorithms = ReaderExtensions.ReadArray(reader, BuildAlgorithm, algorithmsCount);

        // Bytes beyond the declared list make the extension invalid.
        if (!ReaderExtensions.IsAtEnd(reader))
        {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        return new SignatureAlgorithmsExtension(algorithms);
    }

    public Extension ToExtension()
    {
        if (!IsInitialized)
        {
            TlsThrowHelper.ThrowInvalidState<SignatureAlgorithmsExtension>();
        }

        // defining packet writing task
        ByteSegment<SignatureScheme> algorithms = SupportedSchemes;
        var algorithmListLength = (ushort)(algorithms.Count * sizeof(ushort));
        var extensionDataLength = (ushort)(algorithmListLength + sizeof(ushort));

        Action<ByteWriter> task = (writer) =>
                                            {
                                                writer.WriteUInt16(extensionDataLength);
                                                writer.WriteUInt16(algorithmListLength);
                                                // Each scheme is written as its underlying two-byte
                                                // value, mirroring BuildAlgorithm on the read side.
                                                ArrayUtils.ForEach(algorithms, alg => writer.WriteUInt16((ushort)alg));
                                            };

        return new TypedExtension<SignatureAlgorithmsExtension
            >(ExtensionType.SignatureAlgorithms, this, task, extensionDataLength);
    }

    public
    bool Equals(SignatureAlgorithmsExtension
        other)
    {
        return SupportedSchemes.Equals(other.SupportedSchemes);
    }

    // We must overload the Object.Equals method.
    public override
    bool Equals(object
        obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }

        return obj is SignatureAlgorithmsExtension && Equals((SignatureAlgorithmsExtension)obj);
    }

    public override
    int GetHashCode()
    {
        return SupportedSchemes.GetHashCode();
    }

    private static bool IsUnevenNumber(ushort
        number)
    {
        return (number % 2 != 0);
    }

    private static SignatureScheme BuildAlgorithm(IBinaryReader
        reader)
    {
        // Unknown codes are kept as raw enum values and are not rejected here.
        return (SignatureScheme)reader.ReadUInt16();
    }
}
