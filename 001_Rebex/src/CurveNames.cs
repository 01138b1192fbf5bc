/// <summary>
/// Lowercase elliptic-curve name strings for the NIST, Brainpool, SEC and 25519 families, plus
/// "none" for no curve.
/// </summary>
internal static class CurveNames {
    public const string NoneCurve = "none";
    public const string NistP256Curve = "nistp256";
    public const string NistP384Curve = "nistp384";
    public const string NistP521Curve = "nistp521";
    public const string BrainpoolP256Curve = "brainpoolp256r1";
    public const string BrainpoolP384Curve = "brainpoolp384r1";
    public const string BrainpoolP512Curve = "brainpoolp512r1";
    public const string Secp256k1Curve = "secp256k1";
    /// <summary>
    /// The names secp256r1, secp384r1 and secp521r1 are the SEC names for the same curves as
    /// nistp256, nistp384 and nistp521.
    /// </summary>
    public const string Secp256r1Curve = "secp256r1";
    public const string Secp384r1Curve = "secp384r1";
    public const string Secp521r1Curve = "secp521r1";
    public const string Curve25519Name = "curve25519";
    public const string X25519Name = "x25519";
    public const string Ed25519Name = "ed25519";
}
