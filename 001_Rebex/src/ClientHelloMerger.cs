/*
 * Folds a legacy TLS 1.2 ClientHello into a TLS 1.3 one so that a single hello offers both
 * versions. ApplyParameters builds the legacy hello from the same TlsParameters and passes it to
 * ApplyTls12Hello. ApplyTls12Hello combines fields and extensions, and MergeSupportedGroups joins
 * the two supported_groups extensions. The other helpers add an ALPN extension to a list being
 * built and parse raw bytes into a legacy hello.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class ClientHelloMerger {

    public static ClientHelloMessage ApplyTls12Hello(this ClientHelloMessage tls13ClientHello, Tls12ClientHello tls12ClientHello) {
        if (tls13ClientHello == null) {
            throw new ArgumentNullException(nameof(tls13ClientHello));
        }

        if (tls12ClientHello == null) {
            throw new ArgumentNullException(nameof(tls12ClientHello));
        }

        // Random and session ID come from the TLS 1.2 hello unless its value is empty, in which
        // case the TLS 1.3 value is kept.
        var random = ArrayExtensions.ToSlice(tls12ClientHello.Random).IsEmpty ? tls13ClientHello.Random : (ByteSegment<byte>)tls12ClientHello.Random;
        var sessionID = ArrayExtensions.ToSlice(tls12ClientHello.SessionId).IsEmpty ? tls13ClientHello.SessionId : (ByteSegment<byte>)tls12ClientHello.SessionId;
        // TLS 1.2 suites come first, then the TLS 1.3 ones, with no duplicate removal: legacy {a,
        // b} and TLS 1.3 {c} give {a, b, c}.
        var cipherSuites = tls12ClientHello.GetCipherSuites().Values.Select(x => (ushort)x).ToArray().Concat(tls13ClientHello.CipherSuites).ToArray();
        var extensions = tls13ClientHello.Extensions;

        var tls12Extensions = Tls12ClientHelloExtensions.GetExtensions(tls12ClientHello).ToArray();
        extensions = MergeSupportedGroups(tls12Extensions, extensions);
        // Only TLS 1.2 extensions whose IsDefined is false are copied, and they are placed ahead
        // of the TLS 1.3 list.
        extensions = ArrayHelper.Concat(ArrayExtensions.ToSlice(tls12Extensions.Where(x => !x.IsDefined).ToArray()), extensions);

        // The message is labelled TLS 1.2, while compression methods and the pre-shared key
        // extension come unchanged from the TLS 1.3 hello.
        return new ClientHelloMessage(ProtocolVersion.Tls12, random, sessionID, cipherSuites, tls13ClientHello.CompressionMethods, extensions, tls13ClientHello.PresharedKeyExtension);
    }

    // merge supported_groups extension from tls12 with the extension from tls13, if both are present
    private static ByteSegment<Extension> MergeSupportedGroups(ByteSegment<Extension> tls12Extensions, ByteSegment<Extension> tls13Extensions) {
        if (tls12Extensions.IsEmpty) {
            return tls13Extensions;
        }

        // The TLS 1.3 list must hold exactly one supported_groups extension, while the TLS 1.2
        // list may have none.
        var tls13SupportedGroups = tls13Extensions.Single(x => x.Type == Rebex.Net.Tls13.HandshakeProtocol.Extensions.ExtensionType.SupportedGroups);
        var tls13SupportedGroupsExtension = tls13SupportedGroups.As<SupportedGroupsExtension>();
        var tls12SupportedGroups = tls12Extensions.SingleOrDefault(x => x.Type == Rebex.Net.Tls13.HandshakeProtocol.Extensions.ExtensionType.SupportedGroups);
        if (tls12SupportedGroups == null) {
            return tls13Extensions;
        }

        var tls12SupportedGroupsExtension = tls12SupportedGroups.As<SupportedGroupsExtension>();
        // Except yields the distinct TLS 1.2 groups that TLS 1.3 lacks: TLS 1.3 {x25519,
        // secp256r1} and TLS 1.2 {secp256r1, secp384r1} leave {secp384r1}, which gives {x25519,
        // secp256r1, secp384r1}.
        var supportedKeyExchangeGroups = tls12SupportedGroupsExtension.Groups.Except(tls13SupportedGroupsExtension.Groups).ToArray();
        if (!supportedKeyExchangeGroups.Any()) { // nothing to merge
            return tls13Extensions;
        }

        var extendedSupportedGroupsExtension = new SupportedGroupsExtension(ArrayHelper.Concat(tls13SupportedGroupsExtension.Groups, (ByteSegment<NamedGroup>)supportedKeyExchangeGroups));
        // The merged extension is written into tls13Extensions at the old one's index, so
        // extension order is unchanged.
        var index = Array.IndexOf(tls13Extensions.ToArray(), tls13SupportedGroups);
        tls13Extensions[index] = extendedSupportedGroupsExtension;

        return tls13Extensions;
    }

    public static ClientHelloMessage ApplyParameters(this ClientHelloMessage tls13ClientHello, Rebex.Net.TlsParameters parameters) {
        if (tls13ClientHello == null) {
            throw new ArgumentNullException(nameof(tls13ClientHello));
        }

        if (parameters == null) {
            throw new ArgumentNullException(nameof(parameters));
        }

        // When the TlsVersion.Any check fails, the TLS 1.3 hello is returned untouched and no
        // legacy hello is built.
        if (!TlsParameterExtensions.IsVersionEnabled(parameters, Rebex.Net.TlsVersion.Any)) {
            return tls13ClientHello;
        }

        var tls12ClientHela = TlsHandshakeFactory.CreateClientHello(parameters, true, null, null, false, null);

        return tls13ClientHello.ApplyTls12Hello(tls12ClientHela);
    }

    public static void AddApplicationLayerProtocols(Rebex.Net.TlsParameters parameters, List<Extension> chextensions) {
        AddAlpnExtension(parameters, chextensions);
    }

    private static void AddAlpnExtension(Rebex.Net.TlsParameters parameters, List<Extension> chextensions) {
        var protocols = parameters.GetApplicationLayerProtocols();
        // A null or empty protocol list adds nothing to chextensions.
        if (protocols == null || protocols.Length == 0) {
            return;
        }

        var extension = new AlpnExtension((ByteSegment<string>)protocols, ContentType.ClientHello);
        chextensions.Add(extension);
    }

    public static Tls12ClientHello FromRawData(ByteSegment<byte> rawData) {
        // An empty segment is rejected; otherwise the hello is parsed from the segment's array,
        // offset and count.
        if (rawData.IsEmpty) {
            throw new ArgumentException(nameof(rawData));
        }

        return new Tls12ClientHello(rawData.Array, rawData.Offset, rawData.Count);
    }

}
