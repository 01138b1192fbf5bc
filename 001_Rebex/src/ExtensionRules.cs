/*
 * Decides whether an extension type may appear in a given handshake message type. A static table
 * shared by every instance maps each message type to its permitted extension types. Message types
 * absent from the table permit no known extension. Extension values that have no name in
 * ExtensionType are accepted for any message type.
 */
using System;
using System.Collections.Generic;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;

internal class ExtensionRules
{
    /// <summary>
    /// Message types mapped to an empty list reject every known extension, which has the same
    /// effect as a missing key. HelloRetryRequest has no entry; MessageDeserializer skips the check
    /// for that type.
    /// </summary>
    static readonly Dictionary<ContentType, List<ExtensionType>> AllowedExtensions =
        new Dictionary<ContentType, List<ExtensionType>>
        {
            {
                ContentType.ClientHello, new List<ExtensionType>
                {
                    ExtensionType.ServerName, ExtensionType.MaxFragmentLength, ExtensionType.StatusRequest, ExtensionType.SupportedGroups,
                    ExtensionType.SignatureAlgorithms, ExtensionType.UseSrtp, ExtensionType.Heartbeat, ExtensionType.ApplicationLayerProtocolNegotiation,
                    ExtensionType.SignedCertificateTimestamp, ExtensionType.ClientCertificateType, ExtensionType.ServerCertificateType, ExtensionType.Padding,
                    ExtensionType.KeyShare, ExtensionType.PreSharedKey, ExtensionType.PskKeyExchangeModes, ExtensionType.EarlyData,
                    ExtensionType.Cookie, ExtensionType.SupportedVersions, ExtensionType.CertificateAuthorities, ExtensionType.PostHandshakeAuth,
                    ExtensionType.SignatureAlgorithmsCert
                }
            },
            {
                ContentType.ServerHello, new List<ExtensionType>
                {
                    ExtensionType.KeyShare, ExtensionType.PreSharedKey, ExtensionType.SupportedVersions, ExtensionType.Cookie,
                    ExtensionType.ApplicationLayerProtocolNegotiation
                }
            },
            {
                ContentType.EncryptedExtensions, new List<ExtensionType>
                {
                    ExtensionType.ServerName, ExtensionType.MaxFragmentLength, ExtensionType.SupportedGroups, ExtensionType.UseSrtp,
                    ExtensionType.Heartbeat, ExtensionType.ApplicationLayerProtocolNegotiation, ExtensionType.ClientCertificateType, ExtensionType.ServerCertificateType,
                    ExtensionType.EarlyData
                }
            },
            {
                ContentType.CertificateRequest, new List<ExtensionType>
                {
                    ExtensionType.StatusRequest, ExtensionType.SignatureAlgorithms, ExtensionType.SignedCertificateTimestamp, ExtensionType.CertificateAuthorities,
                    ExtensionType.OidFilters, ExtensionType.SignatureAlgorithmsCert
                }
            },
            {
                ContentType.Certificate, new List<ExtensionType>
                {
                    ExtensionType.StatusRequest, ExtensionType.SignedCertificateTimestamp
                }
            },
            {
                ContentType.CertificateVerify,
                new List<ExtensionType>()
            },
            {
                ContentType.Finished,
                new List<ExtensionType>()
            },
            {
                ContentType.EndOfEarlyData,
                new List<ExtensionType>()
            },
            {
                ContentType.NewSessionTicket, new List<ExtensionType>
                {
                    ExtensionType.EarlyData
                }
            },
            {
                ContentType.KeyUpdate,
                new List<ExtensionType>()
            },
        };

    /// <summary>
    /// The unknown check runs first, so an unnamed numeric extension value passes even for a
    /// message type missing from the table. For example, KeyShare is allowed in ServerHello,
    /// rejected in Finished because its list is empty, and an unnamed value is allowed in both.
    /// </summary>
    public bool IsAllowed(ContentType messageType, ExtensionType extensionType)
    {
        if (IsUnknown(extensionType))
            return true;

        List<ExtensionType> allowed;
        // A message type with no table entry rejects every named extension.
        if (!AllowedExtensions.TryGetValue(messageType, out allowed))
            return false;

        return allowed.Contains(extensionType);
    }

    static bool IsUnknown(ExtensionType extensionType)
    {
        // Enum.IsDefined is true only for values that have a declared name, so any other numeric
        // value counts as unknown.
        return !Enum.IsDefined(typeof(ExtensionType), extensionType);
    }

    /// <summary>
    /// Takes the message type from the header, so callers can pass the header they are parsing
    /// against.
    /// </summary>
    public bool IsAllowedFor(HandshakeHeader header, ExtensionType extensionType)
    {
        return IsAllowed(header.MessageType, extensionType);
    }
}
