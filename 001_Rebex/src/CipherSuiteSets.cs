/*
 * Fixed groups of TLS cipher suites, kept as TlsCipherSuite constants. Each group is the bitwise
 * OR of its members' values, so a suite is tested against a group with a bitwise AND. The groups
 * overlap: every GcmSuites member is also in AesSuites and ModernSuites, every EcdsaSuites member
 * is in EcdheSuites, and every TripleDesSuites member is in Sha1Suites. Each group lists its
 * members in full rather than being built from other groups, so a new suite has to be added to
 * every group it belongs to. The DH_anon suites appear in none of RsaSuites, DssSuites or
 * EcdsaSuites, so a test that uses only those key-type groups never selects an anonymous suite.
 */
using Rebex.Net;

/// <summary>
/// Named groups of cipher suites.
/// </summary>
internal static class CipherSuiteSets
{
    /// <summary>
    /// Unlike the named groups, this one is a numeric literal cast to TlsCipherSuite, so its
    /// members show only when its bits are compared with the enum's members.
    /// </summary>
    public const TlsCipherSuite ReservedSuites = (TlsCipherSuite)72057594037927936L;

    /// <summary>
    /// Suites with SHA-2 based CBC or GCM protection.
    /// </summary>
    public const TlsCipherSuite ModernSuites =
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_CBC_SHA384 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 |
        TlsCipherSuite.RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.RSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.DHE_RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.DHE_RSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.DHE_DSS_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.DHE_DSS_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_GCM_SHA384;

    /// <summary>
    /// Suites that are considered insecure.
    /// </summary>
    public const TlsCipherSuite InsecureSuites =
        TlsCipherSuite.RSA_EXPORT_WITH_RC4_40_MD5 |
        TlsCipherSuite.RSA_WITH_RC4_128_MD5 |
        TlsCipherSuite.RSA_WITH_RC4_128_SHA |
        TlsCipherSuite.RSA_EXPORT_WITH_RC2_CBC_40_MD5 |
        TlsCipherSuite.RSA_EXPORT_WITH_DES40_CBC_SHA |
        TlsCipherSuite.RSA_WITH_DES_CBC_SHA |
        TlsCipherSuite.RSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.RSA_EXPORT1024_WITH_DES_CBC_SHA |
        TlsCipherSuite.RSA_EXPORT1024_WITH_RC4_56_SHA |
        TlsCipherSuite.DH_anon_WITH_RC4_128_MD5 |
        TlsCipherSuite.DH_anon_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.DH_anon_WITH_DES_CBC_SHA;

    /// <summary>
    /// Suites using RSA keys.
    /// </summary>
    public const TlsCipherSuite RsaSuites =
        TlsCipherSuite.RSA_EXPORT_WITH_RC4_40_MD5 |
        TlsCipherSuite.RSA_WITH_RC4_128_MD5 |
        TlsCipherSuite.RSA_WITH_RC4_128_SHA |
        TlsCipherSuite.RSA_EXPORT_WITH_RC2_CBC_40_MD5 |
        TlsCipherSuite.RSA_EXPORT_WITH_DES40_CBC_SHA |
        TlsCipherSuite.RSA_WITH_DES_CBC_SHA |
        TlsCipherSuite.RSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.RSA_EXPORT1024_WITH_DES_CBC_SHA |
        TlsCipherSuite.RSA_EXPORT1024_WITH_RC4_56_SHA |
        TlsCipherSuite.RSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.RSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.DHE_RSA_EXPORT_WITH_DES40_CBC_SHA |
        TlsCipherSuite.DHE_RSA_WITH_DES_CBC_SHA |
        TlsCipherSuite.DHE_RSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.DHE_RSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.DHE_RSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.RSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.RSA_WITH_AES_256_CBC_SHA256 |
        TlsCipherSuite.DHE_RSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.DHE_RSA_WITH_AES_256_CBC_SHA256 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_CBC_SHA384 |
        TlsCipherSuite.ECDHE_RSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_RC4_128_SHA |
        TlsCipherSuite.RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.RSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.DHE_RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.DHE_RSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_GCM_SHA384;

    /// <summary>
    /// Suites using DSS keys.
    /// </summary>
    public const TlsCipherSuite DssSuites =
        TlsCipherSuite.DHE_DSS_EXPORT_WITH_DES40_CBC_SHA |
        TlsCipherSuite.DHE_DSS_WITH_DES_CBC_SHA |
        TlsCipherSuite.DHE_DSS_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.DHE_DSS_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.DHE_DSS_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.DHE_DSS_EXPORT1024_WITH_DES_CBC_SHA |
        TlsCipherSuite.DHE_DSS_EXPORT1024_WITH_RC4_56_SHA |
        TlsCipherSuite.DHE_DSS_WITH_RC4_128_SHA |
        TlsCipherSuite.DHE_DSS_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.DHE_DSS_WITH_AES_256_CBC_SHA256 |
        TlsCipherSuite.DHE_DSS_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.DHE_DSS_WITH_AES_256_GCM_SHA384;

    /// <summary>
    /// Also a cast literal with no summary. The bits it sets are found only by comparing them with
    /// the TlsCipherSuite members.
    /// </summary>
    public const TlsCipherSuite ExtendedSuites = (TlsCipherSuite)8349937592958973952L;

