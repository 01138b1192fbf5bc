/// <summary>
/// Holds one certificate-extension filter as a pair of byte segments, an extension OID and its
/// values, compared by value over both. Only the two-argument constructor sets HasValue, so a
/// default instance reports false. Equality and hashing ignore that flag and look only at the two
/// segments.
/// </summary>
internal struct CertificateExtensionFilter : System.IEquatable<CertificateExtensionFilter> {

    [Rebex.Utils.ReadOnlyField]
    private bool hasValue;

    [Rebex.Utils.ReadOnlyField]
    private ByteSegment<System.Byte> oid;

    [Rebex.Utils.ReadOnlyField]
    private ByteSegment<System.Byte> values;
    public CertificateExtensionFilter(ByteSegment<System.Byte> certificateExtensionOid, ByteSegment<System.Byte> certificateExtensionValues) {
        {
            // Clears every field first, so the struct is fully assigned before either null check
            // can throw.
            this = default(CertificateExtensionFilter);
        }

        // Both segments are compared against a null byte array and rejected with
        // ArgumentNullException. Nothing here checks their length or content.
        if (certificateExtensionOid == (System.Byte[])null) {
            throw new System.ArgumentNullException("certificateExtensionOid");
        }

        if (certificateExtensionValues == (System.Byte[])null) {
            throw new System.ArgumentNullException("certificateExtensionValues");
        }

        oid = certificateExtensionOid;
        values = certificateExtensionValues;

        hasValue = true;
    }

    public bool HasValue {
        get {
            return hasValue;
        }
    }

    public ByteSegment<System.Byte> Oid {
        get {
            return oid;
        }
    }

    public ByteSegment<System.Byte> Values {
        get {
            return values;
        }
    }

    public bool Equals(CertificateExtensionFilter other) {
        return Oid.Equals(other.Oid) && Values.Equals(other.Values);
    }

    public override bool Equals(object obj) {
        if (((System.Object)null == obj) == true) {
            return false;
        }

        if (obj is CertificateExtensionFilter) {
            return Equals((CertificateExtensionFilter)obj);
        }

        return false;
    }

    public override int GetHashCode() {
        {
            var oidBytes = Oid;
            var valueBytes = Values;

            unchecked {
                // unchecked lets the multiply by 397 wrap instead of throwing in a checked build.
                // The multiply weights the OID hash differently from the value hash before the
                // XOR, so the two segments do not play the same role in the result.
                return (oidBytes.GetHashCode() * 397) ^ valueBytes.GetHashCode();
            }
        }
    }
}
