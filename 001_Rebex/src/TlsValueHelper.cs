/*
 * Translates TLS protocol values into three kinds of output. The first is checks that throw
 * IllegalParameterException for values outside a fixed whitelist. The second is readable names and
 * descriptions for logging. The third is a TlsCipher summary built from a suite, a group and a
 * version. Every member is static, and the two fields are constants, so the methods hold no shared
 * state and need no call order. The name methods have no throwing branch of their own: for values
 * they do not list, they fall back to "Unknown" or to a hex rendering made by the private
 * FormatHex overloads. ToAlertDescription turns a certificate acceptance result into the alert
 * kind that reports the rejection.
 */
using System;
using Rebex.Net;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Security.Certificates;

internal static class TlsValueHelper
{
    /// <summary>
    /// Key-exchange value that GetKeyExchangeAlgorithm returns for every ffdhe group; it is made by
    /// casting an integer to the enum rather than by naming a member.
    /// </summary>
    private const TlsKeyExchangeAlgorithm FiniteFieldDheExchange = (TlsKeyExchangeAlgorithm)8;

    /// <summary>
    /// Acceptance value made by an integer cast; ToAlertDescription reports it as
    /// UnsupportedCertificate, the same alert the named Unsupported member gets. It is used as a
    /// case label beside the named members, so the compiler requires its value to differ from all
    /// of theirs.
    /// </summary>
    private const TlsCertificateAcceptance UnsupportedAcceptanceCode = (TlsCertificateAcceptance)(-3);

    /// <summary>
    /// Formats with the default width, which the switch below handles in its default branch: at
    /// least four hex digits after "0x", the same as a two-byte value.
    /// </summary>
    private static string FormatHex(int value)
    {
        return TlsValueHelper.FormatHex(value, 0);
    }

    /// <summary>
    /// Renders value as "0x" plus uppercase hex, padded to twice byteCount digits for 1 to 4 bytes;
    /// any other count, 0 included, falls back to four digits. The padding is only a minimum, so
    /// wider values still print in full: byteCount 2 with 0x1D gives "0x001D", and byteCount 1 with
    /// 0x1A3 gives "0x1A3". Every caller except GetAlertDescriptionName casts through ushort first,
    /// so value there stays within 0 to 65535.
    /// </summary>
    private static string FormatHex(int value, int byteCount)
    {
        switch (byteCount)
        {
            case 1:
                {
                    string format = "0x{0:X2}";
                    object[] args = new object[]
                    {
                        value
                    };
                    return StringFormatter.Format(format, args);
                }
            case 2:
                {
                    string format3 = "0x{0:X4}";
                    object[] args3 = new object[]
                    {
                        value
                    };
                    return StringFormatter.Format(format3, args3);
                }
            case 3:
                {
                    string format4 = "0x{0:X6}";
                    object[] args4 = new object[]
                    {
                        value
                    };
                    return StringFormatter.Format(format4, args4);
                }
            case 4:
                {
                    string format5 = "0x{0:X8}";
                    object[] args5 = new object[]
                    {
                        value
                    };
                    return StringFormatter.Format(format5, args5);
                }
            // Same pattern as case 2, so FormatHex(value) and FormatHex(value, 2) produce
            // identical text.
            default:
                {
                    string format6 = "0x{0:X4}";
                    object[] args6 = new object[]
                    {
                        value
                    };
                    return StringFormatter.Format(format6, args6);
                }
        }
    }

