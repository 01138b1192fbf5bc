/*
 * Parses and builds the TLS 1.3 PSK key exchange modes extension, which is a list of one-byte mode
 * values. Parse reads a two-byte data length, a one-byte list count and that many mode bytes, and
 * ToExtension writes the same layout back through a deferred writer task. The struct is immutable
 * after construction, and IsInitialized separates a constructed value from
 * default(KeyExchangeModesExtension). The implicit conversions route through Parse and
 * ToExtension, so casting either way can throw.
 */
using System;
using System.Linq;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal struct KeyExchangeModesExtension : IEquatable<KeyExchangeModesExtension>
{
    public ByteSegment<PskKeyExchangeMode>
    Modes
    {
        get
        {
            return modes;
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

    [ReadOnlyFieldAttribute]
    private bool isInitialized;

    [ReadOnlyFieldAttribute]
    private ByteSegment<PskKeyExchangeMode> modes;

    /// <summary>
    /// A null segment is rejected, but an empty one is accepted and simply supports no mode.
    /// </summary>
    public KeyExchangeModesExtension(ByteSegment<PskKeyExchangeMode>
        keModes) : this()
    {
        if (keModes.IsNull)
        {
            throw new ArgumentException("keModes");
        }

        modes = keModes;
        isInitialized = true;
    }

    public bool SupportsPskDheKe()
    {
        return HasMode(PskKeyExchangeMode.PskDheKe);
    }

    public bool SupportsPskOnly()
    {
        return HasMode(PskKeyExchangeMode.PskKe);
    }

    /// <summary>
    /// Linear scan over the stored modes; a mode that appears more than once still just yields
    /// true.
    /// </summary>
    private bool HasMode(PskKeyExchangeMode
        mode)
    {
        return modes.Any(item => item.Equals(mode));
    }

    public static
    implicit operator KeyExchangeModesExtension(Extension
        extension)
    {
        return Parse(extension);
    }

    public static KeyExchangeModesExtension Parse(Extension
        extension)
    {
        // Casting any other extension type to this struct throws InvalidCastException instead of
        // misreading its bytes.
        if (extension.Type != ExtensionType.PskKeyExchangeModes)
        {
            throw new InvalidCastException();
        }

        IBinaryReader reader = new ByteWriter(extension.Data);

        // The data begins with its own two-byte length, which must cover at least the one-byte
        // mode count.
        ushort extensionDataLength = reader.ReadUInt16();
        if (extensionDataLength < sizeof(byte))
        {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        byte keModesLength = reader.ReadByte();

        // Each element is read by ReadMode, so values outside the named enum members are kept as
        // raw bytes and not rejected here.
        PskKeyExchangeMode[] keModes = ReaderExtensions.ReadArray(reader, ReadMode, keModesLength);

        // Bytes left over after the declared number of modes make the whole extension invalid.
        if (!ReaderExtensions.IsAtEnd(reader))
        {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        return new KeyExchangeModesExtension(keModes);
    }

    private static PskKeyExchangeMode ReadMode(IBinaryReader
        dataReader)
    {
        return (PskKeyExchangeMode)dataReader.ReadByte();
    }

    public static
    implicit operator Extension(KeyExchangeModesExtension
        keyShareHelloRetryRequest)
    {
        return keyShareHelloRetryRequest.ToExtension();
    }

    public Extension ToExtension()
    {
        // A default-constructed struct has no modes to write, so serializing it is treated as an
        // invalid state.
        if (!IsInitialized)
        {
            TlsThrowHelper.ThrowInvalidState<KeyExchangeModesExtension>();
        }

        // defining packet writing task
        ByteSegment<PskKeyExchangeMode> keModes = Modes;
        int keModesLength = keModes.Count;
        var modesLengthPrefix = (ushort)(keModesLength + sizeof(byte));

        Action<ByteWriter> task = (writer) =>
                                            {
                                                writer.WriteUInt16(modesLengthPrefix);
                                                writer.WriteByte((byte)keModesLength);
                                                ArrayUtils.ForEach(keModes, mode => writer.WriteByte((byte)mode));
                                            };

        return new TypedExtension<KeyExchangeModesExtension
            >(ExtensionType.PskKeyExchangeModes, this, task, modesLengthPrefix);
    }

    public
    bool Equals(KeyExchangeModesExtension
        other)
    {
        return Modes.Equals(other.Modes);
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

        return obj is KeyExchangeModesExtension && Equals((KeyExchangeModesExtension)obj);
    }

    public override
    int GetHashCode()
    {
        return Modes.GetHashCode();
    }
}
