/// <summary>
/// Holds a list of named groups and converts it to and from the generic Extension form. Parse reads
/// an outer two-byte length, then an inner two-byte list length that must be even, then one UInt16
/// per group. ToExtension writes the same layout through a closure inside a TypedExtension.
/// Conversion to Extension is implicit, while conversion from Extension is explicit and goes
/// through Parse, which can throw.
/// </summary>
internal struct SupportedGroupsExtension : System.IEquatable<SupportedGroupsExtension> {
    public const int MinGroupsLength = 2;
    public const int MaxGroupsLength = 65535;

    [Rebex.Utils.ReadOnlyField]
    private ByteSegment<NamedGroup> groups;

    [Rebex.Utils.ReadOnlyField]
    private bool hasValue;
    public SupportedGroupsExtension(ByteSegment<NamedGroup> list) {
        {
            this = default(SupportedGroupsExtension);
        }

        // Only a null segment is refused. An empty one is accepted here, though Parse needs at
        // least one group.
        if (list.IsNull) {
            throw new System.ArgumentNullException("list");
        }

        groups = list;

        hasValue = true;
    }

    public bool HasValue {
        get {
            return hasValue;
        }
    }

    public ByteSegment<NamedGroup> Groups {
        get {
            return groups;
        }
    }

    public static implicit operator Extension(SupportedGroupsExtension namedGroupExtension) {
        return namedGroupExtension.ToExtension();
    }

    public static explicit operator SupportedGroupsExtension(Extension @extension) {
        return Parse(@extension);
    }

    public static SupportedGroupsExtension Parse(Extension extension) {
        if (extension.Type != Rebex.Net.Tls13.HandshakeProtocol.Extensions.ExtensionType.SupportedGroups) {
            throw new System.InvalidCastException();
        }

        ByteSegment<System.Byte> data = extension.Data;
        IBinaryReader reader = new ByteWriter(data);

        System.UInt16 extensionLength = reader.ReadUInt16();

        // The outer prefix must be at least 2, the size of the inner prefix that follows it.
        if (extensionLength < 2) {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        System.UInt16 groupsLength = reader.ReadUInt16();

        // Each group takes two bytes, so the inner length must be even and at least one group
        // long. A length of 5 fails here.
        if ((groupsLength < MinGroupsLength) || (groupsLength > MaxGroupsLength) || IsOdd(groupsLength)) {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        // MinGroupsLength doubles as the per-group byte size, so an inner length of 6 gives 3
        // groups.
        System.Int32 count = groupsLength / MinGroupsLength;

        NamedGroup[] namedGroups = ReaderExtensions.ReadArray<NamedGroup>(reader, ReadGroup, count);

        // Any bytes left after the counted groups make the extension invalid.
        if (ReaderExtensions.IsAtEnd(reader) == false) {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        return new SupportedGroupsExtension(namedGroups);
    }

    private static NamedGroup ReadGroup(IBinaryReader reader) {
        return (NamedGroup)reader.ReadUInt16();
    }

    private static bool IsOdd(System.UInt16 value) {
        var remainder = value % 2;
        return remainder != 0;
    }

    public Extension ToExtension() {
        if (HasValue == false) {
            TlsThrowHelper.ThrowInvalidState<SupportedGroupsExtension>();
        }

        ByteSegment<NamedGroup> namedGroups = Groups;
        // For 3 groups the inner length is 6, and the outer prefix is 8: the inner list plus its
        // own two-byte prefix.
        System.Int32 namedGroupValuesLength = namedGroups.Count * MinGroupsLength;
        System.UInt16 serializationLength = (System.UInt16)(namedGroupValuesLength + 2);

        System.Action<ByteWriter> serializeValueAction = (writer) => {

            writer.Write(serializationLength);
            writer.Write((System.UInt16)namedGroupValuesLength);

            // Each group is written as a UInt16, the same form ReadGroup reads back.
            ArrayUtils.ForEach<NamedGroup>(namedGroups, (group) => {

                writer.Write((System.UInt16)group);

            });
        };

        return new TypedExtension<SupportedGroupsExtension>(Rebex.Net.Tls13.HandshakeProtocol.Extensions.ExtensionType.SupportedGroups, this, serializeValueAction, serializationLength);
    }

    public bool Equals(SupportedGroupsExtension other) {
        return (Groups.Equals(other.Groups));
    }

    public override bool Equals(object obj) {
        if (((System.Object)null == obj) == true) {
            return false;
        }

        if (obj is SupportedGroupsExtension) {
            return Equals((SupportedGroupsExtension)obj);
        }

        return false;
    }

    public override int GetHashCode() {
        return (Groups.GetHashCode());
    }
}