    /// <summary>
    /// Builds a TlsCipher summary for a suite, group and version. The switch picks the bulk
    /// algorithm, the mode and the key length in bytes, and GetTlsProtocol and
    /// GetKeyExchangeAlgorithm translate the version and group. Suites the switch does not list
    /// keep None, None and 0, with no exception. For example, Aes256GcmSha384 with Tls13 and X25519
    /// gives AES, GCM, key size 32, TLS13 and ECDHE.
    /// </summary>
    public static TlsCipher CreateCipher(ProtocolVersion version, NamedGroup group, CipherSuite2 cipherSuite)
    {
        TlsBulkCipherAlgorithm bulkCipherAlgorithm = TlsBulkCipherAlgorithm.None;
        TlsBulkCipherMode bulkCipherMode = TlsBulkCipherMode.None;
        int keySize = 0;
        switch (cipherSuite)
        {
            case CipherSuite2.Aes128GcmSha256:
                bulkCipherAlgorithm = TlsBulkCipherAlgorithm.AES;
                bulkCipherMode = TlsBulkCipherMode.GCM;
                keySize = 16;
                break;
            case CipherSuite2.Aes256GcmSha384:
                bulkCipherAlgorithm = TlsBulkCipherAlgorithm.AES;
                bulkCipherMode = TlsBulkCipherMode.GCM;
                keySize = 32;
                break;
            // The two CCM suites set only the algorithm and key size; bulkCipherMode keeps its
            // None starting value for them.
            case CipherSuite2.Aes128CcmSha256:
                bulkCipherAlgorithm = TlsBulkCipherAlgorithm.AES;
                keySize = 16;
                break;
            case CipherSuite2.Aes128Ccm8Sha256:
                bulkCipherAlgorithm = TlsBulkCipherAlgorithm.AES;
                keySize = 16;
                break;
        }
        // keySize is passed in two argument positions, and the remaining numeric arguments are
        // zero. The cipher suite id and signature-hash arguments are fixed values that do not
        // depend on any input.
        return new TlsCipher(bulkCipherAlgorithm, TlsMacAlgorithm.None, bulkCipherMode, 0, keySize, keySize, 0, 0, 0, 0, TlsValueHelper.GetTlsProtocol(version), TlsValueHelper.GetKeyExchangeAlgorithm(group), TlsCipherSuiteId.NULL, SignatureHashAlgorithm.MD5);
    }

    /// <summary>
    /// Groups the named groups by family: the four listed elliptic-curve groups map to ECDHE, the
    /// five ffdhe groups to FiniteFieldDheExchange, and any other value to None, without throwing.
    /// </summary>
    private static TlsKeyExchangeAlgorithm GetKeyExchangeAlgorithm(NamedGroup group)
    {
        switch (group)
        {
            case NamedGroup.Secp256r1:
            case NamedGroup.Secp384r1:
            case NamedGroup.Secp521r1:
            case NamedGroup.X25519:
                return TlsKeyExchangeAlgorithm.ECDHE;
            case NamedGroup.Ffdhe2048:
            case NamedGroup.Ffdhe3072:
            case NamedGroup.Ffdhe4096:
            case NamedGroup.Ffdhe6144:
            case NamedGroup.Ffdhe8192:
                return FiniteFieldDheExchange;
            default:
                return TlsKeyExchangeAlgorithm.None;
        }
    }

    /// <summary>
    /// One-to-one mapping between the two version enums; a version outside the four listed gives
    /// TlsProtocol.None instead of an exception.
    /// </summary>
    private static TlsProtocol GetTlsProtocol(ProtocolVersion version)
    {
        switch (version)
        {
            case ProtocolVersion.Tls10:
                return TlsProtocol.TLS10;
            case ProtocolVersion.Tls11:
                return TlsProtocol.TLS11;
            case ProtocolVersion.Tls12:
                return TlsProtocol.TLS12;
            case ProtocolVersion.Tls13:
                return TlsProtocol.TLS13;
            default:
                return TlsProtocol.None;
        }
    }

    /// <summary>
    /// Extension method that picks the alert kind reporting a rejected certificate. Accept has no
    /// matching alert, so passing it throws InvalidOperationException; call this only after a
    /// rejection. Every other input, listed or not, yields a certificate-related alert, and
    /// unlisted codes fall to CertificateUnknown.
    /// </summary>
    public static MessageKind ToAlertDescription(this TlsCertificateAcceptance acceptance)
    {
        switch (acceptance)
        {
            // Constant case labels are matched by value rather than by position, so placing this
            // first changes nothing; it gives the same result as the Unsupported case below.
            case UnsupportedAcceptanceCode:
                return MessageKind.UnsupportedCertificate;
            case TlsCertificateAcceptance.Accept:
                // Accept means no alert is due, so reaching this case is a caller error rather
                // than a peer problem.
                throw new InvalidOperationException("Invalid use of method.");
            case TlsCertificateAcceptance.Bad:
                return MessageKind.BadCertificate;
            case TlsCertificateAcceptance.Unsupported:
                return MessageKind.UnsupportedCertificate;
            case TlsCertificateAcceptance.Revoked:
                return MessageKind.CertificateRevoked;
            case TlsCertificateAcceptance.Expired:
                return MessageKind.CertificateExpired;
            case TlsCertificateAcceptance.UnknownAuthority:
                return MessageKind.UnknownCa;
            default:
                return MessageKind.CertificateUnknown;
        }
    }

