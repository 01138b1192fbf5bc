/*
 * Renders TLS 1.3 handshake messages and their extensions as readable text through a shared
 * DumpWriter. Each message writer opens a block with WriteHeader, writes fields as properties and
 * closes it with Finish, then returns the same writer. Byte fields such as random, session id,
 * ticket and signature are shown only as lengths, never as content. Extension lists go through
 * WriteNestedList, which calls WriteExtension for each item. WriteExtension picks a typed writer
 * by extension type and otherwise falls back to a generic tag that shows the raw data length.
 */
using System;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;

internal static class TlsMessageWriter
{
    public static DumpWriter WriteClientHello(this ClientHelloMessage message, DumpWriter builder)
    {
        builder.WriteHeader(message.GetMessageName());
        builder.WriteProperty("legacy_version", TlsValueHelper.GetProtocolVersionName(message.LegacyVersion));
        // The Length format prints byte[N] only, so the random value itself never appears in the
        // dump.
        builder.WriteBytesProperty("random", message.Random, DumpWriter.ValueFormat.Length);
        builder.WriteBytesProperty("legacy_session_id", message.SessionId, DumpWriter.ValueFormat.Length);
        // Cipher suites arrive as raw ushort codes and are cast to CipherSuite2 only to look up a
        // display name, giving cipher_suites=<name, name>.
        builder.WriteFormattedList<ushort>("cipher_suites", message.CipherSuites, x => TlsValueHelper.GetCipherSuiteName((CipherSuite2)x));
        builder.WriteFormattedList<byte>("legacy_compression_methods", message.CompressionMethods, x => TlsValueHelper.GetCompressionMethodName((CompressionMethod)x));

        // The lambda captures this same builder; WriteNestedList has already written the item's
        // indent, so each extension writer starts partway through a line.
        builder.WriteNestedList<Extension>("extensions", message.Extensions, x => x.WriteExtension(builder));
        // Closes the block opened by WriteHeader; without it, every later line would stay one
        // level deeper.
        return builder.Finish();
    }

    public static DumpWriter WriteServerHello(this ServerHelloMessage message, DumpWriter builder)
    {
        builder.WriteHeader(message.GetMessageName());
        builder.WriteProperty("legacy_version", TlsValueHelper.GetProtocolVersionName(message.LegacyVersion));
        builder.WriteBytesProperty("random", message.Random, DumpWriter.ValueFormat.Length);
        builder.WriteBytesProperty("legacy_session_id_echo", message.SessionId, DumpWriter.ValueFormat.Length);
        // ServerHello carries one chosen suite and one compression method, so these are plain
        // properties rather than lists.
        builder.WriteProperty("cipher_suite", TlsValueHelper.GetCipherSuiteName((CipherSuite2)message.CipherSuite));
        builder.WriteProperty("legacy_compression_method", TlsValueHelper.GetCompressionMethodName((CompressionMethod)message.CompressionMethod));

        builder.WriteNestedList<Extension>("extensions", message.Extensions, x => x.WriteExtension(builder));
        return builder.Finish();
    }

    public static DumpWriter WriteCertificate(this CertificateMessage message, DumpWriter builder)
    {
        builder.WriteHeader(message.GetMessageName());
        builder.WriteBytesProperty("certificate_request_context", message.RequestContext, DumpWriter.ValueFormat.Length);

        // Each entry is rendered as its own nested CertificateEntry block, which holds its own
        // extensions list.
        builder.WriteNestedList<CertificateEntry>("certificate_list", message.CertificateEntries, x => x.WriteCertificateEntry(builder));
        return builder.Finish();
    }

    public static DumpWriter WriteCertificateEntry(this CertificateEntry message, DumpWriter builder)
    {
        builder.WriteHeader("CertificateEntry");
        builder.WriteProperty("certificate_type", TlsValueHelper.GetCertificateTypeName(message.EntryType));
        builder.WriteBytesProperty("ASN1_subjectPublicKeyInfo", message.PublicKeyInfo, DumpWriter.ValueFormat.Length);
        builder.WriteBytesProperty("cert_data", message.CertificateData, DumpWriter.ValueFormat.Length);

        builder.WriteNestedList<Extension>("extensions", message.Extensions, x => x.WriteExtension(builder));
        return builder.Finish();
    }

    public static DumpWriter WriteEncryptedExtensions(this EncryptedExtensionsMessage message, DumpWriter builder)
    {
        builder.WriteHeader(message.GetMessageName());

        builder.WriteNestedList<Extension>("extensions", message.Extensions, x => x.WriteExtension(builder));
        return builder.Finish();
    }

    public static DumpWriter WriteCertificateRequest(this CertificateRequestMessage message, DumpWriter builder)
    {
        builder.WriteHeader(message.GetMessageName());
        builder.WriteBytesProperty("certificate_request_context", message.RequestContext, DumpWriter.ValueFormat.Length);

        builder.WriteNestedList<Extension>("extensions", message.Extensions, x => x.WriteExtension(builder));
        return builder.Finish();
    }

    public static DumpWriter WriteCertificateVerify(this CertificateVerifyMessage message, DumpWriter builder)
    {
        builder.WriteHeader(message.GetMessageName());
        builder.WriteProperty("algorithm", TlsValueHelper.GetSignatureSchemeName(message.Algorithm));
        builder.WriteBytesProperty("signature", message.Signature, DumpWriter.ValueFormat.Length);
        return builder.Finish();
    }

    public static DumpWriter WriteFinished(this FinishedMessage message, DumpWriter builder)
    {
        builder.WriteHeader(message.GetMessageName());
        builder.WriteBytesProperty("verify_data", message.VerifyData, DumpWriter.ValueFormat.Length);
        return builder.Finish();
    }

