/*
 * Represents a TLS 1.3 ClientHello with its legacy version, random, session id, cipher suites,
 * compression methods and extensions. A message created with a pre-shared-key extension starts in
 * a partial state in which binders can be set. AddPresharedKeyExtension then swaps the full
 * extension into place and ends that state. ComputeTruncatedHash replaces the encoding with a
 * short hash-based form; otherwise Body serves as the encoding. Extension queries go through
 * extensionCollection, which is rebuilt whenever the extension list is changed here.
 */
using System;
using System.Collections.Generic;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Security.Cryptography;
using Rebex.Utils;

internal partial class ClientHelloMessage : HandshakeMessage, IExtensionCollection
{
    public const string ClientHelloName = "ClientHello";

    private const string NotTruncatedMessage = "ClientHello is not truncated message.";

    [ReadOnlyField]
    private ByteSegment<Extension> extensions;

    [ReadOnlyField]
    private ByteSegment<byte> compressionMethods;

    [ReadOnlyField]
    private ByteSegment<byte> sessionId;

    [ReadOnlyField]
    private ProtocolVersion legacyVersion;

    [ReadOnlyField]
    private ByteSegment<byte> random;

    [ReadOnlyField]
    private ByteSegment<ushort> cipherSuites;

    private ByteSegment<byte> encoded;

    private ByteSegment<byte> binders;

    private Maybe<PreSharedKeyExtension2> presharedKeyExtension;

    private bool isPskFinalized;

    private IExtensionCollection extensionCollection;

    public ClientHelloMessage(
               HandshakeHeader header,
               ProtocolVersion legacyVersion,
               ByteSegment<byte> random,
               ByteSegment<byte> sessionId,
               ByteSegment<ushort> cipherSuites,
               ByteSegment<byte> compressionMethods,
               ByteSegment<Extension> extensions)
        : this(header, legacyVersion, random, sessionId, cipherSuites, compressionMethods, extensions, Maybe<PreSharedKeyExtension2>.None)
    {
    }

    /// <summary>
    /// The header-less constructors pass null for the header. Only the last one accepts a partial
    /// pre-shared-key extension; the others pass None.
    /// </summary>
    public ClientHelloMessage(ProtocolVersion legacyVersion, ByteSegment<byte> random, ByteSegment<byte> sessionId, ByteSegment<ushort> cipherSuites, ByteSegment<byte> compressionMethods, ByteSegment<Extension> extensions)
        : this(null, legacyVersion, random, sessionId, cipherSuites, compressionMethods, extensions, Maybe<PreSharedKeyExtension2>.None)
    {
    }

    public ClientHelloMessage(
               ProtocolVersion legacyVersion,
               ByteSegment<byte> random,
               ByteSegment<byte> sessionId,
               ByteSegment<ushort> cipherSuites,
               ByteSegment<byte> compressionMethods,
               ByteSegment<Extension> extensions,
               Maybe<PreSharedKeyExtension2> presharedKeyExtension)
        : this(null, legacyVersion, random, sessionId, cipherSuites, compressionMethods, extensions, presharedKeyExtension)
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

    public ByteSegment<ushort> CipherSuites
    {
        get
        {
            ThrowIfDisposed();
            return cipherSuites;
        }
    }