    /// <summary>
    /// Whitelist check for named groups. It returns quietly for the ten groups listed and throws
    /// IllegalParameterException, with the rejected value in the message, for anything else. The
    /// list is the same ten groups that GetNamedGroupName and GetNamedGroupDescription name
    /// explicitly, so an accepted group always has a readable name and description.
    /// </summary>
    public static void ValidateNamedGroup(NamedGroup group)
    {
        switch (group)
        {
            case NamedGroup.Secp256r1:
            case NamedGroup.Secp384r1:
            case NamedGroup.Secp521r1:
            case NamedGroup.X25519:
            case NamedGroup.X448:
            case NamedGroup.Ffdhe2048:
            case NamedGroup.Ffdhe3072:
            case NamedGroup.Ffdhe4096:
            case NamedGroup.Ffdhe6144:
            case NamedGroup.Ffdhe8192:
                return;
            default:
                // Every Validate method here builds its message from this same pattern, which asks
                // for the rejected value in hex, so log lines look alike whatever the value's
                // type.
                string format = "The value is not defined (0x{0:X}).";
                object[] args = new object[]
                {
                    group
                };
                throw new IllegalParameterException(StringFormatter.Format(format, args));
        }
    }

    /// <summary>
    /// Accepts exactly the alert kinds that GetAlertDescriptionName names, Unknown included (it
    /// prints as CloseNotify there); any other value throws IllegalParameterException.
    /// </summary>
    public static void ValidateAlertDescription(MessageKind alert)
    {
        switch (alert)
        {
            case MessageKind.Unknown:
            case MessageKind.UnexpectedMessage:
            case MessageKind.BadRecordMac:
            case MessageKind.RecordOverflow:
            case MessageKind.HandshakeFailure:
            case MessageKind.BadCertificate:
            case MessageKind.UnsupportedCertificate:
            case MessageKind.CertificateRevoked:
            case MessageKind.CertificateExpired:
            case MessageKind.CertificateUnknown:
            case MessageKind.IllegalParameter:
            case MessageKind.UnknownCa:
            case MessageKind.AccessDenied:
            case MessageKind.DecodeError:
            case MessageKind.DecryptError:
            case MessageKind.ProtocolVersion:
            case MessageKind.InsufficientSecurity:
            case MessageKind.InternalError:
            case MessageKind.InappropriateFallback:
            case MessageKind.UserCanceled:
            case MessageKind.MissingExtension:
            case MessageKind.UnsupportedExtension:
            case MessageKind.UnrecognizedName:
            case MessageKind.BadCertificateStatusResponse:
            case MessageKind.UnknownPskIdentity:
            case MessageKind.CertificateRequired:
            case MessageKind.NoApplicationProtocol:
                return;
            default:
                string format = "The value is not defined (0x{0:X}).";
                object[] args = new object[]
                {
                    alert
                };
                throw new IllegalParameterException(StringFormatter.Format(format, args));
        }
    }

    /// <summary>
    /// Only Warning and Fatal pass. GetAlertLevelName names exactly these two, so a validated level
    /// never prints as "Unknown".
    /// </summary>
    public static void ValidateAlertLevel(StatusCode2 level)
    {
        if (level != StatusCode2.Warning && level != StatusCode2.Fatal)
        {
            string format = "The value is not defined (0x{0:X}).";
            object[] args = new object[]
            {
                level
            };
            throw new IllegalParameterException(StringFormatter.Format(format, args));
        }
    }

    /// <summary>
    /// Delegates to IsKnownContentType, so the throwing check and the boolean test cannot disagree.
    /// Use IsKnownContentType directly when an unknown record type should be handled rather than
    /// rejected.
    /// </summary>
    public static void ValidateContentType(ContentType2 contentType)
    {
        bool isKnown = TlsValueHelper.IsKnownContentType(contentType);
        if (!isKnown)
        {
            string format = "The value is not defined (0x{0:X}).";
            object[] args = new object[]
            {
                contentType
            };
            throw new IllegalParameterException(StringFormatter.Format(format, args));
        }
    }

