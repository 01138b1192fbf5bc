/*
 * Constructors of the TLS 1.3 handshake messages that take the message header: a deserializer
 * passes the header it has read, a message built locally passes null and gets its header from
 * its type and body length.
 */
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;

internal partial class CertificateMessage
{
	public CertificateMessage(HandshakeHeader header, ByteSegment<byte> requestContext, ByteSegment<CertificateEntry> certificateEntries)
		: base(header)
	{
		this.requestContext = requestContext;
		this.certificateEntries = certificateEntries;
	}
}

internal partial class CertificateRequestMessage
{
	public CertificateRequestMessage(HandshakeHeader header, ByteSegment<byte> requestContext, ByteSegment<Extension> extensions)
		: base(header)
	{
		this.requestContext = requestContext;
		this.extensions = extensions;
		// Built here from the same segment, so lookups by extension type agree with the raw list
		// stored just above.
		extensionCollection = ExtensionCollection.Create(extensions);
	}
}

internal partial class CertificateVerifyMessage
{
	/// <summary>
	/// The signature is kept with the scheme it was made with; nothing here checks the one against
	/// the other.
	/// </summary>
	public CertificateVerifyMessage(HandshakeHeader header, SignatureScheme algorithm, ByteSegment<byte> signature)
		: base(header)
	{
		this.algorithm = algorithm;
		this.signature = signature;
	}
}

internal partial class ClientHelloMessage
{
	public ClientHelloMessage(
			   HandshakeHeader header,
			   ProtocolVersion legacyVersion,
			   ByteSegment<byte> random,
			   ByteSegment<byte> sessionId,
			   ByteSegment<ushort> cipherSuites,
			   ByteSegment<byte> compressionMethods,
			   ByteSegment<Extension> extensions,
			   Maybe<PreSharedKeyExtension2> presharedKeyExtension)
		: base(header)
	{
		this.legacyVersion = legacyVersion;
		this.random = random;
		this.sessionId = sessionId;
		this.cipherSuites = cipherSuites;
		this.compressionMethods = compressionMethods;
		this.extensions = extensions;
		extensionCollection = ExtensionCollection.Create(extensions);
		// A null argument becomes None, so this field is never null and can be tested without a
		// null check.
		this.presharedKeyExtension = presharedKeyExtension ?? Maybe<PreSharedKeyExtension2>.None;
		// Every new ClientHello starts with the PSK not finalized, whether it was read or built
		// locally.
		isPskFinalized = false;
	}
}

internal partial class EncryptedExtensionsMessage
{
	public EncryptedExtensionsMessage(HandshakeHeader header, ByteSegment<Extension> extensions)
		: base(header)
	{
		this.extensions = extensions;
		extensionCollection = ExtensionCollection.Create(extensions);
	}
}

internal partial class EndOfEarlyDataMessage
{
	/// <summary>
	/// EndOfEarlyData carries no body, so the header is all it keeps.
	/// </summary>
	public EndOfEarlyDataMessage(HandshakeHeader header)
		: base(header)
	{
	}
}

internal partial class FinishedMessage
{
	public FinishedMessage(HandshakeHeader header, ByteSegment<byte> verifyData)
		: base(header)
	{
		this.verifyData = verifyData;
	}
}

internal partial class KeyUpdateMessage
{
	/// <summary>
	/// Stored as given; in TLS 1.3 this value tells whether the peer must answer with its own
	/// KeyUpdate.
	/// </summary>
	public KeyUpdateMessage(HandshakeHeader header, KeyUpdateRequest updateRequest)
		: base(header)
	{
		this.updateRequest = updateRequest;
	}
}

internal partial class NewSessionTicketMessage
{
	/// <summary>
	/// Lifetime and age-add are kept as the message's raw unsigned values, and nonce, ticket and
	/// extensions as the given segments.
	/// </summary>
	public NewSessionTicketMessage(HandshakeHeader header, uint lifetime, uint ageAdd, ByteSegment<byte> nonce, ByteSegment<byte> ticket, ByteSegment<Extension> extensions)
		: base(header)
	{
		this.lifetime = lifetime;
		this.ageAdd = ageAdd;
		this.nonce = nonce;
		this.ticket = ticket;
		this.extensions = extensions;
		extensionCollection = ExtensionCollection.Create(extensions);
	}
}

internal partial class ServerHelloMessage
{
	/// <summary>
	/// A HelloRetryRequest is a ServerHello whose random is the SHA-256 of "HelloRetryRequest"; a
	/// random that ends with a downgrade sentinel tells that the server chose an older version; the
	/// pre_shared_key extension tells that the server accepted an offered PSK.
	/// </summary>
	public ServerHelloMessage(HandshakeHeader header, ProtocolVersion legacyVersion, ByteSegment<byte> random, ByteSegment<byte> sessionId, byte compressionMethod, ushort cipherSuite, ByteSegment<Extension> extensions)
		: base(header)
	{
		this.legacyVersion = legacyVersion;
		this.random = random;
		this.sessionId = sessionId;
		this.compressionMethod = compressionMethod;
		this.cipherSuite = cipherSuite;
		this.extensions = extensions;
		extensionCollection = ExtensionCollection.Create(extensions);
		// Only a random equal byte for byte to the fixed HelloRetryRequest hash marks a retry
		// request; ToArray gives the comparison a plain array of the random's bytes.
		isRetryRequest = ByteArrayHelper.AreEqual(random.ToArray(), Tls13Constants.HelloRetryRequestHash);
		// Must follow the retry check because it reads isRetryRequest: a retry request never sets
		// this flag, and any other ServerHello sets it when its random carries the TLS 1.2 or the
		// TLS 1.1 downgrade sentinel.
		isHelloRetryRequest = !isRetryRequest && (HasTls12DowngradeSentinel() || HasTls11DowngradeSentinel());
		// Set from the presence of pre_shared_key alone, independent of the two flags taken from
		// the random.
		isHelloFlagged = HasExtension(ExtensionType.PreSharedKey);
	}
}
