/// <summary>
/// SSH-style algorithm name strings: ecdsa-sha2-* signature names and ecdh-sha2-* key-exchange
/// names for each curve, plus Ed25519, DSS, RSA, curve25519 and X.509 signing names. The curve
/// suffixes match the strings in CurveNames.
/// </summary>
internal static class EcdsaCurveNames {
    public const string EcdsaNistP256 = "ecdsa-sha2-nistp256";
    public const string EcdsaNistP384 = "ecdsa-sha2-nistp384";
    public const string EcdsaNistP521 = "ecdsa-sha2-nistp521";
    public const string EcdsaBrainpoolP256 = "ecdsa-sha2-brainpoolp256r1";
    public const string EcdsaBrainpoolP384 = "ecdsa-sha2-brainpoolp384r1";
    public const string EcdsaBrainpoolP512 = "ecdsa-sha2-brainpoolp512r1";
    public const string EcdsaSecp256k1 = "ecdsa-sha2-secp256k1";
    /// <summary>
    /// Each ecdh-sha2 name pairs ECDH key exchange with SHA-2 on one curve, in the same curve order
    /// as the ECDSA names above.
    /// </summary>
    public const string EcdhNistP256 = "ecdh-sha2-nistp256";
    public const string EcdhNistP384 = "ecdh-sha2-nistp384";
    public const string EcdhNistP521 = "ecdh-sha2-nistp521";
    public const string EcdhBrainpoolP256 = "ecdh-sha2-brainpoolp256r1";
    public const string EcdhBrainpoolP384 = "ecdh-sha2-brainpoolp384r1";
    public const string EcdhBrainpoolP512 = "ecdh-sha2-brainpoolp512r1";
    public const string EcdhSecp256k1 = "ecdh-sha2-secp256k1";
    public const string SshEd25519Name = "ssh-ed25519";
    public const string SshDssName = "ssh-dss";
    public const string SshRsaName = "ssh-rsa";
    public const string Curve25519Sha256Name = "curve25519-sha256";
    public const string Ed25519Sha512Name = "ed25519-sha512";
    /// <summary>
    /// Bare family names and a hyphen separator, the same pieces that appear inside the hyphenated
    /// names above.
    /// </summary>
    public const string RsaName = "rsa";
    public const string DsaName = "dsa";
    public const string DhName = "dh";
    public const string Sha2Name = "sha2";
    public const string SeparatorName = "-";
    /// <summary>
    /// Signature names for keys carried in X.509 v3 certificates rather than as bare keys.
    /// </summary>
    public const string X509SignDssName = "x509v3-sign-dss";
    public const string X509SignRsaName = "x509v3-sign-rsa";
}
