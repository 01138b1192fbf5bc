/// <summary>
/// Wraps a segment of CertificateExtensionFilter values as one list that is compared by value. The
/// constructor is the only place HasValue becomes true. Equals and GetHashCode delegate entirely to
/// the Filters segment, so a default list and a constructed one are compared by their segments
/// alone.
/// </summary>
internal struct CertificateExtensionFilterList : System.IEquatable<CertificateExtensionFilterList> {
    [Rebex.Utils.ReadOnlyField]
    private readonly System.Boolean hasValue;

    [Rebex.Utils.ReadOnlyField]
    private readonly ByteSegment<CertificateExtensionFilter> filters;
    public CertificateExtensionFilterList(ByteSegment<CertificateExtensionFilter> filters) {
        {
            this = default(CertificateExtensionFilterList);
        }

        // A null segment is rejected, but an empty non-null segment is accepted.
        if (filters.IsNull) {
            throw new System.ArgumentNullException("filters");
        }

        this.filters = filters;
        hasValue = true;
    }

    public ByteSegment<CertificateExtensionFilter> Filters {
        get {
            return filters;
        }
    }

    public System.Boolean HasValue {
        get {
            return hasValue;
        }
    }

    public System.Boolean Equals(CertificateExtensionFilterList other) {
        return Filters.Equals(other.Filters);
    }

    public override System.Boolean Equals(System.Object obj) {
        if (((System.Object)null == obj) == true) {
            return false;
        }

        if (obj is CertificateExtensionFilterList) {
            return Equals((CertificateExtensionFilterList)obj);
        }

        return false;
    }

    public override System.Int32 GetHashCode() {
        return (Filters.GetHashCode());
    }
}
