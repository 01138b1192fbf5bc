/// <summary>
/// Models a key-share extension body that holds only one selected named group. Parse turns a
/// generic Extension into this struct, and ToExtension goes the other way through a TypedExtension
/// whose closure writes the bytes later. The implicit operators just call those two methods. On the
/// wire the body is a two-byte length prefix that must equal SelectedGroupLength, followed by the
/// two-byte group.
/// </summary>
internal struct KeyShareHelloRetryRequestExtension : System.IEquatable<KeyShareHelloRetryRequestExtension> {
    public const int SelectedGroupLength = 2;

    [Rebex.Utils.ReadOnlyField]
    private bool hasValue;

    [Rebex.Utils.ReadOnlyField]
    private NamedGroup selectedGroup;
    public KeyShareHelloRetryRequestExtension(NamedGroup group) {
        {
            this = default(KeyShareHelloRetryRequestExtension);
        }

        // Parse also ends here, so a group read from the wire goes through the same
        // TlsValueHelper.ValidateNamedGroup check as one built in code.
        TlsValueHelper.ValidateNamedGroup(group);
        selectedGroup = group;

        hasValue = true;
    }

    public bool HasValue {
        get {
            return hasValue;
        }
    }

    public NamedGroup SelectedGroup {
        get {
            return selectedGroup;
        }
    }

    public static implicit operator KeyShareHelloRetryRequestExtension(Extension @extension) {
        return Parse(@extension);
    }

    public static KeyShareHelloRetryRequestExtension Parse(Extension extension) {
        if (extension.Type != Rebex.Net.Tls13.HandshakeProtocol.Extensions.ExtensionType.KeyShare) {
            throw new System.InvalidCastException();
        }

        IBinaryReader reader = new ByteWriter(extension.Data);

        System.UInt16 length;

        // The body must be exactly four bytes: a prefix of 2, the size of one group, then the
        // group itself. Any other prefix, or bytes left after the group, raises
        // DecodeErrorException.
        if ((length = reader.ReadUInt16()) != SelectedGroupLength) {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        NamedGroup group = (NamedGroup)reader.ReadUInt16();

        if (!ReaderExtensions.IsAtEnd(reader)) {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        return new KeyShareHelloRetryRequestExtension(group);
    }

    public static implicit operator Extension(KeyShareHelloRetryRequestExtension keyShareHelloRetryRequestExtension) {
        return keyShareHelloRetryRequestExtension.ToExtension();
    }

    public Extension ToExtension() {
        // A default instance has no group to write, so it is refused before any closure is built.
        if (!HasValue) {
            TlsThrowHelper.ThrowInvalidState<KeyShareHelloRetryRequestExtension>();
        }

        NamedGroup group = SelectedGroup;
        System.UInt16 length = SelectedGroupLength;

        // Writes the layout Parse expects: the prefix 2, then the group as a UInt16.
        System.Action<ByteWriter> serializeValueAction = (writer) => {
            writer.Write(length);
            writer.Write((System.UInt16)group);
        };

        return new TypedExtension<KeyShareHelloRetryRequestExtension>(Rebex.Net.Tls13.HandshakeProtocol.Extensions.ExtensionType.KeyShare, this, serializeValueAction, length);
    }

    public bool Equals(KeyShareHelloRetryRequestExtension other) {
        return (SelectedGroup == other.SelectedGroup);
    }

    public override bool Equals(object obj) {
        if (((System.Object)null == obj) == true) {
            return false;
        }

        if (obj is KeyShareHelloRetryRequestExtension) {
            return Equals((KeyShareHelloRetryRequestExtension)obj);
        }

        return false;
    }

    public override int GetHashCode() {
        return ((System.UInt16)SelectedGroup);
    }
}
