/*
 * Builds and serializes the client's first handshake message when a start message arrives, then
 * moves on to the next state taken from the session table. BuildResult chains the steps: process
 * the start message, create the hello, serialize it, process the hello, attach the next state, and
 * return a transition carrying the serialized bytes. CreateClientHello builds the extensions from
 * the start message's settings. When valid resumable sessions exist, it offers pre-shared keys,
 * and AddPreSharedKeyBinders finishes the hello from a serialized copy of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Rebex.Net;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography;

internal class ClientHelloState : HandshakeConnectionStateBase
{
    readonly ISignatureCreator signatureCreator;
    readonly IPrivateKeyProvider privateKeyProvider;
    readonly IRandomSource randomSource;
    readonly IRecordProtocol recordProtocol;

    public ClientHelloState(ISessionTable stateFactory, CipherSuite serializer, long length, IRandomSource randomSource, IPrivateKeyProvider privateKeyProvider, IRecordProtocol recordProtocol, ISignatureCreator signatureCreator)
        : base(stateFactory, serializer, VerificationMode.Client, CertificateProfile.Profile1, length, Maybe<IHashContext>.None)
    {
        this.randomSource = randomSource;
        this.privateKeyProvider = privateKeyProvider;
        this.recordProtocol = recordProtocol;
        this.signatureCreator = signatureCreator;
    }

    public void SetTimeoutSeconds(int seconds)
    {
        Length = seconds;
    }

    protected override Tls13Result<StateTransition> BuildResult(ClientStartHandshakeMessage message)
    {
        // Each step receives the previous step's value; the nested pair types only carry earlier
        // results forward so the last Select can reach both the next state and the serialized
        // hello.
        var helloResult = ObservableExtensions.SelectManyWithResult(ProcessHandshakeMessage(message), unit => CreateClientHello(message), (unit, hello) => new ClientHelloPair<Unit, ClientHelloMessage>(unit, hello));
        var serializedResult = ObservableExtensions.SelectManyWithResult(helloResult, pair => SerializeMessage(pair.ClientHello), (pair, serialized) => new SerializedClientHelloPair<ClientHelloPair<Unit, ClientHelloMessage>, HandshakeMessage>(pair, serialized));
        var storedResult = ObservableExtensions.SelectManyWithResult(serializedResult, pair => ProcessHandshakeMessage(pair.SerializedClientHelloLeadingItem.ClientHello), (pair, unit) => new StoreClientHelloPair<SerializedClientHelloPair<ClientHelloPair<Unit, ClientHelloMessage>, HandshakeMessage>, Unit>(pair, unit));
        var waitingResult = ObservableExtensions.Select(storedResult, pair => new WaitingServerHelloPair<StoreClientHelloPair<SerializedClientHelloPair<ClientHelloPair<Unit, ClientHelloMessage>, HandshakeMessage>, Unit>, IMessageTree>(pair, StateFactory.AttachSession(this, CertificateProfile.Profile2)));
        return ObservableExtensions.Select(waitingResult, pair => new StateTransition(pair.WaitingServerHelloState, pair.Context.StoreClientHelloLeadingItem.SerializedClientHello));
    }

    private Tls13Result<ClientHelloMessage> CreateClientHello(ClientStartHandshakeMessage message)
    {
        HandshakeSettings settings = message.Settings;

        // The hello random and the session id are each 32 fresh bytes from the random source.
        var random = randomSource.GenerateBytes(32);
        var sessionId = randomSource.GenerateBytes(32);

        // Stays empty unless the branch below fills it, in which case the key share extension is
        // still sent with no entries.
        ByteSegment<KeyShareEntry> keyShares = ByteSegment<KeyShareEntry>.Empty;
        if (settings.EnableSessionTickets)
        {
            var groups = NamedGroupRegistry.WhereEllipticCurve(settings.NamedGroups);
            // Each elliptic-curve group picked from NamedGroups gets a private key from the
            // provider, paired with its group; each entry then sends only the group id and that
            // key's public key.
            var handles = ArrayUtils.Apply(groups.Select(group => new ResourceHandle(privateKeyProvider.GetKey(group), group)), message.AddKeyShare);
            keyShares = (ByteSegment<KeyShareEntry>)handles.Select(handle => new KeyShareEntry(handle.GroupId, handle.Resource.PublicKey)).ToArray();
        }

        // These five extensions are always present, in this order, and the optional ones below are
        // appended after them.
        var extensions = new List<Extension>
        {
            new KeyExchangeModesExtension(settings.PskKeyExchangeModes),
            new SupportedVersionsExtension(GetSupportedVersions(settings), (ContentType)1),
            new SupportedGroupsExtension(settings.NamedGroups),
            new SignatureAlgorithmsExtension(settings.SignatureAlgorithms),
            new KeyShareClientHelloExtension(keyShares)
        };
        if (!settings.EnableEarlyData)
        {
            var serverName = settings.ServerName;
            if (serverName.IsSet) { extensions.Add(new ServerNameExtension((ByteSegment<ServerName2>)new[] { settings.ServerName })); }
        }
        if (settings.RequireCookie) { extensions.Add(new EarlyDataExtension(default(uint?))); }
        if (settings.EnableCompatibilityMode) { extensions.Add(new PostHandshakeAuthExtension()); }
        // Application-layer protocol extensions are added to the same list only when Parameters
        // holds a value.
        settings.Parameters.Switch(parameters => ClientHelloMerger.AddApplicationLayerProtocols(parameters, extensions), () => { });
        // Only sessions whose IsValid is true are offered; with none, no pre-shared key extension
        // is added and offeredPsks stays None.
        var sessions = settings.KeyShares.Where(p => p.IsValid);
        Maybe<PreSharedKeyExtension2> offeredPsks = Maybe<PreSharedKeyExtension2>.None;
        if (sessions.Any())
        {
            var pskExtension = PskBuilder.CreateIdentities(sessions.ToArray());
            extensions.Add(pskExtension);
            offeredPsks = (Maybe<PreSharedKeyExtension2>)pskExtension;
        }
        // ToArray copies the list, so nothing added to extensions after this line reaches the
        // message.
        var clientHello = new ClientHelloMessage((ProtocolVersion)771, random, sessionId, message.SupportedGroups, (ByteSegment<byte>)new byte[1], (ByteSegment<Extension>)extensions.ToArray(), offeredPsks);
        var mergedHello = settings.Parameters.Match(parameters => ClientHelloMerger.ApplyParameters(clientHello, parameters), () => clientHello);
        // Binders are added only when the merged hello reports a pre-shared key.
        if (!mergedHello.HasPresharedKey) { return mergedHello; }
        return AddPreSharedKeyBinders(mergedHello, offeredPsks, sessions);
    }

    private Tls13Result<ClientHelloMessage> AddPreSharedKeyBinders(ClientHelloMessage clientHello, Maybe<PreSharedKeyExtension2> offeredPsks, IEnumerable<ResumableSession> sessions)
    {
        // The hello as built so far is serialized into its own Binders property before PskBuilder
        // builds the resumption offer from it.
        var serialized = Serializer.Serialize(clientHello);
        clientHello.Binders = serialized;

        // Reads offeredPsks.Value, so it relies on CreateClientHello having set it.
        var pskExtension = offeredPsks.Value;
        PreSharedKeyExtension offered = pskExtension.OfferedPsks;
        var offer = PskBuilder.CreateResumptionOffer(clientHello, sessions, offered.Identities, recordProtocol, signatureCreator);
        return ObservableExtensions.Select(offer, resumption =>
        {
            // Tickets with early secrets are appended to Alerts, and the caller receives the
            // offer's new hello, not the one passed in.
            Alerts.AddRange(resumption.TicketsWithEarlySecrets);
            return resumption.NewClientHelloMessage;
        });
    }

    private static ByteSegment<ProtocolVersion> GetSupportedVersions(HandshakeSettings settings)
    {
        ByteSegment<ProtocolVersion> builtinProtocol = settings.SupportedVersions;
        // The configured list is returned unchanged, but a missing 772 throws TlsException instead
        // of producing an error result.
        if (!builtinProtocol.Contains((ProtocolVersion)772)) { throw new TlsException($"TLS 1.3 was not enabled."); }
        return builtinProtocol;
    }
}