    /// <summary>
    /// True for the four listed record content types, the same four that GetContentTypeName names;
    /// false for anything else, without throwing.
    /// </summary>
    public static bool IsKnownContentType(ContentType2 contentType)
    {
        switch (contentType)
        {
            case ContentType2.ChangeCipherSpec:
            case ContentType2.Alert2:
            case ContentType2.Handshake:
            case ContentType2.ApplicationData2:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Whitelist of the sixteen signature schemes that GetSignatureSchemeName names explicitly; any
    /// other value throws IllegalParameterException.
    /// </summary>
    public static void ValidateSignatureScheme(SignatureScheme scheme)
    {
        switch (scheme)
        {
            case SignatureScheme.RsaPkcs1Sha1:
            case SignatureScheme.EcdsaSha1:
            case SignatureScheme.RsaPkcs1Sha256:
            case SignatureScheme.EcdsaSecp256r1Sha256:
            case SignatureScheme.RsaPkcs1Sha384:
            case SignatureScheme.EcdsaSecp384r1Sha384:
            case SignatureScheme.RsaPkcs1Sha512:
            case SignatureScheme.EcdsaSecp521r1Sha512:
            case SignatureScheme.RsaPssRsaeSha256:
            case SignatureScheme.RsaPssRsaeSha384:
            case SignatureScheme.RsaPssRsaeSha512:
            case SignatureScheme.Ed25519:
            case SignatureScheme.Ed448:
            case SignatureScheme.RsaPssPssSha256:
            case SignatureScheme.RsaPssPssSha384:
            case SignatureScheme.RsaPssPssSha512:
                return;
            default:
                string format = "The value is not defined (0x{0:X}).";
                object[] args = new object[]
                {
                    scheme
                };
                throw new IllegalParameterException(StringFormatter.Format(format, args));
        }
    }

    /// <summary>
    /// Accepts the listed handshake message types, including the internal values Internal1 and
    /// Internal2 and MessageHash. Any value outside this list, Internal3 included, throws
    /// IllegalParameterException.
    /// </summary>
    public static void ValidateHandshakeType(ContentType handshakeType)
    {
        switch (handshakeType)
        {
            case ContentType.ClientHello:
            case ContentType.ServerHello:
            case ContentType.NewSessionTicket:
            case ContentType.EndOfEarlyData:
            case ContentType.EncryptedExtensions:
            case ContentType.Certificate:
            case ContentType.CertificateRequest:
            case ContentType.CertificateVerify:
            case ContentType.Finished:
            case ContentType.KeyUpdate:
            case ContentType.Internal1:
            case ContentType.Internal2:
            case ContentType.MessageHash:
                return;
            default:
                string format = "The value is not defined (0x{0:X}).";
                object[] args = new object[]
                {
                    handshakeType
                };
                throw new IllegalParameterException(StringFormatter.Format(format, args));
        }
    }

    /// <summary>
    /// Only the two defined request values pass; anything else throws IllegalParameterException
    /// with the value in hex.
    /// </summary>
    internal static void ValidateKeyUpdateRequest(KeyUpdateRequest request)
    {
        switch (request)
        {
            case KeyUpdateRequest.NotRequested:
            case KeyUpdateRequest.Requested:
                return;
            default:
                string format = "The value is not defined (0x{0:X}).";
                object[] args = new object[]
                {
                    request
                };
                throw new IllegalParameterException(StringFormatter.Format(format, args));
        }
    }

    /// <summary>
    /// Accepts the five suites that GetCipherSuiteName and GetCipherSuiteDescription name; any
    /// other value throws IllegalParameterException.
    /// </summary>
    internal static void ValidateCipherSuite(CipherSuite2 cipherSuite)
    {
        switch (cipherSuite)
        {
            case CipherSuite2.Aes128GcmSha256:
            case CipherSuite2.Aes256GcmSha384:
            case CipherSuite2.ChaCha20Poly1305Sha256:
            case CipherSuite2.Aes128CcmSha256:
            case CipherSuite2.Aes128Ccm8Sha256:
                return;
            default:
                string format = "The value is not defined (0x{0:X}).";
                object[] args = new object[]
                {
                    cipherSuite
                };
                throw new IllegalParameterException(StringFormatter.Format(format, args));
        }
    }

    /// <summary>
    /// Returns fixed labels for log output; an unknown value gives "Unknown" instead of throwing.
    /// </summary>
    internal static string GetKeyUpdateRequestName(KeyUpdateRequest request)
    {
        switch (request)
        {
            case KeyUpdateRequest.NotRequested:
                return "UpdateNoRequested";
            case KeyUpdateRequest.Requested:
                return "UpdateRequested";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// Names each listed handshake type, with the three internal values given Pseudo names; any
    /// other value returns "Unknown".
    /// </summary>
    internal static string GetHandshakeTypeName(ContentType handshakeType)
    {
        switch (handshakeType)
        {
            case ContentType.ClientHello:
                return "ClientHello";
            case ContentType.ServerHello:
                return "ServerHello";
            case ContentType.NewSessionTicket:
                return "NewSessionTicket";
            case ContentType.EndOfEarlyData:
                return "EndOfEarlyData";
            case ContentType.EncryptedExtensions:
                return "EncryptedExtensions";
            case ContentType.Certificate:
                return "Certificate";
            case ContentType.CertificateRequest:
                return "CertificateRequest";
            case ContentType.CertificateVerify:
                return "CertificateVerify";
            case ContentType.Finished:
                return "Finished";
            case ContentType.KeyUpdate:
                return "KeyUpdate";
            case ContentType.Internal1:
                return "PseudoClientStartHandshake";
            case ContentType.Internal2:
                return "PseudoClientDisconnect";
            case ContentType.Internal3:
                return "PseudoEmpty";
            case ContentType.MessageHash:
                return "MessageHash";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// Names the two compression methods in lower case, None as "null"; other values give
    /// "Unknown".
    /// </summary>
    internal static string GetCompressionMethodName(CompressionMethod method)
    {
        switch (method)
        {
            case CompressionMethod.None:
                return "null";
            case CompressionMethod.Deflate:
                return "deflate";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// Looks up the ten standard groups first. Values outside them are reinterpreted as
    /// ErrorReason, and three of its members are matched to brainpool curve names, so those names
    /// depend on the numeric values those ErrorReason members share with group codes. Anything else
    /// prints as four-digit hex.
    /// </summary>
    internal static string GetNamedGroupName(NamedGroup group)
    {
        switch (group)
        {
            case NamedGroup.Secp256r1:
                return "secp256r1";
            case NamedGroup.Secp384r1:
                return "secp384r1";
            case NamedGroup.Secp521r1:
                return "secp521r1";
            case NamedGroup.X25519:
                return "x25519";
            case NamedGroup.X448:
                return "x448";
            case NamedGroup.Ffdhe2048:
                return "ffdhe2048";
            case NamedGroup.Ffdhe3072:
                return "ffdhe3072";
            case NamedGroup.Ffdhe4096:
                return "ffdhe4096";
            case NamedGroup.Ffdhe6144:
                return "ffdhe6144";
            case NamedGroup.Ffdhe8192:
                return "ffdhe8192";
        }
        // The cast keeps the numeric value, so this switch compares the raw group code against
        // ErrorReason constants.
        switch ((ErrorReason)group)
        {
            case ErrorReason.Authentication:
                return "brainpoolp256r1";
            case ErrorReason.Canceled:
                return "brainpoolp384r1";
            case ErrorReason.Internal:
                return "brainpoolp512r1";
            default:
                // Casting through ushort keeps the low 16 bits, and the two-byte width pads to
                // four digits: a code of 0x1234 prints as "0x1234", and 0x2A as "0x002A".
                return TlsValueHelper.FormatHex((int)((ushort)group), 2);
        }
    }

    /// <summary>
    /// Standard suite names for the five known suites; any other suite prints as its four-digit hex
    /// code.
    /// </summary>
    internal static string GetCipherSuiteName(CipherSuite2 cipherSuite)
    {
        switch (cipherSuite)
        {
            case CipherSuite2.Aes128GcmSha256:
                return "TLS_AES_128_GCM_SHA256";
            case CipherSuite2.Aes256GcmSha384:
                return "TLS_AES_256_GCM_SHA384";
            case CipherSuite2.ChaCha20Poly1305Sha256:
                return "TLS_CHACHA20_POLY1305_SHA256";
            case CipherSuite2.Aes128CcmSha256:
                return "TLS_AES_128_CCM_SHA256";
            case CipherSuite2.Aes128Ccm8Sha256:
                return "TLS_AES_128_CCM_8_SHA256";
            default:
                return TlsValueHelper.FormatHex((int)((ushort)cipherSuite), 2);
        }
    }

    /// <summary>
    /// Readable description of the suite. Unlike GetCipherSuiteName, an unknown value gives the
    /// plain text "Unknown" without its code.
    /// </summary>
    internal static string GetCipherSuiteDescription(CipherSuite2 cipherSuite)
    {
        switch (cipherSuite)
        {
            case CipherSuite2.Aes128GcmSha256:
                return "AES with 128-bit key in GCM mode, SHA256";
            case CipherSuite2.Aes256GcmSha384:
                return "AES with 256-bit key in GCM mode, SHA384";
            case CipherSuite2.ChaCha20Poly1305Sha256:
                return "ChaCha20-Poly1305, SHA256";
            case CipherSuite2.Aes128CcmSha256:
                return "AES with 128-bit key in CCM mode, SHA256";
            case CipherSuite2.Aes128Ccm8Sha256:
                return "AES with 128-bit key in CCM-8 mode, SHA256";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// Underscore form of the version for compact log fields. Unknown versions use the default
    /// FormatHex width, so 0xABCD gives "0xABCD".
    /// </summary>
    internal static string GetProtocolVersionName(ProtocolVersion version)
    {
        switch (version)
        {
            case ProtocolVersion.Tls10:
                return "TLS_1.0";
            case ProtocolVersion.Tls11:
                return "TLS_1.1";
            case ProtocolVersion.Tls12:
                return "TLS_1.2";
            case ProtocolVersion.Tls13:
                return "TLS_1.3";
            default:
                return TlsValueHelper.FormatHex((int)((ushort)version));
        }
    }

    /// <summary>
    /// Space-separated display form. Unknown versions keep the "TLS" prefix, so 0x1234 shows as
    /// "TLS 0x1234".
    /// </summary>
    internal static string GetProtocolVersionDisplayName(ProtocolVersion version)
    {
        switch (version)
        {
            case ProtocolVersion.Tls10:
                return "TLS 1.0";
            case ProtocolVersion.Tls11:
                return "TLS 1.1";
            case ProtocolVersion.Tls12:
                return "TLS 1.2";
            case ProtocolVersion.Tls13:
                return "TLS 1.3";
            default:
            {
                string format = "TLS {0}";
                object[] args = new object[]
                {
                    TlsValueHelper.FormatHex((int)((ushort)version))
                };
                return StringFormatter.Format(format, args);
            }
        }
    }

    /// <summary>
    /// Names the three certificate entry types; others give "Unknown".
    /// </summary>
    internal static string GetCertificateTypeName(CertificateEntryType certificateType)
    {
        switch (certificateType)
        {
            case CertificateEntryType.X509:
                return "X509";
            case CertificateEntryType.OpenPgp:
                return "OpenPGP";
            case CertificateEntryType.RawPublicKey:
                return "RawPublicKey";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// Lower-case, underscore-separated names for the sixteen schemes that ValidateSignatureScheme
    /// accepts; any other value prints as four-digit hex.
    /// </summary>
    internal static string GetSignatureSchemeName(SignatureScheme scheme)
    {
        switch (scheme)
        {
            case SignatureScheme.RsaPkcs1Sha256:
                return "rsa_pkcs1_sha256";
            case SignatureScheme.RsaPkcs1Sha384:
                return "rsa_pkcs1_sha384";
            case SignatureScheme.RsaPkcs1Sha512:
                return "rsa_pkcs1_sha512";
            case SignatureScheme.RsaPkcs1Sha1:
                return "rsa_pkcs1_sha1";
            case SignatureScheme.EcdsaSecp256r1Sha256:
                return "ecdsa_secp256r1_sha256";
            case SignatureScheme.EcdsaSecp384r1Sha384:
                return "ecdsa_secp384r1_sha384";
            case SignatureScheme.EcdsaSecp521r1Sha512:
                return "ecdsa_secp521r1_sha512";
            case SignatureScheme.EcdsaSha1:
                return "ecdsa_sha1";
            case SignatureScheme.RsaPssRsaeSha256:
                return "rsa_pss_rsae_sha256";
            case SignatureScheme.RsaPssRsaeSha384:
                return "rsa_pss_rsae_sha384";
            case SignatureScheme.RsaPssRsaeSha512:
                return "rsa_pss_rsae_sha512";
            case SignatureScheme.Ed25519:
                return "ed25519";
            case SignatureScheme.Ed448:
                return "ed448";
            case SignatureScheme.RsaPssPssSha256:
                return "rsa_pss_pss_sha256";
            case SignatureScheme.RsaPssPssSha384:
                return "rsa_pss_pss_sha384";
            case SignatureScheme.RsaPssPssSha512:
                return "rsa_pss_pss_sha512";
            default:
                return TlsValueHelper.FormatHex((int)((ushort)scheme), 2);
        }
    }

    /// <summary>
    /// Names the extension types listed in the switch. Two more are matched after reinterpreting
    /// the value as ExtensionFlag, and any remaining code prints as four-digit hex.
    /// </summary>
    internal static string GetExtensionName(ExtensionType extension)
    {
        switch (extension)
        {
            case ExtensionType.ServerName:
                return "ServerName";
            case ExtensionType.MaxFragmentLength:
                return "MaxFragmentLength";
            case ExtensionType.StatusRequest:
                return "StatusRequest";
            case ExtensionType.SupportedGroups:
                return "SupportedGroups";
            case ExtensionType.SignatureAlgorithms:
                return "SignatureAlgorithms";
            case ExtensionType.UseSrtp:
                return "UseSrtp";
            case ExtensionType.Heartbeat:
                return "Heartbeat";
            case ExtensionType.ApplicationLayerProtocolNegotiation:
                return "ApplicationLayerProtocolNegotiation";
            case ExtensionType.SignedCertificateTimestamp:
                return "SignedCertificateTimestamp";
            case ExtensionType.ClientCertificateType:
                return "ClientCertificateType";
            case ExtensionType.ServerCertificateType:
                return "ServerCertificateType";
            case ExtensionType.Padding:
                return "Padding";
            case ExtensionType.PreSharedKey:
                return "PreSharedKey";
            case ExtensionType.EarlyData:
                return "EarlyData";
            case ExtensionType.SupportedVersions:
                return "SupportedVersions";
            case ExtensionType.Cookie:
                return "Cookie";
            case ExtensionType.PskKeyExchangeModes:
                return "PskKeyExchangeModes";
            case ExtensionType.CertificateAuthorities:
                return "CertificateAuthorities";
            case ExtensionType.OidFilters:
                return "OidFilters";
            case ExtensionType.PostHandshakeAuth:
                return "PostHandshakeAuth";
            case ExtensionType.KeyShare:
                return "KeyShare";
        }
        // The cast keeps the numeric code, so PointFormats and RenegotiationInfo are recognised by
        // the value they share with the extension code.
        ExtensionFlag extensionFlag = (ExtensionFlag)extension;
        if (extensionFlag == ExtensionFlag.PointFormats)
        {
            return "ECPointFormats";
        }
        if (extensionFlag == ExtensionFlag.RenegotiationInfo)
        {
            return "RenegotiationInfo";
        }
        return TlsValueHelper.FormatHex((int)((ushort)extension), 2);
    }

    /// <summary>
    /// Names each alert kind that ValidateAlertDescription accepts, with Unknown printed as
    /// CloseNotify. Other values print as "Unknown" plus a hex code, so 200 becomes "Unknown 0xC8".
    /// </summary>
    internal static string GetAlertDescriptionName(MessageKind alert)
    {
        switch (alert)
        {
            case MessageKind.Unknown:
                return "CloseNotify";
            case MessageKind.UnexpectedMessage:
                return "UnexpectedMessage";
            case MessageKind.BadRecordMac:
                return "BadRecordMac";
            case MessageKind.RecordOverflow:
                return "RecordOverflow";
            case MessageKind.HandshakeFailure:
                return "HandshakeFailure";
            case MessageKind.BadCertificate:
                return "BadCertificate";
            case MessageKind.UnsupportedCertificate:
                return "UnsupportedCertificate";
            case MessageKind.CertificateRevoked:
                return "CertificateRevoked";
            case MessageKind.CertificateExpired:
                return "CertificateExpired";
            case MessageKind.CertificateUnknown:
                return "CertificateUnknown";
            case MessageKind.IllegalParameter:
                return "IllegalParameter";
            case MessageKind.UnknownCa:
                return "UnknownCa";
            case MessageKind.AccessDenied:
                return "AccessDenied";
            case MessageKind.DecodeError:
                return "DecodeError";
            case MessageKind.DecryptError:
                return "DecryptError";
            case MessageKind.ProtocolVersion:
                return "ProtocolVersion";
            case MessageKind.InsufficientSecurity:
                return "InsufficientSecurity";
            case MessageKind.InternalError:
                return "InternalError";
            case MessageKind.InappropriateFallback:
                return "InappropriateFallback";
            case MessageKind.UserCanceled:
                return "UserCanceled";
            case MessageKind.MissingExtension:
                return "MissingExtension";
            case MessageKind.UnsupportedExtension:
                return "UnsupportedExtension";
            case MessageKind.UnrecognizedName:
                return "UnrecognizedName";
            case MessageKind.BadCertificateStatusResponse:
                return "BadCertificateStatusResponse";
            case MessageKind.UnknownPskIdentity:
                return "UnknownPskIdentity";
            case MessageKind.CertificateRequired:
                return "CertificateRequired";
            case MessageKind.NoApplicationProtocol:
                return "NoApplicationProtocol";
        }
        // Unlike the other fallbacks, the value here is not cast through ushort and uses the
        // one-byte width; codes above 0xFF still print in full, because the width is only a
        // minimum.
        string format = "Unknown {0}";
        object[] args = new object[]
        {
            TlsValueHelper.FormatHex((int)alert, 1)
        };
        return StringFormatter.Format(format, args);
    }

    /// <summary>
    /// Checks Warning first, then anything other than Fatal, so only Fatal reaches the last return.
    /// </summary>
    internal static string GetAlertLevelName(StatusCode2 level)
    {
        if (level == StatusCode2.Warning)
        {
            return "Warning";
        }
        if (level != StatusCode2.Fatal)
        {
            return "Unknown";
        }
        return "Fatal";
    }

    /// <summary>
    /// Maps the Primary endpoint to "Local" and Secondary to "Remote"; any other value gives
    /// "Unknown".
    /// </summary>
    internal static string GetEndpointName(ValueKind endpoint)
    {
        if (endpoint == ValueKind.Primary)
        {
            return "Local";
        }
        if (endpoint != ValueKind.Secondary)
        {
            return "Unknown";
        }
        return "Remote";
    }

    /// <summary>
    /// Record content type names. Keep this list in step with IsKnownContentType, which accepts the
    /// same four values.
    /// </summary>
    internal static string GetContentTypeName(ContentType2 contentType)
    {
        switch (contentType)
        {
            case ContentType2.ChangeCipherSpec:
                return "ChangeCipherSpec";
            case ContentType2.Alert2:
                return "Alert";
            case ContentType2.Handshake:
                return "Handshake";
            case ContentType2.ApplicationData2:
                return "ApplicationData";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// Describes the ten standard groups by family and size. Unlike GetNamedGroupName, it has no
    /// brainpool fallback, so those codes and any other value print as "Unknown" followed by four
    /// hex digits.
    /// </summary>
    internal static string GetNamedGroupDescription(NamedGroup group)
    {
        switch (group)
        {
            case NamedGroup.Secp256r1:
                return "ECDH with secp256r1";
            case NamedGroup.Secp384r1:
                return "ECDH with secp384r1";
            case NamedGroup.Secp521r1:
                return "ECDH with secp521r1";
            case NamedGroup.X25519:
                return "ECDH with X25519";
            case NamedGroup.X448:
                return "ECDH with X448";
            case NamedGroup.Ffdhe2048:
                return "Diffie-Hellman with 2048-bit prime";
            case NamedGroup.Ffdhe3072:
                return "Diffie-Hellman with 3072-bit prime";
            case NamedGroup.Ffdhe4096:
                return "Diffie-Hellman with 4096-bit prime";
            case NamedGroup.Ffdhe6144:
                return "Diffie-Hellman with 6144-bit prime";
            case NamedGroup.Ffdhe8192:
                return "Diffie-Hellman with 8192-bit prime";
        }
        string format = "Unknown {0}";
        object[] args = new object[]
        {
            TlsValueHelper.FormatHex((int)((ushort)group), 2)
        };
        return StringFormatter.Format(format, args);
    }
}
