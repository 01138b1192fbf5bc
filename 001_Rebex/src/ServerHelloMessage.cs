/*
 * Represents a TLS 1.3 ServerHello, which may also stand for a HelloRetryRequest. It holds the
 * version, random, session id, chosen cipher suite, compression method and extensions. Downgrade
 * sentinels are matched against the tail of Random. TLS 1.2 counts as negotiated when a message
 * that is not a retry lacks the supported_versions extension. The body length sizes the header
 * built on demand, and ProcessIn passes the message to the tree.
 */
using System.Collections.Generic;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal partial class ServerHelloMessage : HandshakeMessage, IExtensionCollection
{
    public const string ServerHelloName = "ServerHello";

    public const string HelloRetryRequestName = "HelloRetryRequest";

    /// <summary>
    /// There are two separate retry flags. IsHelloRetryRequest() reads this one and IsRetryRequest
    /// reads isRetryRequest. GetMessageName looks only at the latter.
    /// </summary>
    private readonly bool isHelloRetryRequest;

    [ReadOnlyField]
    private ByteSegment<byte> sessionId;

    private readonly ProtocolVersion legacyVersion;

    [ReadOnlyField]
    private ByteSegment<byte> random;

    private readonly ushort cipherSuite;

    private readonly byte compressionMethod;

    [ReadOnlyField]
    private ByteSegment<Extension> extensions;

    private readonly bool isRetryRequest;

    private readonly bool isHelloFlagged;

    private IExtensionCollection extensionCollection;

    public ServerHelloMessage(ProtocolVersion legacyVersion, ByteSegment<byte> random, ByteSegment<byte> sessionId, ushort cipherSuite, byte compressionMethod, ByteSegment<Extension> extensions)
        : this(null, legacyVersion, random, sessionId, compressionMethod, cipherSuite, extensions)
    {
    }

    public ProtocolVersion LegacyVersion
    {
        get
        {
            ThrowIfDisposed();
            return legacyVersion;
        }
    }

    public ByteSegment<byte> Random
    {
        get
        {
            ThrowIfDisposed();
            return random;
        }
    }

    public ByteSegment<byte> SessionId
    {
        get
        {
            ThrowIfDisposed();
            return sessionId;
        }
    }

    public ushort CipherSuite
    {
        get
        {
            ThrowIfDisposed();
            return cipherSuite;
        }
    }

    public byte CompressionMethod
    {
        get
        {
            ThrowIfDisposed();
            return compressionMethod;
        }
    }

    public ByteSegment<Extension> Extensions
    {
        get
        {
            ThrowIfDisposed();
            return extensions;
        }
    }

    public IEnumerable<Extension> GetExtensions(ExtensionType extensionType)
    {
        ThrowIfDisposed();
        return extensionCollection.GetExtensions(extensionType);
    }

    public int GetExtensionsLength()
    {
        ThrowIfDisposed();
        return extensionCollection.GetExtensionsLength();
    }

    public bool HasExtension(ExtensionType extensionType)
    {
        ThrowIfDisposed();
        return extensionCollection.HasExtension(extensionType);
    }

    public virtual bool IsRetryRequest
    {
        get
        {
            ThrowIfDisposed();
            return isRetryRequest;
        }
    }

    public bool IsHelloFlagged
    {
        get
        {
            ThrowIfDisposed();
            return isHelloFlagged;
        }
    }

    public virtual bool IsHelloRetryRequest()
    {
        ThrowIfDisposed();
        return isHelloRetryRequest;
    }

    /// <summary>
    /// Each sentinel check compares the tail of Random with a constant from Tls13Constants, using
    /// RandomEndsWith.
    /// </summary>
    public bool HasTls12DowngradeSentinel()
    {
        ThrowIfDisposed();
        return RandomEndsWith(Tls13Constants.SentinelWithFlagSet);
    }

    public bool HasTls11DowngradeSentinel()
    {
        ThrowIfDisposed();
        return RandomEndsWith(Tls13Constants.SentinelWithFlagClear);
    }

    public bool IsTls12Negotiated()
    {
        ThrowIfDisposed();

        // Either retry flag rules out TLS 1.2. Otherwise, since a TLS 1.3 ServerHello carries
        // supported_versions, a missing extension is read as TLS 1.2.
        if (IsRetryRequest || IsHelloRetryRequest())
        {
            return false;
        }

        return !HasExtension(ExtensionType.SupportedVersions);
    }

    public override string GetMessageName()
    {
        ThrowIfDisposed();

        if (IsRetryRequest)
        {
            return "HelloRetryRequest";
        }

        return "ServerHello";
    }

    public override string ToString()
    {
        ThrowIfDisposed();
        return TlsMessageWriter.WriteServerHello(this, new DumpWriter()).ToString();
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.ProcessMessage(this);
    }

    protected override int GetBodyLength()
    {
        // The body is 2 bytes of version, the random, 1 byte of session id length, the session id,
        // 2 bytes of cipher suite, 1 byte of compression and 2 bytes of extensions length. A
        // 32-byte random, a 32-byte session id and 50 extension bytes give 35 + 32 + 5 + 50 = 122.
        int versionLength = 2;
        ByteSegment<byte> randomBytes = Random;
        int afterRandom = (versionLength + randomBytes.Count + 1);
        ByteSegment<byte> sessionIdBytes = SessionId;
        return ((afterRandom + sessionIdBytes.Count + 2 + 1 + 2 + GetExtensionsLength()));
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.ServerHello;
    }

    private bool RandomEndsWith(ByteSegment<byte> sentinel)
    {
        int sentinelLength = sentinel.Count;
        ByteSegment<byte> randomBytes = Random;
        // The offset is where the sentinel would start inside Random. With a 32-byte random and an
        // 8-byte sentinel it is 24, so bytes 24 to 31 are compared.
        int offset = randomBytes.Count - sentinelLength;

        return ByteArrayHelper.AreEqual(Random.ToArray(), offset, sentinel.ToArray(), 0, sentinelLength);
    }
}