    public static DumpWriter WriteKeyUpdate(this KeyUpdateMessage message, DumpWriter builder)
    {
        builder.WriteHeader(message.GetMessageName());
        builder.WriteProperty("request_update", TlsValueHelper.GetKeyUpdateRequestName(message.UpdateRequest));
        return builder.Finish();
    }

    public static DumpWriter WriteNewSessionTicket(this NewSessionTicketMessage message, DumpWriter builder)
    {
        builder.WriteHeader(message.GetMessageName());
        // Numeric fields are passed as object and appended through their ToString output.
        builder.WriteProperty("ticket_lifetime", message.Lifetime);
        builder.WriteProperty("ticket_age_add", message.AgeAdd);
        builder.WriteBytesProperty("ticket_nonce", message.Nonce, DumpWriter.ValueFormat.Length);
        builder.WriteBytesProperty("ticket", message.Ticket, DumpWriter.ValueFormat.Length);

        builder.WriteNestedList<Extension>("extensions", message.Extensions, x => x.WriteExtension(builder));
        return builder.Finish();
    }

    public static DumpWriter WriteExtension(this Extension extension, DumpWriter builder)
    {
        try
        {
            // Only five extension types have dedicated writers; any other type breaks out of the
            // switch and uses the generic output below.
            switch (extension.Type)
            {
                case ExtensionType.ServerName:
                    // As<T> converts the raw extension to its typed form, and if that step or the
                    // writer throws, the catch below handles it.
                    return extension.As<ServerNameExtension>().WriteServerNameExtension(builder);
                case ExtensionType.SupportedGroups:
                    return extension.As<SupportedGroupsExtension>().WriteSupportedGroupsExtension(builder);
                case ExtensionType.SignatureAlgorithms:
                    return extension.As<SignatureAlgorithmsExtension>().WriteSignatureAlgorithmsExtension(builder);
                case ExtensionType.ApplicationLayerProtocolNegotiation:
                    return extension.As<AlpnExtension>().WriteAlpnExtension(builder);
                case ExtensionType.SupportedVersions:
                    return extension.As<SupportedVersionsExtension>().WriteSupportedVersionsExtension(builder);
                default:
                    break;
            }
        }
        catch (Exception e)
        {
            // On failure the exception text is written inline, then a new indented line starts
            // with a failure note. Control then falls through to the generic tag, so the raw data
            // length is still shown.
            builder.WriteValue(e.ToString());
            builder.WriteLine();
            builder.WriteIndentedValue("Failed to parse extension: ");
        }

        // Generic form is Name<data=byte[N]> on one line; WriteBytesCore is told not to indent
        // because the line already began at the item's indent.
        builder.WriteOpenTag(TlsValueHelper.GetExtensionName(extension.Type));
        builder.WriteBytesCore("data", extension.Data, DumpWriter.ValueFormat.Length, false);
        return builder.WriteCloseTag();
    }

    public static DumpWriter WriteServerNameExtension(this ServerNameExtension extension, DumpWriter builder)
    {
        builder.WriteHeader(TlsValueHelper.GetExtensionName(ExtensionType.ServerName));
        // Host names are printed through WriteList, which uses each ServerName2's ToString.
        builder.WriteList<ServerName2>("host_names", extension.HostNames);
        return builder.Finish();
    }

    public static DumpWriter WriteSupportedGroupsExtension(this SupportedGroupsExtension extension, DumpWriter builder)
    {
        builder.WriteHeader(TlsValueHelper.GetExtensionName(ExtensionType.SupportedGroups));
        builder.WriteFormattedList<NamedGroup>("named_groups", extension.Groups, x => TlsValueHelper.GetNamedGroupName(x));
        return builder.Finish();
    }

    public static DumpWriter WriteSignatureAlgorithmsExtension(this SignatureAlgorithmsExtension extension, DumpWriter builder)
    {
        builder.WriteHeader(TlsValueHelper.GetExtensionName(ExtensionType.SignatureAlgorithms));
        builder.WriteFormattedList<SignatureScheme>("signature_algorithms", extension.SupportedSchemes, x => TlsValueHelper.GetSignatureSchemeName(x));
        return builder.Finish();
    }

    public static DumpWriter WriteSupportedVersionsExtension(this SupportedVersionsExtension extension, DumpWriter builder)
    {
        builder.WriteHeader(TlsValueHelper.GetExtensionName(ExtensionType.SupportedVersions));
        // The extension holds either a version list or one selected version. The absent form is
        // printed as {NULL}, so both keys always appear.
        if (extension.IsVersionList)
        {
            builder.WriteFormattedList<ProtocolVersion>("versions", extension.Versions, x => TlsValueHelper.GetProtocolVersionName(x));
        }
        else
        {
            builder.WriteProperty("versions", null);
        }
        if (extension.IsSingleVersion)
        {
            builder.WriteProperty("selected_version", TlsValueHelper.GetProtocolVersionName(extension.SingleVersion));
        }
        else
        {
            builder.WriteProperty("selected_version", null);
        }
        return builder.Finish();
    }

    public static DumpWriter WriteAlpnExtension(this AlpnExtension extension, DumpWriter builder)
    {
        builder.WriteHeader(TlsValueHelper.GetExtensionName(ExtensionType.ApplicationLayerProtocolNegotiation));
        // Unlike supported_versions, ALPN leaves out a key entirely when its form is absent, so
        // the block may hold zero, one or two lines.
        if (extension.IsList)
        {
            builder.WriteList<string>("ProtocolNames", extension.Protocols);
        }
        if (extension.IsSelected)
        {
            builder.WriteProperty("SelectedProtocol", extension.SelectedProtocol);
        }
        return builder.Finish();
    }
}