    public ByteSegment<byte> CompressionMethods
    {
        get
        {
            ThrowIfDisposed();
            return compressionMethods;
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

    /// <summary>
    /// Returns the hash-based encoding once ComputeTruncatedHash has stored one, and falls back to
    /// Body through the base property while encoded is still empty.
    /// </summary>
    public override ByteSegment<byte> Encoded
    {
        get
        {
            ThrowIfDisposed();

            if (encoded.IsEmpty)
            {
                return base.Encoded;
            }

            return encoded;
        }
    }

    public ByteSegment<byte> Binders
    {
        get
        {
            ThrowIfDisposed();
            return binders;
        }

        // Binders can be replaced only while the partial pre-shared-key extension is present.
        // After AddPresharedKeyExtension has run, this setter throws InvalidOperationException.
        set
        {
            ThrowIfDisposed();

            if (!HasPresharedKey)
            {
                throw new InvalidOperationException(NotTruncatedMessage);
            }

            binders = value;
        }
    }

    public bool HasPresharedKey
    {
        get
        {
            ThrowIfDisposed();
            return presharedKeyExtension.HasValue;
        }
    }

    public Maybe<PreSharedKeyExtension2> PresharedKeyExtension
    {
        get
        {
            ThrowIfDisposed();
            return presharedKeyExtension;
        }
    }

    public bool IsPskFinalized
    {
        get
        {
            ThrowIfDisposed();
            return isPskFinalized;
        }
    }

    /// <summary>
    /// Builds a replacement encoding: the byte 254, then a 3-byte length equal to the hash size,
    /// then the hash of Body. With a 32-byte hash the result is 1 + 3 + 32 = 36 bytes, and from
    /// then on Encoded returns it instead of Body. The method returns this, so calls can be
    /// chained.
    /// </summary>
    public virtual ClientHelloMessage ComputeTruncatedHash(HashingAlgorithm hashingAlgorithm)
    {
        ThrowIfDisposed();

        if (hashingAlgorithm == null)
        {
            throw new ArgumentNullException("hashingAlgorithm");
        }

        ByteWriter writer = new ByteWriter();
        writer.WriteByte(254);
        int? hashSize = HashingAlgorithm.GetHashSize(hashingAlgorithm.Algorithm);
        // If GetHashSize yields null for the algorithm, reading Value throws
        // InvalidOperationException.
        int hashLength = hashSize.Value;
        ByteWriterExtensions.WriteUInt24(writer, (UInt24)hashLength);
        ByteSegment<byte> messageBody = Body;

        // Body must already be set before this call, because the hash covers whatever Body holds
        // at this point.
        byte[] hash = hashingAlgorithm.ComputeHash(messageBody.ToArray());
        ByteWriterExtensions.WriteBytes(writer, hash);
        encoded = writer.ToArray();

        return this;
    }

    /// <summary>
    /// Finalizes a partial pre-shared-key ClientHello and throws unless the partial extension is
    /// still present and the new extension is the client-side form. The last extension slot is
    /// overwritten, so the pre-shared-key extension must already sit there; TLS 1.3 requires that
    /// extension to come last.
    /// </summary>
    public virtual ClientHelloMessage AddPresharedKeyExtension(PreSharedKeyExtension2 fullPresharedKeyExtension)
    {
        ThrowIfDisposed();

        if (!HasPresharedKey)
        {
            throw new InvalidOperationException(NotTruncatedMessage);
        }

        if (fullPresharedKeyExtension.IsServerSide)
        {
            throw new ArgumentException("fullPresharedKeyExtension");
        }

        extensions[extensions.Count - 1] = fullPresharedKeyExtension;
        // The collection is rebuilt so that lookups see the replaced entry. Clearing the partial
        // extension then makes HasPresharedKey false, so a second call throws. A header that was
        // already built keeps the length it computed before the swap.
        extensionCollection = ExtensionCollection.Create(extensions);
        this.presharedKeyExtension = Maybe<PreSharedKeyExtension2>.None;
        isPskFinalized = true;

        return this;
    }

    public override string GetMessageName()
    {
        ThrowIfDisposed();
        return "ClientHello";
    }

    public override string ToString()
    {
        ThrowIfDisposed();
        return TlsMessageWriter.WriteClientHello(this, new DumpWriter()).ToString();
    }

    protected override Tls13Result<StateTransition> ProcessIn(IMessageTree messageTree)
    {
        return messageTree.ProcessMessage(this);
    }

    protected override int GetBodyLength()
    {
        // The fixed 35 bytes are the 2-byte legacy version, the 32-byte random and the 1-byte
        // session id length. Then come 2 bytes of cipher suites length, 2 bytes per suite, 1 byte
        // of compression length, the methods, and 2 bytes of extensions length. A 32-byte session
        // id, 3 suites, 1 method and 100 extension bytes give 69, then 76, then 179.
        int fixedLength = 35;
        ByteSegment<byte> sessionIdBytes = SessionId;
        int afterSessionId = (fixedLength + sessionIdBytes.Count) + 2;
        ByteSegment<ushort> suites = CipherSuites;
        int afterCipherSuites = (afterSessionId + suites.Count * 2) + 1;
        ByteSegment<byte> compression = CompressionMethods;
        return ((afterCipherSuites + compression.Count + 2) + GetExtensionsLength());
    }

    protected override ContentType GetMessageType()
    {
        return ContentType.ClientHello;
    }
}
