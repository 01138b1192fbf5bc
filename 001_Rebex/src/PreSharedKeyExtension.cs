/// <summary>
/// Holds a pre-shared-key extension body as two parallel segments, identities and binders, which
/// must have the same count. It works on a raw reader and a ByteWriter rather than on an Extension.
/// Parse reads a length-prefixed identity list and then a length-prefixed binder list, and WriteTo
/// writes them back in that order. Both sizes come from each element's own GetSerializedLength.
/// </summary>
internal struct PreSharedKeyExtension : System.IEquatable<PreSharedKeyExtension> {
    /// <summary>
    /// These bounds are compared against byte lengths read from the wire, not against element
    /// counts.
    /// </summary>
    public const int MinIdentitiesCount = 7;
    public const int MaxIdentitiesCount = 65535;
    public const int MinBindersCount = 33;
    public const int MaxBindersCount = 65535;
    public const System.String LengthMismatchMessage = "Identities and binders should have same length.";

    [Rebex.Utils.ReadOnlyField]
    private ByteSegment<PskIdentity> identities;

    [Rebex.Utils.ReadOnlyField]
    private ByteSegment<PskBinder> binders;

    [Rebex.Utils.ReadOnlyField]
    private bool hasValue;
    public PreSharedKeyExtension(ByteSegment<PskIdentity> identities, ByteSegment<PskBinder> binders) {
        {
            this = default(PreSharedKeyExtension);
        }

        // A null segment makes the set invalid, and so does any identity or binder whose
        // IsInitialized is false.
        if ((identities.IsNull) || (System.Linq.Enumerable.Any<PskIdentity>(identities, IsUninitializedIdentity))) {
            throw new System.ArgumentException("identities");
        }

        if ((binders.IsNull) || (System.Linq.Enumerable.Any<PskBinder>(binders, IsUninitializedBinder))) {
            throw new System.ArgumentException("binders");
        }

        // Pairs are matched by position, so the counts must agree. Parse relies on this check,
        // since it only checks byte lengths.
        if (identities.Count != binders.Count) {
            throw new System.ArgumentException(LengthMismatchMessage);
        }

        this.identities = identities;
        this.binders = binders;

        hasValue = true;
    }

    public ByteSegment<PskIdentity> Identities {
        get {
            return identities;
        }
    }

    public ByteSegment<PskBinder> Binders {
        get {
            return binders;
        }
    }

    public bool HasValue {
        get {
            return hasValue;
        }
    }

    /// <summary>
    /// HasValue is not compared, so equality rests on the two segments alone.
    /// </summary>
    public bool Equals(PreSharedKeyExtension other) {
        return Identities.Equals(other.Identities) && Binders.Equals(other.Binders);
    }

    public override bool Equals(object obj) {
        if (((System.Object)null == obj) == true) {
            return false;
        }

        if (obj is PreSharedKeyExtension) {
            return Equals((PreSharedKeyExtension)obj);
        }

        return false;
    }

    public override int GetHashCode() {
        {
            var identityList = Identities;
            var binderList = Binders;

            unchecked {
                return (identityList.GetHashCode() * 397) ^ binderList.GetHashCode();
            }
        }
    }

    public System.Int32 GetSerializedLength() {
        EnsureHasValue();

        var identitiesSize = GetIdentitiesLength();
        var binderSize = GetBindersLength();

        // Each list has its own two-byte prefix. For example, identities totalling 20 bytes and
        // one 33-byte binder give 2 + 20 + 2 + 33 = 57.
        return 2 + identitiesSize + 2 + binderSize;
    }

    public void WriteTo(ByteWriter stream) {
        {
            if (null == stream) {
                throw new System.ArgumentNullException("stream");
            }
        }

        // This runs after the stream check, so a null stream is reported first. A default instance
        // then fails before anything is written.
        EnsureHasValue();

        WriteIdentities(stream);
        // The binders follow the identities with their own two-byte total, in the order Parse
        // reads them.
        stream.Write(GetBindersLength());

        ArrayUtils.ForEach<PskBinder>(binders, (binder) => binder.WriteTo(stream));
    }

    public static PreSharedKeyExtension Parse(IBinaryReader bigEndianDataReader) {
        {
            if (null == bigEndianDataReader) {
                throw new System.ArgumentNullException("bigEndianDataReader");
            }
        }

        // The identity list must span between MinIdentitiesCount (7) and MaxIdentitiesCount bytes,
        // so a prefix of 6 fails before any identity is read.
        var identitiesContentLength = bigEndianDataReader.ReadUInt16();

        // Sanity check
        if (identitiesContentLength < MinIdentitiesCount || identitiesContentLength > MaxIdentitiesCount) {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        var identities = ReaderExtensions.ReadExtensions<PskIdentity>(bigEndianDataReader, PskIdentity.Read, identitiesContentLength);

        // The binder bytes must total at least MinBindersCount (33), so a prefix of 32 raises
        // DecodeErrorException.
        var pskBinderEntriesSize = bigEndianDataReader.ReadUInt16();

        // Sanity check
        if (pskBinderEntriesSize < MinBindersCount || pskBinderEntriesSize > MaxBindersCount) {
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
        }

        var binders = ReaderExtensions.ReadExtensions<PskBinder>(bigEndianDataReader, PskBinder.Read, pskBinderEntriesSize);

        return new PreSharedKeyExtension(identities, binders);
    }

    /// <summary>
    /// Unlike GetSerializedLength, this does not call EnsureHasValue. It covers only the binder
    /// list and its two-byte prefix.
    /// </summary>
    public System.Int32 GetBindersSerializedLength() {
        var binderSize = GetBindersLength();
        return 2 + binderSize;
    }

    private void WriteIdentities(ByteWriter stream) {

        stream.Write(GetIdentitiesLength());

        ArrayUtils.ForEach<PskIdentity>(identities, (identity) => {

            identity.WriteTo(stream);

        });
    }

    private void EnsureHasValue() {
        if (!HasValue) {
            TlsThrowHelper.ThrowInvalidState<PreSharedKeyExtension>();
        }
    }

    private System.UInt16 GetBindersLength() {
        return (System.UInt16)System.Linq.Enumerable.Sum<PskBinder>(binders, GetBinderLength);
    }

    private System.UInt16 GetIdentitiesLength() {
        return (System.UInt16)System.Linq.Enumerable.Sum<PskIdentity>(identities, GetIdentityLength);
    }

    private static bool IsUninitializedIdentity(PskIdentity identity) {
        return identity.IsInitialized == false;
    }

    private static bool IsUninitializedBinder(PskBinder binder) {
        return binder.IsInitialized == false;
    }

    private static System.Int32 GetBinderLength(PskBinder binder) {
        return binder.GetSerializedLength();
    }

    private static System.Int32 GetIdentityLength(PskIdentity identity) {
        return identity.GetSerializedLength();
    }
}
