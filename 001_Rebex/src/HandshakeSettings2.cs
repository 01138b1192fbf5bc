/// <summary>
/// Holds validated handshake settings: the endpoint role, the timeouts and the permitted protocol
/// versions, exposed through read-only properties. The constructor rejects null timeouts, the
/// default enum value for the role, and any version list that lacks Tls13.
/// </summary>
internal class HandshakeSettings2
{
    private HandshakeTimeouts timeouts;
    private System.Collections.Generic.IEnumerable<ProtocolVersion> allowedVersions;
    private VerificationMode endPointRole;
    private static System.Func<ProtocolVersion, bool> isTls13Predicate;

    public HandshakeSettings2(VerificationMode endPointRole, HandshakeTimeouts timeouts, System.Collections.Generic.IEnumerable<ProtocolVersion> allowedVersions)
    {
        if (timeouts == null)
        {
            throw new System.ArgumentNullException(paramName: nameof(timeouts));
        }

        // The zero value of VerificationMode is treated as "not chosen" and refused.
        if (endPointRole == default(VerificationMode))
        {
            throw new System.ArgumentException(nameof(endPointRole));
        }

        System.Collections.Generic.IEnumerable<ProtocolVersion> versions = allowedVersions;
        if (isTls13Predicate is null)
        {
            isTls13Predicate = new System.Func<ProtocolVersion, bool>(IsTls13);
        }

        // Any stops at the first Tls13 entry; a null allowedVersions makes Enumerable.Any throw
        // ArgumentNullException. For example, {Tls12} is rejected, while {Tls12, Tls13} passes.
        if (!System.Linq.Enumerable.Any(versions, isTls13Predicate))
        {
            throw new System.ArgumentException(nameof(allowedVersions));
        }

        EndPointRole = endPointRole;
        Timeouts = timeouts;
        // The caller's sequence is stored as given, not copied, so a lazy sequence is enumerated
        // again each time AllowedVersions is read.
        AllowedVersions = allowedVersions;
    }

    public HandshakeTimeouts Timeouts
    {
        get => timeouts;
        private set => timeouts = value;
    }

    public System.Collections.Generic.IEnumerable<ProtocolVersion> AllowedVersions
    {
        get => allowedVersions;
        private set => allowedVersions = value;
    }

    public VerificationMode EndPointRole
    {
        get => endPointRole;
        private set => endPointRole = value;
    }

    private static bool IsTls13(ProtocolVersion version) => version == ProtocolVersion.Tls13;
}
