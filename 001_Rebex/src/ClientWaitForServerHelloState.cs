/*
 * Checks a server's reply to the client hello and either moves the client forward or sends a new
 * hello. BuildResult sends a retry request to ValidateServerHelloMessage, which checks it, makes a
 * key share for the group the server picked, keeps any cookie, keeps only the resumption tickets
 * that match the chosen hash and returns a new ClientHello while staying in this state. A normal
 * reply goes through version, extension, session ID, cipher suite, key share and PSK checks. It
 * then stores the hash context, the key schedules and the pending PSK in inherited state, logs the
 * result and moves to the next state with a cipher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebex;
using Rebex.Net;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Security.Cryptography;

internal class ClientWaitForServerHelloState : HandshakeConnectionStateBase
{
    /// <summary>
    /// Error texts for failed checks; each is appended to a "ClientWaitForServerHelloState/method -
    /// " prefix when a Tls13Error is built.
    /// </summary>
    private const string InvalidSupportedVersionsCount = "SupportedVersions extension - invalid number of extensions (expected 1).";
    private const string MissingSelectedVersion = "SupportedVersions extension - SupportedVersions does not have valid SelectedVersion property.";
    private const string ExpectedTls13Version = "SupportedVersions extension - expected Tls13 version.";
    private const string HelloRetryAlreadyProcessed = "HelloRetryRequest message - received HelloRetryRequestMessage, but one was already processed.";
    private const string InvalidCookieCount = "Cookie extension - invalid number of extensions (expected max 1).";
    private const string UnexpectedKeyShareEntry = "KeyShare extension - unexpected KeyShareEntry. KeyShareClientHello extension does not allow server entry.";
    private const string InvalidKeyShareCount = "KeyShare extension - invalid number of extensions (expected 1).";
    private const string InvalidPreSharedKeyCount = "PresharedKey extension - invalid number of extensions (expected 1).";
    private const string SelectedGroupMismatch = "KeyShare extension - KeyShareHelloRetryRequest.SelectedGroup != KeyShareServerHello.ServerShare.Group.";
    private const string UnexpectedCompressionMethod = "ServerHello message - unexpected LegacyCompressionMethod value.";
    private const string UnexpectedCipherSuite = "ServerHello message - unexpected CipherSuite value. ClientHello does not allow cipher suite.";
    private const string OldTlsVersionFlag = "ServerHello message - found old TLS version flag in the Random value.";
    private const string UnexpectedLegacySessionId = "ServerHello message - unexpected LegacySessionIdEcho value. ClientHello has different LegacySessionId value.";
    private const string AlpnNotAllowed = "AppLayerProtocolNegotiation extension is not allowed in ServerHello message.";
    private const string PreSharedKeyNotAllowed = "PresharedKey extension is not allowed in ServerHello message.";
    private const string SelectedIdentityOutOfRange = "PresharedKeyExtension.SelectedIdentity out of range.";
    private const string PskHashMismatch = "Server hash algorithm in cipher suite does not match PSK ticket hash algorithm.";
    private const string PskDheKeNotAllowed = "ClientHello does not allow PskDHeKe in the PskKeyExchangeModesExtension, but ServerHello contains KeyServerShare extension.";
    private const string PskOnlyKeNotAllowed = "ClientHello does not allow Psk(only)ke in the PskKeyExchangeModesExtension, but ServerHello does not contain KeyServerShare extension.";

    /// <summary>
    /// Passed to PskBuilder when a retry ClientHello with resumption tickets is built.
    /// </summary>
    private readonly ISignatureCreator signatureCreator;
    /// <summary>
    /// Maps a cipher suite to its hash algorithm id and creates hashing algorithms and hash
    /// contexts; the ticket filtering and PSK checks depend on this mapping.
    /// </summary>
    private readonly IHashProvider2 hashProvider;
    /// <summary>
    /// Builds the handshake key schedule from the early schedule, the current hash context and the
    /// shared key material.
    /// </summary>
    private readonly IKeyScheduler keyScheduler;
    /// <summary>
    /// Supplies a fresh key pair for the group a retry request selects.
    /// </summary>
    private readonly IPrivateKeyProvider privateKeyProvider;

    public ClientWaitForServerHelloState(ISessionTable stateFactory, HandshakeConnectionStateBase previousState, CipherSuite serializer, IPrivateKeyProvider privateKeyProvider, IHashProvider2 hashProvider, IKeyScheduler keyScheduler, ISignatureCreator signatureCreator)
        : base(stateFactory, serializer, previousState, CertificateProfile.Profile2)
    {
        this.privateKeyProvider = privateKeyProvider;
        this.hashProvider = hashProvider;
        this.keyScheduler = keyScheduler;
        this.signatureCreator = signatureCreator;
    }

    /// <summary>
    /// Each step of the chain receives the values carried by the anonymous objects before it, so
    /// the order of steps is the order of the data they depend on. The hash context is stored
    /// before the early schedule reads HashService. The server hello reaches
    /// ProcessHandshakeMessage only after that, and before the handshake schedule is built from
    /// HashService.
    /// </summary>
    protected override Tls13Result<StateTransition> BuildResult(ServerHelloMessage serverHello)
    {
        // A retry request takes the separate path, which sends a new ClientHello instead of moving
        // to the next state.
        if (serverHello.IsRetryRequest)
            return ValidateServerHelloMessage(serverHello);

        // Version must be a single TLS 1.3 entry, and ALPN must not appear here; only the version
        // is carried forward.
        var versionChecked = ObservableExtensions.SelectManyWithResult(
            CheckServerHelloVersion(serverHello),
            version => CheckAlpnExtensionNotPresent(serverHello),
            (version, alpnChecked) => version);
        // The most recent ClientHello is the one the server is answering, which matters after a
        // retry has replaced the first one.
        var withClientHello = ObservableExtensions.SelectManyWithResult(
            versionChecked,
            version => ObservableExtensions.ToDeferred(GetMessagesOfType<ClientHelloMessage>().Last()),
            (version, clientHello) => new { Version = version, ClientHello = clientHello });
        var withFirstClientHello = ObservableExtensions.SelectManyWithResult(
            withClientHello,
            state => ObservableExtensions.ToDeferred(GetMessagesOfType<ClientHelloMessage>().First()),
            (state, firstClientHello) => state);
        // Session ID echo, compression and cipher suite are checked against that ClientHello; the
        // accepted suite is carried forward.
        var withCipherSuite = ObservableExtensions.SelectManyWithResult(
            withFirstClientHello,
            state => CheckServerHelloParameters(serverHello, state.ClientHello),
            (state, cipherSuite) => new { state.Version, state.ClientHello, CipherSuite = cipherSuite });
        // Yields the optional server key share and the optional PSK ticket the server selected.
        var withKeyShare = ObservableExtensions.SelectManyWithResult(
            withCipherSuite,
            state => ParseServerKeyShare(serverHello, state.ClientHello),
            (state, keyShare) => new { state.Version, state.ClientHello, state.CipherSuite, KeyShare = keyShare });
        // PSK checks run only when a PSK was selected; with no PSK both pass unchanged.
        var pskModeChecked = ObservableExtensions.SelectManyWithResult(
            withKeyShare,
            state => CheckServerRespectsClientPskExchangeMode(state.KeyShare, state.ClientHello),
            (state, modeChecked) => state);
        var pskHashChecked = ObservableExtensions.SelectManyWithResult(
            pskModeChecked,
            state => CheckPskHashCompatibility(state.KeyShare.SelectedPsk, state.CipherSuite),
            (state, hashChecked) => state);
        // Single() requires the ClientHello to hold exactly one KeyShare and one SupportedGroups
        // extension; anything else throws rather than producing an error result.
        var withClientExtensions = ObservableExtensions.Select(
            pskHashChecked,
            state => new
            {
                state.Version,
                state.ClientHello,
                state.CipherSuite,
                state.KeyShare,
                ClientKeyShare = state.ClientHello.GetExtensions(ExtensionType.KeyShare).Single().As<KeyShareClientHelloExtension>(),
                SupportedGroups = state.ClientHello.GetExtensions(ExtensionType.SupportedGroups).Single().As<SupportedGroupsExtension>()
            });
        // The server's group must be one the client listed, and after a retry request it must
        // equal the group that request selected.
        var keyShareChecked = ObservableExtensions.SelectManyWithResult(
            withClientExtensions,
            state => CheckServerKeyShare(state.KeyShare.KeyShare, state.SupportedGroups),
            (state, shareChecked) => state);
        // The selected PSK, or None, is stored in PendingAlert before any key schedule is built.
        var pskStored = ObservableExtensions.SelectManyWithResult(
            keyShareChecked,
            state => SetPendingPsk(state.KeyShare.SelectedPsk),
            (state, stored) => state);
        var withHashContext = ObservableExtensions.SelectManyWithResult(
            pskStored,
            state => CreateHashContext(state.CipherSuite),
            (state, hashContext) => new { state.Version, state.CipherSuite, state.KeyShare, HashContext = hashContext });
        var hashContextStored = ObservableExtensions.SelectManyWithResult(
            withHashContext,
            state => SetHashContext(state.HashContext),
            (state, stored) => state);
        // With a PSK the ticket's own schedule is reused; otherwise a new early schedule is
        // derived.
        var withEarlySchedule = ObservableExtensions.SelectManyWithResult(
            hashContextStored,
            state => CreateEarlyKeySchedule(state.KeyShare),
            (state, earlySchedule) => new { state.Version, state.CipherSuite, state.KeyShare, EarlySchedule = earlySchedule });
        var serverHelloProcessed = ObservableExtensions.SelectManyWithResult(
            withEarlySchedule,
            state => ProcessHandshakeMessage(serverHello),
            (state, processed) => state);
        // Needs the private key registered for the server's group; the key shares are cleared
        // afterwards.
        var handshakeScheduled = ObservableExtensions.SelectManyWithResult(
            serverHelloProcessed,
            state => CreateHandshakeKeySchedule(state.EarlySchedule, state.KeyShare.KeyShare, state.CipherSuite),
            (state, handshakeSchedule) => state);
        // A PSK-only reply has no server share, so the group is NamedGroup.None; that value is
        // then logged and passed to CreateCipher.
        var withGroup = ObservableExtensions.Select(
            handshakeScheduled,
            state => new
            {
                state.Version,
                state.CipherSuite,
                state.KeyShare,
                Group = state.KeyShare.KeyShare.Match<NamedGroup>(share => share.ServerShare.Group, () => NamedGroup.None)
            });
        // LogNegotiation always returns Unit; it sits in a Select only so that logging happens at
        // this point in the chain.
        var logged = ObservableExtensions.Select(
            withGroup,
            state => new
            {
                state.Version,
                state.CipherSuite,
                state.Group,
                Logged = LogNegotiation(state.KeyShare, state.Version, state.Group, state.CipherSuite)
            });
        var withCipher = ObservableExtensions.Select(
            logged,
            state => TlsValueHelper.CreateCipher(state.Version, state.Group, state.CipherSuite));
        // Moves to the next state built with CertificateProfile.Profile3 and hands over the
        // negotiated cipher.
        return ObservableExtensions.Select(
            withCipher,
            cipher => new StateTransition(StateFactory.AttachSession(this, CertificateProfile.Profile3), (Maybe<TlsCipher>)cipher));
    }

    /// <summary>
    /// Handles a retry request. The message is processed before CheckIsFirstHelloRetry counts
    /// server hellos. Then the selected group and cookie are checked, and the earlier ClientHello
    /// is reduced to a hashed form. A new ClientHello with the new key share is built, serialized
    /// and processed. The returned transition keeps this state and carries the new ClientHello to
    /// send.
    /// </summary>
    protected virtual Tls13Result<StateTransition> ValidateServerHelloMessage(ServerHelloMessage serverHello)
    {
        var processed = ObservableExtensions.SelectManyWithResult(
            CheckServerHelloVersion(serverHello),
            version => ProcessHandshakeMessage(serverHello),
            (version, processedMessage) => version);
        var firstRetryChecked = ObservableExtensions.SelectManyWithResult(
            processed,
            version => CheckIsFirstHelloRetry(),
            (version, firstRetry) => version);
        // The latest ClientHello supplies the fields to copy and the extensions to keep.
        var withClientHello = ObservableExtensions.SelectManyWithResult(
            firstRetryChecked,
            version => ObservableExtensions.ToDeferred(GetMessagesOfType<ClientHelloMessage>().Last()),
            (version, clientHello) => clientHello);
        var withCipherSuite = ObservableExtensions.SelectManyWithResult(
            withClientHello,
            clientHello => CheckServerHelloParameters(serverHello, clientHello),
            (clientHello, cipherSuite) => new { ClientHello = clientHello, CipherSuite = cipherSuite });
        var withRetryKeyShare = ObservableExtensions.SelectManyWithResult(
            withCipherSuite,
            state => ParseHelloRetryKeyShare(serverHello),
            (state, retryKeyShare) => new { state.ClientHello, state.CipherSuite, RetryKeyShare = retryKeyShare });
        // SingleOrDefault lets the client key share be absent here, while SupportedGroups must
        // occur exactly once or Single() throws.
        var withClientExtensions = ObservableExtensions.Select(
            withRetryKeyShare,
            state => new
            {
                state.ClientHello,
                state.CipherSuite,
                state.RetryKeyShare,
                ClientKeyShare = state.ClientHello.GetExtensions(ExtensionType.KeyShare).SingleOrDefault(),
                SupportedGroups = state.ClientHello.GetExtensions(ExtensionType.SupportedGroups).Single().As<SupportedGroupsExtension>()
            });
        // The selected group must be one the client supports, and it must not be one the client
        // already sent a share for.
        var groupChecked = ObservableExtensions.SelectManyWithResult(
            withClientExtensions,
            state => CheckHelloRetryKeyShare(state.RetryKeyShare, state.SupportedGroups),
            (state, selectedGroupChecked) => state);
        var clientSharesChecked = ObservableExtensions.SelectManyWithResult(
            groupChecked,
            state => CheckHelloRetryKeyShareRespectsClientKeyShares(state.RetryKeyShare, state.ClientKeyShare),
            (state, sharesChecked) => state);
        var withCookie = ObservableExtensions.SelectManyWithResult(
            clientSharesChecked,
            state => TryParseServerCookie(serverHello),
            (state, cookie) => new { state.ClientHello, state.CipherSuite, state.RetryKeyShare, Cookie = cookie });
        // Materialized once, because BuildRetryExtensions creates a key and registers it with the
        // start message on every enumeration.
        var withExtensions = ObservableExtensions.Select(
            withCookie,
            state => new
            {
                state.ClientHello,
                state.CipherSuite,
                Extensions = BuildRetryExtensions(state.ClientHello, state.Cookie, state.RetryKeyShare).ToArray()
            });
        // The hash algorithm comes from the cipher suite the server chose, so the truncated hash
        // and the ticket filter use the same algorithm.
        var withHashAlgorithm = ObservableExtensions.Select(
            withExtensions,
            state => new
            {
                state.ClientHello,
                state.CipherSuite,
                state.Extensions,
                HashAlgorithm = hashProvider.GetAlgorithmId(state.CipherSuite)
            });
        // The hashed form replaces the original ClientHello from here on; its fields and encoding
        // feed CreateRetryClientHello.
        var withHashedClientHello = ObservableExtensions.SelectManyWithResult(
            withHashAlgorithm,
            state => ComputeTruncatedHash(state.ClientHello, state.HashAlgorithm),
            (state, hashedClientHello) => new { state.CipherSuite, state.Extensions, HashedClientHello = hashedClientHello });
        var withNewClientHello = ObservableExtensions.SelectManyWithResult(
            withHashedClientHello,
            state => CreateRetryClientHello(state.HashedClientHello, serverHello, state.CipherSuite, (ByteSegment<Extension>)state.Extensions),
            (state, newClientHello) => newClientHello);
        var withEncoded = ObservableExtensions.SelectManyWithResult(
            withNewClientHello,
            newClientHello => SerializeMessage(newClientHello),
            (newClientHello, encoded) => new { NewClientHello = newClientHello, Encoded = encoded });
        // The encoded new hello is processed before the transition is returned, and the transition
        // itself does not change state.
        return ObservableExtensions.SelectManyWithResult(
            withEncoded,
            state => ProcessHandshakeMessage(state.Encoded),
            (state, processedMessage) => new StateTransition((IMessageTree)this, (HandshakeMessage)state.NewClientHello));
    }

    /// <summary>
    /// With no PSK selected the check passes at once. With a PSK it compares the modes the client
    /// offered in its PskKeyExchangeModes extension with whether the server sent a key share.
    /// Single() requires that extension to be present when a PSK was selected.
    /// </summary>
    private static Tls13Result<Unit> CheckServerRespectsClientPskExchangeMode(ServerKeyShareResult keyShare, ClientHelloMessage clientHello)
    {
        return keyShare.SelectedPsk.Match<Tls13Result<Unit>>(
            psk =>
            {
                KeyExchangeModesExtension modes = clientHello.GetExtensions(ExtensionType.PskKeyExchangeModes).Single().As<KeyExchangeModesExtension>();
                Maybe<KeyShareServerHelloExtension> serverKeyShare = keyShare.KeyShare;
                if (modes.SupportsPskDheKe() && !modes.SupportsPskOnly() && serverKeyShare.HasValue)
                    return (Tls13Result<Unit>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkServerRespectsClientPskExchangeMode - " + PskDheKeNotAllowed);
                if (!modes.SupportsPskDheKe() && modes.SupportsPskOnly() && !serverKeyShare.HasValue)
                    return (Tls13Result<Unit>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkServerRespectsClientPskExchangeMode - " + PskOnlyKeNotAllowed);
                return ObservableExtensions.ToDeferred(Unit.Default);
            },
            () => (Tls13Result<Unit>)Unit.Default);
    }

    /// <summary>
    /// Writes the protocol version, group and cipher suite at Info level, and adds a PSK resumption
    /// note when a ticket was selected. Returns Unit so it can sit inside a Select step.
    /// </summary>
    private Unit LogNegotiation(ServerKeyShareResult keyShare, ProtocolVersion version, NamedGroup group, CipherSuite2 cipherSuite)
    {
        // The lambda defers formatting, so the description strings are built only if the logger
        // accepts the message.
        LogHelper.Write(Logger, LogLevel.Info, "TLS", () => StringFormatter.Format(
            "Negotiating {0}, {1}, {2}.",
            TlsValueHelper.GetProtocolVersionDisplayName(version),
            TlsValueHelper.GetNamedGroupDescription(group),
            TlsValueHelper.GetCipherSuiteDescription(cipherSuite)));
        if (keyShare.SelectedPsk.HasValue)
        {
            ResumableSession session = keyShare.SelectedPsk.Value.SessionTicket;
            Logger.Write(LogLevel.Info, "TLS", "Trying to resume session using PSK ticket.");
            // Ticket creation and expiry times are formatted only when the Verbose level is
            // enabled.
            if (LogHelper.IsEnabled(Logger, LogLevel.Verbose))
            {
                string message = StringFormatter.Format(
                    "PSK session ticket (created: {0:yyyy-MM-dd HH:mm:ss}, valid to: {1:yyyy-MM-dd HH:mm:ss}).",
                    session.CreationDate,
                    session.ValidTo);
                Logger.Write(LogLevel.Debug, "TLS", message);
            }
        }
        return Unit.Default;
    }

    /// <summary>
    /// Rejects a reply for which IsHelloRetryRequest() is true. It then requires exactly one
    /// SupportedVersions extension holding a single version equal to Tls13. Example: two
    /// SupportedVersions extensions fail with InvalidSupportedVersionsCount, and a lone entry
    /// listing several versions fails with MissingSelectedVersion.
    /// </summary>
    private static Tls13Result<ProtocolVersion> CheckServerHelloVersion(ServerHelloMessage serverHello)
    {
        if (serverHello.IsHelloRetryRequest())
            return (Tls13Result<ProtocolVersion>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkServerHelloVersion - " + OldTlsVersionFlag);
        IEnumerable<Extension> versions = serverHello.GetExtensions(ExtensionType.SupportedVersions);
        if (!versions.Any() || versions.Count() > 1)
            return (Tls13Result<ProtocolVersion>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkServerHelloVersion - " + InvalidSupportedVersionsCount);
        SupportedVersionsExtension supportedVersions = versions.Single().As<SupportedVersionsExtension>();
        if (!supportedVersions.IsSingleVersion)
            return (Tls13Result<ProtocolVersion>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkServerHelloVersion - " + MissingSelectedVersion);
        if (supportedVersions.SingleVersion != ProtocolVersion.Tls13)
            return (Tls13Result<ProtocolVersion>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkServerHelloVersion - " + ExpectedTls13Version);
        return (Tls13Result<ProtocolVersion>)supportedVersions.SingleVersion;
    }

    /// <summary>
    /// The hashing algorithm is disposed when the call returns, so ComputeTruncatedHash must finish
    /// using it before then.
    /// </summary>
    private Tls13Result<ClientHelloMessage> ComputeTruncatedHash(ClientHelloMessage clientHello, HashingAlgorithmId hashAlgorithmId)
    {
        using (HashingAlgorithm hashAlgorithm = hashProvider.GetAlgorithm(hashAlgorithmId))
        {
            return (Tls13Result<ClientHelloMessage>)clientHello.ComputeTruncatedHash(hashAlgorithm);
        }
    }

    /// <summary>
    /// Session ID echo first, then compression, then cipher suite; the first failure decides which
    /// error is reported, and only the cipher suite is returned.
    /// </summary>
    private static Tls13Result<CipherSuite2> CheckServerHelloParameters(ServerHelloMessage serverHello, ClientHelloMessage clientHello)
    {
        var compressionChecked = ObservableExtensions.SelectManyWithResult(
            CheckLegacySession(serverHello, clientHello),
            sessionChecked => CheckCompressionMethod(serverHello),
            (sessionChecked, compression) => compression);
        return ObservableExtensions.SelectManyWithResult(
            compressionChecked,
            compression => CheckCipherSuites(serverHello, clientHello),
            (compression, cipherSuite) => cipherSuite);
    }

    /// <summary>
    /// Runs after ProcessHandshakeMessage in the retry path, so exactly one server hello is
    /// expected, this retry request. A second retry request makes the count 2 and fails with an
    /// unexpected-message error.
    /// </summary>
    private Tls13Result<Unit> CheckIsFirstHelloRetry()
    {
        if (GetMessagesOfType<ServerHelloMessage>().Count() == 1)
            return ObservableExtensions.ToDeferred(Unit.Default);
        return (Tls13Result<Unit>)Tls13Error.UnexpectedMessageWithMessage("ClientWaitForServerHelloState/checkIsFirstHelloRetry - " + HelloRetryAlreadyProcessed);
    }

    /// <summary>
    /// Creates a key for the selected group and registers it with the single
    /// ClientStartHandshakeMessage, where CreateHandshakeKeySchedule later looks it up by group.
    /// The old KeyShare, EarlyData and PreSharedKey extensions are dropped. The rest are kept in
    /// order, followed by a key share with one entry and then the cookie if there is one. Any PSK
    /// extension is appended later, so it ends up last.
    /// </summary>
    private IEnumerable<Extension> BuildRetryExtensions(ClientHelloMessage clientHello, Maybe<CookieExtension> cookie, KeyShareHelloRetryRequestExtension retryKeyShare)
    {
        NamedGroup group = retryKeyShare.SelectedGroup;
        // GetValue assumes the start message exists; each call adds one more key share to it.
        ClientStartHandshakeMessage startMessage = GetSingleMessageOfType<ClientStartHandshakeMessage>().Value;
        AsymmetricKeyHolder key = privateKeyProvider.GetKey(group);
        startMessage.AddKeyShare(new ResourceHandle(key, group));
        IEnumerable<Extension> retained = ((IEnumerable<Extension>)clientHello.Extensions).Where(
            extension => extension.Type != ExtensionType.KeyShare
                && extension.Type != ExtensionType.EarlyData
                && extension.Type != ExtensionType.PreSharedKey);
        KeyShareEntry[] entries = new KeyShareEntry[] { new KeyShareEntry(retryKeyShare.SelectedGroup, key.PublicKey) };
        IEnumerable<Extension> extensions = ArrayUtils.Append(retained, (Extension)new KeyShareClientHelloExtension((ByteSegment<KeyShareEntry>)entries));
        return cookie.Match<IEnumerable<Extension>>(
            serverCookie => ArrayUtils.Append(extensions, (Extension)serverCookie),
            () => extensions);
    }

    /// <summary>
    /// At most one cookie is allowed. None is returned when there is no cookie, so
    /// BuildRetryExtensions can leave it out. Example: two Cookie extensions fail, and zero gives
    /// None.
    /// </summary>
    private static Tls13Result<Maybe<CookieExtension>> TryParseServerCookie(ServerHelloMessage serverHello)
    {
        IEnumerable<Extension> cookies = serverHello.GetExtensions(ExtensionType.Cookie);
        if (cookies.Count() > 1)
            return (Tls13Result<Maybe<CookieExtension>>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/tryParseServerCookie - " + InvalidCookieCount);
        Extension cookie = cookies.SingleOrDefault();
        Maybe<CookieExtension> result;
        if (cookie != null)
            result = MaybeFactory.Some(cookie.As<CookieExtension>());
        else
            result = MaybeFactory.None<CookieExtension>();
        return (Tls13Result<Maybe<CookieExtension>>)result;
    }

    /// <summary>
    /// The server must not ask for a group the client already sent a share for. Example: if the
    /// first hello carried a share for group A, a retry request selecting A is rejected.
    /// </summary>
    private static Tls13Result<Unit> CheckHelloRetryKeyShareRespectsClientKeyShares(KeyShareHelloRetryRequestExtension retryKeyShare, Extension clientKeyShare)
    {
        KeyShareClientHelloExtension clientShares = clientKeyShare.As<KeyShareClientHelloExtension>();
        if (((IEnumerable<KeyShareEntry>)clientShares.Entries).Any(entry => entry.Group.Equals(retryKeyShare.SelectedGroup)))
            return (Tls13Result<Unit>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkHelloRetryKeyShareRespectsClientKeyShares - " + UnexpectedKeyShareEntry);
        return (Tls13Result<Unit>)Unit.Default;
    }

    /// <summary>
    /// Requires exactly one KeyShare extension; it is read in its retry-request form. Also used by
    /// CheckServerKeyShare to read the selected group of an earlier retry request.
    /// </summary>
    private static Tls13Result<KeyShareHelloRetryRequestExtension> ParseHelloRetryKeyShare(ServerHelloMessage serverHello)
    {
        IEnumerable<Extension> keyShares = serverHello.GetExtensions(ExtensionType.KeyShare);
        if (keyShares.Count() != 1)
            return (Tls13Result<KeyShareHelloRetryRequestExtension>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/parseHelloRetryKeyShare - " + InvalidKeyShareCount);
        KeyShareHelloRetryRequestExtension retryKeyShare = keyShares.First().As<KeyShareHelloRetryRequestExtension>();
        return (Tls13Result<KeyShareHelloRetryRequestExtension>)retryKeyShare;
    }

    /// <summary>
    /// The selected group must appear in the client's SupportedGroups list, otherwise the request
    /// is rejected as illegal.
    /// </summary>
    private static Tls13Result<Unit> CheckHelloRetryKeyShare(KeyShareHelloRetryRequestExtension retryKeyShare, SupportedGroupsExtension supportedGroups)
    {
        if (!((IEnumerable<NamedGroup>)supportedGroups.Groups).Any(group => group.Equals(retryKeyShare.SelectedGroup)))
            return (Tls13Result<Unit>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkHelloRetryKeyShare - " + UnexpectedKeyShareEntry);
        return (Tls13Result<Unit>)Unit.Default;
    }

    /// <summary>
    /// The context depends on the cipher suite's hash and becomes HashService once SetHashContext
    /// runs.
    /// </summary>
    private Tls13Result<IHashContext> CreateHashContext(CipherSuite2 cipherSuite)
    {
        IHashContext hashContext = hashProvider.CreateHash(cipherSuite);
        return ObservableExtensions.ToDeferred(hashContext);
    }

    /// <summary>
    /// CreateEarlyKeySchedule and CreateHandshakeKeySchedule call HashService.GetValue(), so this
    /// must run before them.
    /// </summary>
    private Tls13Result<Unit> SetHashContext(IHashContext hashContext)
    {
        HashService = MaybeFactory.Some(hashContext);
        return (Tls13Result<Unit>)Unit.Default;
    }

    /// <summary>
    /// Looks for an earlier retry request among stored server hellos; SingleOrDefault assumes at
    /// most one, which CheckIsFirstHelloRetry enforces. A share's group must be one the client
    /// supports and must match the retry's selected group. Example: a retry selected group B, and
    /// the final reply shares group C, so it fails with SelectedGroupMismatch.
    /// </summary>
    private Tls13Result<Unit> CheckServerKeyShare(Maybe<KeyShareServerHelloExtension> keyShare, SupportedGroupsExtension supportedGroups)
    {
        ServerHelloMessage helloRetryRequest = GetMessagesOfType<ServerHelloMessage>().SingleOrDefault(message => message.IsRetryRequest);
        return keyShare.Match<Tls13Result<Unit>>(
            share =>
            {
                NamedGroup selectedGroup = share.ServerShare.Group;
                if (!((IEnumerable<NamedGroup>)supportedGroups.Groups).Any(group => group.Equals(selectedGroup)))
                    return (Tls13Result<Unit>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkServerKeyShare - " + UnexpectedKeyShareEntry);
                if (helloRetryRequest == null)
                    return (Tls13Result<Unit>)Unit.Default;
                return ObservableExtensions.Bind<KeyShareHelloRetryRequestExtension, Unit>(
                    ParseHelloRetryKeyShare(helloRetryRequest),
                    retryKeyShare =>
                    {
                        if (selectedGroup != retryKeyShare.SelectedGroup)
                            return (Tls13Result<Unit>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkServerKeyShare - " + SelectedGroupMismatch);
                        return (Tls13Result<Unit>)Unit.Default;
                    });
            },
            () =>
            {
                // A reply with no key share after a retry request also counts as a group mismatch.
                if (helloRetryRequest != null)
                    return (Tls13Result<Unit>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkServerKeyShare - " + SelectedGroupMismatch);
                return (Tls13Result<Unit>)Unit.Default;
            });
    }

    /// <summary>
    /// Pairs the private key registered for the server's group with the server's public
    /// key-exchange bytes. With no server share, both the key and the group stay empty, as for
    /// PSK-only resumption. The result is stored in KeySchedule and also returned.
    /// </summary>
    private Tls13Result<CipherSuiteDescriptor> CreateHandshakeKeySchedule(CipherSuiteDescriptor earlySchedule, Maybe<KeyShareServerHelloExtension> keyShare, CipherSuite2 cipherSuite)
    {
        ClientStartHandshakeMessage startMessage = GetSingleMessageOfType<ClientStartHandshakeMessage>().Value;
        try
        {
            NamedGroup? group = null;
            Maybe<AsymmetricKeyHolder> keyAlgorithm = Maybe<AsymmetricKeyHolder>.None;
            keyShare.Switch(
                share =>
                {
                    group = share.ServerShare.Group;
                    // The start message must hold a share for this group; CheckServerKeyShare has
                    // already tied the group to the client's list or the retry's choice.
                    ResourceHandle handle = startMessage.GetKeyShare(group.Value);
                    keyAlgorithm = (Maybe<AsymmetricKeyHolder>)new AsymmetricKeyHolder(handle.Resource.AlgorithmId, handle.Resource.PrivateKey, share.ServerShare.KeyExchange);
                },
                () => { });
            CipherSuiteDescriptor schedule = keyScheduler.CreateHandshakeSchedule(earlySchedule, HashService.Value, keyAlgorithm, group, cipherSuite);
            KeySchedule = (Maybe<CipherSuiteDescriptor>)schedule;
            return (Tls13Result<CipherSuiteDescriptor>)schedule;
        }
        finally
        {
            // Key shares are cleared whether scheduling succeeds or throws, so private keys are
            // not kept for later handshake steps.
            startMessage.ClearKeyShares();
        }
    }

    /// <summary>
    /// A selected PSK supplies its stored KeyScheduleResult. Otherwise a schedule is derived from
    /// Verification and a fresh byte array whose length is the hash context's State. The value is
    /// stored in KeySchedule before it is returned.
    /// </summary>
    private Tls13Result<CipherSuiteDescriptor> CreateEarlyKeySchedule(ServerKeyShareResult keyShare)
    {
        IHashContext hashContext = HashService.Value;
        CipherSuiteDescriptor schedule = keyShare.SelectedPsk.Match<CipherSuiteDescriptor>(
            psk => psk.KeyScheduleResult,
            () => keyScheduler.Schedule(Verification, new Ikm((ByteSegment<byte>)new byte[(int)hashContext.State]), hashContext));
        KeySchedule = (Maybe<CipherSuiteDescriptor>)schedule;
        return (Tls13Result<CipherSuiteDescriptor>)KeySchedule.Value;
    }

    /// <summary>
    /// Collects the optional PSK choice and the optional key share. A PSK reply is refused with a
    /// user-cancel error unless the ClientHello's PSK is finalized. A key share is required without
    /// a PSK and optional with one, but if present there must be exactly one.
    /// </summary>
    private Tls13Result<ServerKeyShareResult> ParseServerKeyShare(ServerHelloMessage serverHello, ClientHelloMessage clientHello)
    {
        IEnumerable<Extension> keyShareExtensions = serverHello.GetExtensions(ExtensionType.KeyShare);
        IEnumerable<Extension> pskExtensions = serverHello.GetExtensions(ExtensionType.PreSharedKey);
        bool pskExchangeMode = pskExtensions.Any();
        if (!clientHello.IsPskFinalized && pskExchangeMode)
            return (Tls13Result<ServerKeyShareResult>)Tls13Error.UnsupportedExtensionWithMessage("ClientWaitForServerHelloState/parseServerKeyShare - " + PreSharedKeyNotAllowed);
        Maybe<PskTicketWithKeySchedule> serverPskSelection = Maybe<PskTicketWithKeySchedule>.None;
        if (pskExchangeMode)
        {
            if (pskExtensions.Count() != 1)
                return (Tls13Result<ServerKeyShareResult>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/parseServerKeyShare - " + InvalidPreSharedKeyCount);
            PreSharedKeyExtension2 pskExtension = pskExtensions.First().As<PreSharedKeyExtension2>();
            // The index selects from Alerts, the ticket list offered to the server. Example: with
            // two tickets, index 1 is accepted and index 2 is out of range.
            ushort selectedIdentity = pskExtension.SelectedIndex;
            if (selectedIdentity >= ((IEnumerable<PskTicketWithKeySchedule>)Alerts).Count())
                return (Tls13Result<ServerKeyShareResult>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/parseServerKeyShare - " + SelectedIdentityOutOfRange);
            PskTicketWithKeySchedule presharedKey = Alerts[selectedIdentity];
            // The chosen ticket is marked as used as soon as the server picks it, before any later
            // check can fail.
            presharedKey.SessionTicket.TryMarkAsUsed();
            serverPskSelection = (Maybe<PskTicketWithKeySchedule>)presharedKey;
        }
        Maybe<KeyShareServerHelloExtension> keyShareMessage = Maybe<KeyShareServerHelloExtension>.None;
        // Without a PSK the server must send a key share, so zero shares fail the count check
        // below.
        if (!pskExchangeMode || keyShareExtensions.Any())
        {
            if (keyShareExtensions.Count() != 1)
                return (Tls13Result<ServerKeyShareResult>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/parseServerKeyShare - " + InvalidKeyShareCount);
            keyShareMessage = (Maybe<KeyShareServerHelloExtension>)keyShareExtensions.First().As<KeyShareServerHelloExtension>();
        }
        ServerKeyShareResult result = new ServerKeyShareResult();
        result.KeyShare = keyShareMessage;
        result.SelectedPsk = serverPskSelection;
        return new Tls13Result<ServerKeyShareResult>(result);
    }

    /// <summary>
    /// Any value other than 0 is rejected.
    /// </summary>
    private static Tls13Result<Unit> CheckCompressionMethod(ServerHelloMessage serverHello)
    {
        if (serverHello.CompressionMethod != 0)
            return (Tls13Result<Unit>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkCompressionMethod - " + UnexpectedCompressionMethod);
        return (Tls13Result<Unit>)Unit.Default;
    }

    /// <summary>
    /// The server's suite must be one the client offered. Example: the client offered two suites,
    /// and the server answers with a third, so the reply is rejected.
    /// </summary>
    private static Tls13Result<CipherSuite2> CheckCipherSuites(ServerHelloMessage serverHello, ClientHelloMessage clientHello)
    {
        if (!((IEnumerable<ushort>)clientHello.CipherSuites).Contains(serverHello.CipherSuite))
            return (Tls13Result<CipherSuite2>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkCipherSuites" + UnexpectedCipherSuite);
        return (Tls13Result<CipherSuite2>)(CipherSuite2)serverHello.CipherSuite;
    }

    private static Tls13Result<Unit> CheckAlpnExtensionNotPresent(ServerHelloMessage serverHello)
    {
        if (serverHello.HasExtension(ExtensionType.ApplicationLayerProtocolNegotiation))
            return (Tls13Result<Unit>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkAlpnExtensionNotPresent - " + AlpnNotAllowed);
        return (Tls13Result<Unit>)Unit.Default;
    }

    /// <summary>
    /// Lengths are compared first, so the byte compare uses equal counts. Example: a 32-byte client
    /// ID with an empty echo fails on length alone.
    /// </summary>
    private static Tls13Result<Unit> CheckLegacySession(ServerHelloMessage serverHello, ClientHelloMessage clientHello)
    {
        ByteSegment<byte> sessionIdEcho = serverHello.SessionId;
        ByteSegment<byte> sessionId = clientHello.SessionId;
        if (sessionIdEcho.Count != sessionId.Count
            || !ByteArrayHelper.AreEqual(serverHello.SessionId.ToArray(), 0, clientHello.SessionId.ToArray(), 0, clientHello.SessionId.Count))
            return (Tls13Result<Unit>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkLegacySession - " + UnexpectedLegacySessionId);
        return (Tls13Result<Unit>)Unit.Default;
    }

    /// <summary>
    /// With a PSK, the hash of the chosen cipher suite must equal the ticket's required hash; with
    /// no PSK the check passes.
    /// </summary>
    private Tls13Result<Unit> CheckPskHashCompatibility(Maybe<PskTicketWithKeySchedule> selectedPsk, CipherSuite2 cipherSuite)
    {
        return selectedPsk.Match<Tls13Result<Unit>>(
            psk =>
            {
                HashingAlgorithmId hashAlgorithm = hashProvider.GetAlgorithmId(cipherSuite);
                if (psk.RequiredHashAlgorithmId == hashAlgorithm)
                    return ObservableExtensions.ToDeferred(Unit.Default);
                return (Tls13Result<Unit>)Tls13Error.IllegalParameterWithMessage("ClientWaitForServerHelloState/checkPskHashCompatibilityResult - " + PskHashMismatch);
            },
            () => (Tls13Result<Unit>)Unit.Default);
    }

    /// <summary>
    /// Keeps only the tickets in Alerts whose hash matches the chosen suite, and Alerts is reset to
    /// exactly those. The cipher suite list shrinks to the single chosen suite. With no matching
    /// ticket the hello carries no PSK extension.
    /// </summary>
    private Tls13Result<ClientHelloMessage> CreateRetryClientHello(ClientHelloMessage clientHello, ServerHelloMessage serverHello, CipherSuite2 cipherSuite, ByteSegment<Extension> extensions)
    {
        HashingAlgorithmId hashAlgorithm = hashProvider.GetAlgorithmId(cipherSuite);
        PskTicketWithKeySchedule[] tickets = ((IEnumerable<PskTicketWithKeySchedule>)Alerts)
            .Where(ticket => ticket.RequiredHashAlgorithmId == hashAlgorithm)
            .ToArray();
        // Cleared before either return, so when no ticket matches, Alerts stays empty for later
        // steps.
        Alerts.Clear();
        if (!tickets.Any())
        {
            return (Tls13Result<ClientHelloMessage>)new ClientHelloMessage(
                clientHello.LegacyVersion,
                clientHello.Random,
                clientHello.SessionId,
                (ByteSegment<ushort>)new ushort[] { (ushort)cipherSuite },
                clientHello.CompressionMethods,
                extensions);
        }
        Alerts.AddRange(tickets);
        PreSharedKeyExtension2 pskExtension = PskBuilder.CreateIdentities(tickets.Select(ticket => ticket.SessionTicket));
        extensions = ArrayHelper.Concat(extensions, (ByteSegment<Extension>)new Extension[] { pskExtension });
        ClientHelloMessage newClientHello = new ClientHelloMessage(
            clientHello.LegacyVersion,
            clientHello.Random,
            clientHello.SessionId,
            (ByteSegment<ushort>)new ushort[] { (ushort)cipherSuite },
            clientHello.CompressionMethods,
            extensions,
            (Maybe<PreSharedKeyExtension2>)pskExtension);
        // The transcript is the encoded hashed ClientHello followed by the encoded retry request,
        // in that order; it is passed with the tickets and identities to PskBuilder to finish the
        // hello.
        ByteSegment<byte> transcript = ArrayHelper.Concat(clientHello.Encoded, serverHello.Encoded);
        return PskBuilder.CreatePskClientHello(newClientHello, tickets, pskExtension.OfferedPsks.Identities, transcript, signatureCreator);
    }

    /// <summary>
    /// Stores the selected PSK, or None, in PendingAlert for later states.
    /// </summary>
    private Tls13Result<Unit> SetPendingPsk(Maybe<PskTicketWithKeySchedule> selectedPsk)
    {
        PendingAlert = selectedPsk;
        return (Tls13Result<Unit>)Unit.Default;
    }

    /// <summary>
    /// Holds the server's optional key share and optional PSK choice.
    /// </summary>
    private class ServerKeyShareResult
    {
        private Maybe<KeyShareServerHelloExtension> keyShare;
        private Maybe<PskTicketWithKeySchedule> selectedPsk;

        public Maybe<KeyShareServerHelloExtension> KeyShare
        {
            get { return keyShare; }
            // Null is replaced by None, so callers can use Match or HasValue without a null check.
            set { keyShare = value ?? Maybe<KeyShareServerHelloExtension>.None; }
        }

        public Maybe<PskTicketWithKeySchedule> SelectedPsk
        {
            get { return selectedPsk; }
            // Same null-to-None rule as KeyShare, so SelectedPsk is never null.
            set { selectedPsk = value ?? Maybe<PskTicketWithKeySchedule>.None; }
        }
    }
}
