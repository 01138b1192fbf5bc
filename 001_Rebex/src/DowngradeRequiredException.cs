/*
 * Signals a required downgrade from TLS 1.3 with a fixed message. It carries the protocol version,
 * server random and session ID it was built with, and it reports Protocol severity in place of the
 * base Internal.
 */
using System.Runtime.Serialization;

internal class DowngradeRequiredException : Tls13Exception {
    public const string DowngradeMessage = "Tls 1.3 -  downgrade required.";
    protected DowngradeRequiredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    public DowngradeRequiredException(ProtocolVersion protocolVersion, ByteSegment<byte> serverRandom, ByteSegment<byte> sessionId) : base(DowngradeMessage) {
        ProtocolVersion = protocolVersion;
        ServerRandom = serverRandom;
        SessionId = sessionId;
    }

    public ByteSegment<byte> ServerRandom { get; private set; }
    public override ErrorCategory Severity => ErrorCategory.Protocol;
    public ProtocolVersion ProtocolVersion { get; private set; }
    public ByteSegment<byte> SessionId { get; private set; }
}
