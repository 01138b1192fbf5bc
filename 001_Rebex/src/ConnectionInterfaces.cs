/*
 * Contracts for the TLS connection layers. A validator picks and checks certificate chains and
 * creates and verifies signatures. A record protocol turns session tickets into resumable sessions
 * and recovers PSK tickets from data. Sockets and connections carry messages asynchronously. An
 * IMessageTree holds handshake state: it has one ProcessMessage overload for each handshake
 * message type, and each returns a Tls13Result<StateTransition> rather than changing state
 * silently. An ISessionTable creates these trees and attaches them to a certificate profile.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rebex.Net;
using Rebex.Security.Certificates;

internal interface IAsyncCounter
{
    Task<int> CountAsync();
}

internal interface ICertificateValidator : IDisposable
{
    /// <summary>
    /// Takes the result of a chain check together with the chain, so the entries chosen can depend
    /// on whether the check passed.
    /// </summary>
    ByteSegment<CertificateEntry> SelectChainEntries(CertificateChain chain, CertificateCheckResult result);
    /// <summary>
    /// Receives the whole list of signature schemes and a VerificationMode, and the implementation
    /// picks a scheme that suits the certificate.
    /// </summary>
    SignedPayload CreateSignature(Certificate certificate, IEnumerable<SignatureScheme> schemes, ByteSegment<byte> data, VerificationMode mode);
    CertificateChain ToCertificateChain(ByteSegment<CertificateEntry> entries);
    bool VerifySignature(Certificate certificate, ByteSegment<byte> data, SignatureScheme scheme, ByteSegment<byte> signature, VerificationMode mode);
    CertificateChain SelectClientCertificate(ByteSegment<DistinguishedName> issuers, VerificationMode mode);
    /// <summary>
    /// The server name is passed along with the chain, so acceptance can depend on the name as well
    /// as the certificates.
    /// </summary>
    TlsCertificateAcceptance AcceptServerChain(CertificateChain chain, ServerName2 serverName);
}

internal interface IProtocolClient
{
    Task<ByteSegment<ResumableSession>> ReceiveRecords();
}

internal interface IRecordProtocol : IDisposable
{
    /// <summary>
    /// Packs a received ticket with its key schedule and original session data into a
    /// ResumableSession.
    /// </summary>
    ResumableSession ProtectRecord(NewSessionTicket ticket, CipherSuiteDescriptor schedule, OriginalSessionData sessionData);
    /// <summary>
    /// Goes the other way from ProtectRecord: it matches stored sessions against raw data and
    /// yields PSK tickets with their key schedules.
    /// </summary>
    IEnumerable<PskTicketWithKeySchedule> UnprotectRecords(IEnumerable<ResumableSession> sessions, ByteSegment<byte> data);
}

internal interface ICertificateReceiver : IDisposable
{
    Task<Maybe<CertificateChain>> GetCertificateChainAsync();
}

internal interface ICipherReceiver : IDisposable
{
    Task<Maybe<TlsCipher>> GetNegotiatedCipherAsync();
}

internal interface ITlsConnection : ICertificateReceiver, IProtocolClient, ICipherReceiver, IDisposable, IFlushable
{
    Task Closing { get; }
    Task<CertificateProfile> ReadCertificates();
    Task SendMessage(HandshakeSettings settings);
}

internal interface IStreamSender : IAsyncReader, IChannelSession, IDisposable, IFlushable
{
    Task<int> ReceiveAsync(WriteMode mode);
    Task<int> ReceiveAsync(WriteMode mode, TimeSpan timeout);
}

internal interface ITlsSocket : ChannelBase, IAsyncStreamPipe, IStreamSender, IAsyncReader, IChannelSession, IDisposable, IFlushable
{
    Task ProcessReceivedMessageAsync(ReceivedDataMessage message);
    Task ProcessSentMessageAsync(DataSentMessage message);
    Task ProcessSendOperationAsync(AsyncActionWrapper operation);
    /// <summary>
    /// Takes two optional key schedules: one to protect this send, and one to apply once the send
    /// has finished. The four-argument overload adds a stopSend flag.
    /// </summary>
    Task<int> SendAsync(PayloadEnvelope sendDataInfo, Maybe<CipherSuiteDescriptor> dataKeySchedule, Maybe<CipherSuiteDescriptor> newKeyScheduleAfterSend);
    Task<int> SendAsync(PayloadEnvelope sendDataInfo, Maybe<CipherSuiteDescriptor> dataKeySchedule, Maybe<CipherSuiteDescriptor> newKeyScheduleAfterSend, bool stopSend);
    Task<ISessionContext> ReadMessage();
    IRequestHandler<Tls13Result<ChannelMessage>> Events { get; }
    /// <summary>
    /// An empty Maybe passes no new schedule.
    /// </summary>
    Task UpdateKeys(Maybe<CipherSuiteDescriptor> keySchedule);
}

internal interface IConnectionFactory : IFlushable
{
    /// <summary>
    /// Wraps an existing channel in a TLS duplex channel, using the connection id, log sink and
    /// handshake settings.
    /// </summary>
    DuplexChannel CreateTlsChannel(ChannelBase channel, int id, ILogSink logSink, HandshakeSettings2 settings);
}

internal interface IMessageTree : IDisposable
{
    VerificationMode Verification { get; }
    CertificateProfile Owner { get; }
    long Length { get; }
    IEnumerable<IMessageTree> Children { get; }
    Maybe<IMessageTree> ChildList { get; }
    IEnumerable<HandshakeMessage> Extensions { get; }
    Maybe<CipherSuiteDescriptor> KeySchedule { get; }
    /// <summary>
    /// Every handshake message type has its own overload returning a StateTransition result. A new
    /// message type needs a new overload here and in every implementation.
    /// </summary>
    Tls13Result<StateTransition> Find(ClientStartHandshakeMessage message);
    Tls13Result<StateTransition> ProcessMessage(KeyUpdateMessage message);
    Tls13Result<StateTransition> ProcessMessage(CertificateRequestMessage message);
    Tls13Result<StateTransition> ProcessMessage(CertificateMessage message);
    Tls13Result<StateTransition> ProcessMessage(CertificateVerifyMessage message);
    Tls13Result<StateTransition> ProcessMessage(ServerHelloMessage message);
    Tls13Result<StateTransition> ProcessMessage(EncryptedExtensionsMessage message);
    Tls13Result<StateTransition> ProcessMessage(FinishedMessage message);
    Tls13Result<StateTransition> ProcessMessage(NewSessionTicketMessage message);
    Tls13Result<StateTransition> ProcessMessage(ClientHelloMessage message);
    Tls13Result<StateTransition> ProcessMessage(EndOfEarlyDataMessage message);
    Tls13Result<StateTransition> ProcessMessage(ClientDisconnectedMessage message);
    /// <summary>
    /// Both lookups return an empty Maybe when no keys or secrets exist for that KeyKind.
    /// </summary>
    Maybe<CipherSuiteDescriptor> GetKeys(KeyKind kind);
    Maybe<CipherSuiteDescriptor> GetSecrets(KeyKind kind);
    void Reset();
}

internal interface ISessionTable : IDisposable
{
    IMessageTree CreateSession(int id, ILogSink logSink);
    /// <summary>
    /// Returns an IMessageTree, which may not be the same object that was passed in, so callers
    /// should keep the returned tree.
    /// </summary>
    IMessageTree AttachSession(IMessageTree session, CertificateProfile profile);
}