    /// <summary>
    /// Suites using ECDSA keys.
    /// </summary>
    public const TlsCipherSuite EcdsaSuites =
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_RC4_128_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_GCM_SHA384;

    /// <summary>
    /// Suites using elliptic curve Diffie-Hellman key exchange.
    /// </summary>
    public const TlsCipherSuite EcdheSuites =
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_CBC_SHA384 |
        TlsCipherSuite.ECDHE_RSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_RC4_128_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_RC4_128_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_GCM_SHA384;

    /// <summary>
    /// Suites using triple DES.
    /// </summary>
    public const TlsCipherSuite TripleDesSuites =
        TlsCipherSuite.RSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.DHE_DSS_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.DHE_RSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.DH_anon_WITH_3DES_EDE_CBC_SHA;

    /// <summary>
    /// Suites using AES.
    /// </summary>
    public const TlsCipherSuite AesSuites =
        TlsCipherSuite.RSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.RSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.DHE_DSS_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.DHE_DSS_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.DHE_RSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.DHE_RSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.RSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.RSA_WITH_AES_256_CBC_SHA256 |
        TlsCipherSuite.DHE_DSS_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.DHE_RSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.DHE_DSS_WITH_AES_256_CBC_SHA256 |
        TlsCipherSuite.DHE_RSA_WITH_AES_256_CBC_SHA256 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_CBC_SHA384 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 |
        TlsCipherSuite.RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.RSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.DHE_RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.DHE_RSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.DHE_DSS_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.DHE_DSS_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.DH_anon_WITH_AES_256_CBC_SHA256 |
        TlsCipherSuite.DH_anon_WITH_AES_128_CBC_SHA256 |
        TlsCipherSuite.DH_anon_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.DH_anon_WITH_AES_256_CBC_SHA;

    /// <summary>
    /// Suites using AES in GCM mode.
    /// </summary>
    public const TlsCipherSuite GcmSuites =
        TlsCipherSuite.RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.RSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.DHE_RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.DHE_RSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.DHE_DSS_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.DHE_DSS_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_GCM_SHA256 |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_GCM_SHA384;

    /// <summary>
    /// Export grade suites.
    /// </summary>
    public const TlsCipherSuite ExportSuites =
        TlsCipherSuite.RSA_EXPORT_WITH_RC4_40_MD5 |
        TlsCipherSuite.RSA_EXPORT_WITH_RC2_CBC_40_MD5 |
        TlsCipherSuite.RSA_EXPORT_WITH_DES40_CBC_SHA |
        TlsCipherSuite.RSA_EXPORT1024_WITH_DES_CBC_SHA |
        TlsCipherSuite.RSA_EXPORT1024_WITH_RC4_56_SHA |
        TlsCipherSuite.DHE_DSS_EXPORT_WITH_DES40_CBC_SHA |
        TlsCipherSuite.DHE_DSS_EXPORT1024_WITH_DES_CBC_SHA |
        TlsCipherSuite.DHE_DSS_EXPORT1024_WITH_RC4_56_SHA |
        TlsCipherSuite.DHE_RSA_EXPORT_WITH_DES40_CBC_SHA;

    /// <summary>
    /// Suites using a SHA-1 based MAC.
    /// </summary>
    public const TlsCipherSuite Sha1Suites =
        TlsCipherSuite.RSA_WITH_RC4_128_SHA |
        TlsCipherSuite.RSA_EXPORT_WITH_DES40_CBC_SHA |
        TlsCipherSuite.RSA_WITH_DES_CBC_SHA |
        TlsCipherSuite.RSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.RSA_EXPORT1024_WITH_DES_CBC_SHA |
        TlsCipherSuite.RSA_EXPORT1024_WITH_RC4_56_SHA |
        TlsCipherSuite.RSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.RSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.DHE_DSS_EXPORT_WITH_DES40_CBC_SHA |
        TlsCipherSuite.DHE_DSS_WITH_DES_CBC_SHA |
        TlsCipherSuite.DHE_DSS_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.DHE_DSS_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.DHE_DSS_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.DHE_DSS_EXPORT1024_WITH_DES_CBC_SHA |
        TlsCipherSuite.DHE_DSS_EXPORT1024_WITH_RC4_56_SHA |
        TlsCipherSuite.DHE_DSS_WITH_RC4_128_SHA |
        TlsCipherSuite.DHE_RSA_EXPORT_WITH_DES40_CBC_SHA |
        TlsCipherSuite.DHE_RSA_WITH_DES_CBC_SHA |
        TlsCipherSuite.DHE_RSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.DHE_RSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.DHE_RSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.ECDHE_RSA_WITH_RC4_128_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_AES_256_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.ECDHE_ECDSA_WITH_RC4_128_SHA |
        TlsCipherSuite.DH_anon_WITH_3DES_EDE_CBC_SHA |
        TlsCipherSuite.DH_anon_WITH_DES_CBC_SHA |
        TlsCipherSuite.DH_anon_WITH_AES_128_CBC_SHA |
        TlsCipherSuite.DH_anon_WITH_AES_256_CBC_SHA;
}
