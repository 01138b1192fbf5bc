/// <summary>
/// Alert descriptions.
/// </summary>
internal enum MessageKind : byte
{
    /// <summary>
    /// The numbers are the TLS alert description codes, so renumbering a member would change what
    /// is sent or recognized on the wire.
    /// </summary>
    Unknown = 0,
    UnexpectedMessage = 10,
    BadRecordMac = 20,
    RecordOverflow = 22,
    HandshakeFailure = 40,
    BadCertificate = 42,
    UnsupportedCertificate = 43,
    CertificateRevoked = 44,
    CertificateExpired = 45,
    CertificateUnknown = 46,
    IllegalParameter = 47,
    UnknownCa = 48,
    AccessDenied = 49,
    DecodeError = 50,
    DecryptError = 51,
    ProtocolVersion = 70,
    InsufficientSecurity = 71,
    InternalError = 80,
    InappropriateFallback = 86,
    UserCanceled = 90,
    MissingExtension = 109,
    UnsupportedExtension = 110,
    UnrecognizedName = 112,
    BadCertificateStatusResponse = 113,
    UnknownPskIdentity = 115,
    CertificateRequired = 116,
    NoApplicationProtocol = 120,
}

internal enum StatusCode2 : byte
{
    /// <summary>
    /// Warning=1 and Fatal=2 match the TLS alert levels; None=0 is the default value.
    /// </summary>
    None = 0,
    Warning = 1,
    Fatal = 2,
}

internal enum ValueKind : int
{
    None = 0,
    Primary = 1,
    Secondary = 2,
}

internal enum CertificateCheckResult : int
{
    /// <summary>
    /// Unknown=0 is the default, so a result that was never assigned reads as Unknown rather than
    /// Valid.
    /// </summary>
    Unknown = 0,
    Valid = 1,
    Invalid = 2,
    Skipped = 3,
}

internal enum KeyKind : int
{
    /// <summary>
    /// Early, Handshake, Application and Resumption follow the order of the TLS 1.3 key stages;
    /// None=0 means no stage.
    /// </summary>
    None = 0,
    Early = 1,
    Handshake = 2,
    Application = 3,
    Resumption = 4,
}

internal enum WriteMode : int
{
    Default = 0,
    Partial = 1,
    Complete = 2,
}

internal enum VerificationMode : int
{
    /// <summary>
    /// None=0 is the default; Client and Server choose which side's role applies.
    /// </summary>
    None = 0,
    Client = 1,
    Server = 2,
}
