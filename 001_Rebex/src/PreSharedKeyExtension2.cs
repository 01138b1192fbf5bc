/*
 * Holds the TLS 1.3 pre_shared_key extension in one of two forms. The client form wraps the
 * offered identities and binders (a PreSharedKeyExtension), and the selection form holds only the
 * two-byte index a server chose. FromExtension picks the form from the extension's context:
 * ClientHello data is parsed as offered PSKs, and any other context as a selected index.
 * ToExtension writes whichever form the instance holds, tagging it with the matching ClientHello
 * or ServerHello context.
 */
using System;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal struct PreSharedKeyExtension2 : IEquatable<PreSharedKeyExtension2>
{
    public PreSharedKeyExtension
    OfferedPsks
    {
        get
        {
            return offeredPsks;
        }
    }

    public ushort SelectedIndex
    {
        get
        {
            return selectedIndex;
        }
    }

    public bool IsInitialized
    {
        get
        {
            return isInitialized;
        }
    }

    public bool IsClientForm
    {
        get
        {
            return isClientForm;
        }
    }

    public
    bool IsSelectionOnly
    {
        get
        {
            return isSelectionOnly;
        }
    }

    public bool IsServerSide
    {
        get
        {
            return isServerSide;
        }
    }

    /// <summary>
    /// Each constructor sets exactly one form: the PreSharedKeyExtension constructors set
    /// isClientForm, and the ushort constructor sets isSelectionOnly.
    /// </summary>
    [ReadOnlyFieldAttribute]
    private bool isInitialized;

    [ReadOnlyFieldAttribute]
    private PreSharedKeyExtension offeredPsks;

    [ReadOnlyFieldAttribute]
    private bool isServerSide;

    [ReadOnlyFieldAttribute]
    private ushort selectedIndex;

    [ReadOnlyFieldAttribute]
    private bool isClientForm;

    [ReadOnlyFieldAttribute]
    private bool isSelectionOnly;

    /// <summary>
    /// The check argument is stored only as IsServerSide. No other member of this struct reads it,
    /// and it takes no part in equality.
    /// </summary>
    internal PreSharedKeyExtension2(PreSharedKeyExtension
        psk, bool
        check) : this()
    {
        if (!psk.HasValue)
        {
            throw new
            ArgumentException("offeredPsks");
        }

        offeredPsks = psk; isServerSide = check;
        isInitialized = true;
        isClientForm = true;
        isSelectionOnly = false;
    }

    internal PreSharedKeyExtension2(PreSharedKeyExtension
        psk) : this(psk, false)
    {
    }

    /// <summary>
    /// Builds the selection form. offeredPsks stays at its default, so OfferedPsks must not be used
    /// on this form.
    /// </summary>
    public PreSharedKeyExtension2(ushort
        key) : this()
    {
        selectedIndex = key; isInitialized = true;
        isClientForm = false;
        isSelectionOnly = true;
    }

    /// <summary>
    /// Adds four bytes to the body size. The body is the offered PSKs' own serialized length for
    /// the client form, or the two-byte index for the selection form, so the selection form always
    /// gives 6.
    /// </summary>
    public int GetSerializedLength()
    {
        return 4 + (IsClientForm ? OfferedPsks.GetSerializedLength() : 2);
    }

    /// <summary>
    /// Despite the name, this returns the binders' serialized length from the offered PSKs, and 0
    /// for the selection form.
    /// </summary>
    public int GetIdentitiesLength()
    {
        if (!IsClientForm)
        {
            return 0;
        }

        return OfferedPsks.GetBindersSerializedLength();
    }

    public
    bool Equals(PreSharedKeyExtension2
        other)
    {
        // Only the index and the offered PSKs are compared. The form flags and IsServerSide are
        // ignored.
        if (SelectedIndex != other.SelectedIndex)
        {
            return false;
        }

        return OfferedPsks.Equals(other.OfferedPsks);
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

        return obj is PreSharedKeyExtension2 && Equals((PreSharedKeyExtension2)obj);
    }

    public override
    int GetHashCode()
    {
        unchecked
        {
            // The multiply by 397 and the XOR mix both fields. unchecked stops the multiply from
            // throwing on overflow in a checked build.
            return (OfferedPsks.GetHashCode() * 397) ^ SelectedIndex.GetHashCode();
        }
    }

    public static
    implicit operator Extension(PreSharedKeyExtension2
        presharedKeyExtension)
    {
        return presharedKeyExtension.ToExtension();
    }

    public static
    explicit operator PreSharedKeyExtension2(Extension
        extension)
    {
        return FromExtension(extension);
    }

    public Extension ToExtension()
    {
        if (!IsInitialized)
        {
            TlsThrowHelper.ThrowInvalidState<PreSharedKeyExtension2>();
        }

        if (IsClientForm)
        {
            return CreateOfferedPsksExtension();
        }

        return CreateSelectedIndexExtension();
    }

    public static PreSharedKeyExtension2 FromExtension(Extension
        extension)
    {
        if (extension.Type != ExtensionType.PreSharedKey)
        {
            throw new InvalidCastException();
        }

        // The data is read through IBinaryReader starting at its own two-byte length prefix. At
        // least two bytes, the size of the shortest (selection) form, must be declared.
        IBinaryReader reader = new ByteWriter(extension.Data);

        ushort extensionDataLength = reader.ReadUInt16();
        if (extensionDataLength < sizeof(ushort))
        {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        // The form is chosen by context, not by content. Only ClientHello carries the offered
        // list, so anything else is read as the server's chosen index.
        if (extension.Context != ContentType.ClientHello)
        {
            return ParseSelectedIndex(reader);
        }

        return ParseOfferedPsks(reader);
    }

    Extension CreateSelectedIndexExtension()
    {
        // defining packet writing task
        var key = selectedIndex;

        Action<ByteWriter> task = (writer) =>
                                            {
                                                writer.WriteUInt16(2);
                                                writer.WriteUInt16(key);
                                            };

        return new TypedExtension<PreSharedKeyExtension2
            >(ExtensionType.PreSharedKey, this, task, ContentType.ServerHello, sizeof(ushort));
    }

    Extension CreateOfferedPsksExtension()
    {
        var identities = offeredPsks;

        // Computed once and used both as the written length prefix and as the size passed to
        // TypedExtension, so the two always agree.
        ushort serializedLength = (ushort)identities.GetSerializedLength();

        // defining packet writing task
        Action<ByteWriter> task = (writer) =>
                                            {
                                                writer.WriteUInt16(serializedLength);
                                                identities.WriteTo(writer);
                                            };

        return new TypedExtension<PreSharedKeyExtension2
            >(ExtensionType.PreSharedKey, this, task, ContentType.ClientHello, serializedLength);
    }

    private static PreSharedKeyExtension2 ParseSelectedIndex(IBinaryReader
        dataReader)
    {
        ushort key = dataReader.ReadUInt16();

        // The selected index must be the only content. Any extra bytes reject the extension.
        if (!ReaderExtensions.IsAtEnd(dataReader))
        {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        return new PreSharedKeyExtension2(key);
    }

    private static PreSharedKeyExtension2 ParseOfferedPsks(IBinaryReader
        dataReader)
    {
        var identities = PreSharedKeyExtension.Parse(dataReader);

        if (!ReaderExtensions.IsAtEnd(dataReader))
        {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        // Parsed client data goes through the one-argument constructor, so IsServerSide is false
        // on the result.
        return new PreSharedKeyExtension2(identities);
    }
}
