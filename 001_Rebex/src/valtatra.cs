using System;
using System.Collections.Concurrent;
using System.Text;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Security.Cryptography;
using Rebex.Utils;

internal class HandlerRouter : CipherSuite
{
	public HandlerRouter(ConcurrentDictionary<ContentType, CipherSuite> handlers)
	{
		this.handlers = handlers;
	}

	public ByteSegment<byte> Serialize(HandshakeMessage message)
	{
		if (ReferenceEquals(null, message))
		{
			throw new ArgumentNullException("messsage");
		}
		if (message.IsSynthetic)
		{
			throw new ArgumentException("message");
		}
		ContentType contentType = message.Header.MessageType;
		CipherSuite handler;
		handlers.TryGetValue(contentType, out handler);
		return handler.Serialize(message);
	}

	private readonly ConcurrentDictionary<ContentType, CipherSuite> handlers;
}

internal class KeyShareReader : MessageDeserializer<KeyUpdateMessage>
{
	public KeyShareReader(ExtensionRules rules) : base(rules)
	{
	}

	protected override KeyUpdateMessage ParseBody(IBinaryReader reader, HandshakeHeader header)
	{
		var request = (KeyUpdateRequest)reader.ReadByte();
		return new KeyUpdateMessage(header, request);
	}
}

internal class KeyShareWriter : MessageSerializer<KeyUpdateMessage>
{
	protected override void WriteBody(ByteWriter writer, KeyUpdateMessage message)
	{
		writer.WriteByte((byte)message.UpdateRequest);
	}
}

internal class PskIdentityReader : MessageDeserializer<NewSessionTicketMessage>
{
	public PskIdentityReader(ExtensionRules rules) : base(rules)
	{
	}

	protected override NewSessionTicketMessage ParseBody(IBinaryReader reader, HandshakeHeader header)
	{
		uint lifetime = reader.ReadUInt32();
		uint ageAdd = reader.ReadUInt32();
		byte nonceLength = reader.ReadByte();
		var nonce = ReaderExtensions.ReadBytesOrEmpty(reader, nonceLength);
		ushort ticketLength = reader.ReadUInt16();
		var ticket = ReaderExtensions.ReadBytesOrEmpty(reader, ticketLength);
		var extensions = ReadExtensions(reader, header);
		return new NewSessionTicketMessage(header, lifetime, ageAdd, nonce, ticket, extensions);
	}
}

internal class PskIdentityWriter : MessageSerializer<NewSessionTicketMessage>
{
	protected override void WriteBody(ByteWriter writer, NewSessionTicketMessage message)
	{
		writer.WriteUInt32(message.Lifetime);
		writer.WriteUInt32(message.AgeAdd);
		writer.WriteByte((byte)message.Nonce.Count);
		ByteWriterExtensions.WriteBytes(writer, message.Nonce);
		writer.WriteUInt16((ushort)message.Ticket.Count);
		ByteWriterExtensions.WriteBytes(writer, message.Ticket);
		WriteExtensions(writer, message);
	}
}

internal class ServerHelloReader : MessageDeserializer<ServerHelloMessage>
{
	public ServerHelloReader(ExtensionRules rules) : base(rules)
	{
	}

	protected override ServerHelloMessage ParseBody(IBinaryReader reader, HandshakeHeader header)
	{
		ushort rawVersion = reader.ReadUInt16();
		byte[] random = reader.ReadBytes(32);
		byte sessionIdLength = reader.ReadByte();
		ByteSegment<byte> sessionId = ReaderExtensions.ReadBytesOrEmpty(reader, sessionIdLength);
		ushort cipherSuite = reader.ReadUInt16();
		byte compressionMethod = reader.ReadByte();
		var extensions = ReadExtensions(reader, header);
		var version = (ProtocolVersion)rawVersion;
		var message = new ServerHelloMessage(header, version, (ByteSegment<byte>)random, sessionId, compressionMethod, cipherSuite, extensions);
		if (message.IsTls12Negotiated())
		{
			return message;
		}
		foreach (Extension extension in message.Extensions)
		{
			ExtensionType type = extension.Type;
			if (!ExtensionRules.IsAllowedFor(header, type))
			{
				throw new IllegalParameterException(string.Format(UnexpectedExtensionMessage, type));
			}
		}
		return message;
	}
}

internal class ClientHelloWriter : MessageSerializer<ServerHelloMessage>
{
	protected override void WriteBody(ByteWriter writer, ServerHelloMessage message)
	{
		writer.WriteUInt16((ushort)message.LegacyVersion);
		ByteWriterExtensions.WriteBytes(writer, message.Random);
		writer.WriteByte((byte)message.SessionId.Count);
		ByteWriterExtensions.WriteBytes(writer, message.SessionId);
		writer.WriteUInt16(message.CipherSuite);
		writer.WriteByte(message.CompressionMethod);
		WriteExtensions(writer, message);
	}
}

/// <summary>
/// Contains the base secret bytes and the hash size for the selected hash algorithm.
/// </summary>
internal struct BaseSecret : IEquatable<BaseSecret>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BaseSecret"/> struct.
	/// </summary>
	/// <param name="secret">The <see cref="PseudoRandomKey"/>.</param>
	/// <param name="hashSizeInBytes">The size of <paramref name="secret"/>, in bytes.</param>
	/// <exception cref="ArgumentException"><paramref name="secret"/> does not have specified <paramref name="hashSizeInBytes"/>.</exception>
	public BaseSecret(PseudoRandomKey secret, NonNegativeValue hashSizeInBytes)
	{
		secret.EnsureInitialized();
		hashSizeInBytes.EnsureHasValue();
		this.secret = secret;
		this.hashSizeInBytes = hashSizeInBytes;
		if (secret.KeyBytes.Count != (int)hashSizeInBytes)
		{
			throw new ArgumentException("secret");
		}
		isValid = true;
	}

	public bool IsValid => isValid;

	/// <summary>
	/// Throws an exception if the instance is not initialized.
	/// </summary>
	public void EnsureValid()
	{
		if (!IsValid)
		{
			TlsThrowHelper.ThrowInvalidState<BaseSecret>();
		}
	}

	/// <summary>
	/// Gets the secret bytes.
	/// </summary>
	public ByteSegment<byte> Key
	{
		get { return secret.KeyBytes; }
	}

	/// <summary>
	/// Gets the hash size, in bytes.
	/// </summary>
	public NonNegativeValue HashAlgorithm
	{
		get { return hashSizeInBytes; }
	}

	/// <summary>
	/// Indicates whether the current object is equal to another object of the same type.
	/// </summary>
	/// <returns>
	/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
	/// </returns>
	/// <param name="other">An object to compare with this object.</param>
	public bool Equals(BaseSecret other)
	{
		return secret.Equals(other.secret) && hashSizeInBytes.Equals(other.hashSizeInBytes);
	}

	/// <summary>
	/// Determines whether the specified <see cref="object"/> is a <see cref="BaseSecret"/> and is equal to the current instance.
	/// </summary>
	/// <param name="obj">The <see cref="object"/> to check for equality with the current instance.</param>
	/// <returns>true if the specified <see cref="object"/> is a <see cref="BaseSecret"/> and is equal to the current instance; otherwise, false.</returns>
	public override bool Equals(object obj)
	{
		return !ReferenceEquals(null, obj) && obj is BaseSecret && Equals((BaseSecret)obj);
	}

	/// <summary>
	/// Serves as a hash function for the <see cref="BaseSecret"/>.
	/// </summary>
	/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
	public override int GetHashCode()
	{
		unchecked
		{
			return (secret.GetHashCode() * 397) ^ hashSizeInBytes.GetHashCode();
		}
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	/// <returns>
	/// A string that represents the current object.
	/// </returns>
	public override string ToString()
	{
		return string.Format("BaseSecret: HashHashSizeInBytes: {0}, Secret: {1}", hashSizeInBytes, secret);
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="BaseSecret"/> to <see cref="PseudoRandomKey"/>.
	/// </summary>
	/// <param name="baseSecret">The base secret.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public static implicit operator PseudoRandomKey(BaseSecret baseSecret)
	{
		baseSecret.EnsureValid();
		return baseSecret.secret;
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="BaseSecret"/> to <see cref="ByteSegment{T}"/>.
	/// </summary>
	/// <param name="baseSecret">The base secret.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public static implicit operator ByteSegment<byte>(BaseSecret baseSecret)
	{
		baseSecret.EnsureValid();
		return baseSecret.Key;
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="BaseSecret"/> to <see cref="Secret"/>.
	/// </summary>
	/// <param name="baseSecret">The base secret.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public static implicit operator Secret(BaseSecret baseSecret)
	{
		baseSecret.EnsureValid();
		return (Secret)baseSecret.secret;
	}

	[ReadOnlyField]
	private PseudoRandomKey secret;
	[ReadOnlyField]
	private NonNegativeValue hashSizeInBytes;
	[ReadOnlyField]
	private bool isValid;
}

/// <summary>
/// Contains the binder secret bytes and the hash size for the selected hash algorithm.
/// </summary>
internal struct BinderSecret : IEquatable<BinderSecret>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BinderSecret"/> struct.
	/// </summary>
	/// <param name="secret">The secret.</param>
	/// <param name="hashSizeInBytes">The size of <paramref name="secret"/>, in bytes.</param>
	/// <exception cref="ArgumentException"><paramref name="secret"/> does not have specified <paramref name="hashSizeInBytes"/>.</exception>
	public BinderSecret(Secret secret, NonNegativeValue hashSizeInBytes)
	{
		secret.EnsureInitialized();
		hashSizeInBytes.EnsureHasValue();
		this.secret = secret;
		this.hashSizeInBytes = hashSizeInBytes;
		if (secret.Bytes.Count != (int)hashSizeInBytes)
		{
			throw new ArgumentException("secret");
		}
		isValid = true;
	}

	public bool IsValid => isValid;

	/// <summary>
	/// Throws an exception if the instance is not initialized.
	/// </summary>
	public void EnsureValid()
	{
		if (!IsValid)
		{
			TlsThrowHelper.ThrowInvalidState<BinderSecret>();
		}
	}

	/// <summary>
	/// Gets the secret bytes.
	/// </summary>
	public ByteSegment<byte> Key
	{
		get { return secret.Bytes; }
	}

	/// <summary>
	/// Gets the hash size, in bytes.
	/// </summary>
	public NonNegativeValue HashAlgorithm
	{
		get { return hashSizeInBytes; }
	}

	/// <summary>
	/// Indicates whether the current object is equal to another object of the same type.
	/// </summary>
	/// <returns>
	/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
	/// </returns>
	/// <param name="other">An object to compare with this object.</param>
	public bool Equals(BinderSecret other)
	{
		return secret.Equals(other.secret) && hashSizeInBytes.Equals(other.hashSizeInBytes);
	}

	/// <summary>
	/// Determines whether the specified <see cref="object"/> is a <see cref="BinderSecret"/> and is equal to the current instance.
	/// </summary>
	/// <param name="obj">The <see cref="object"/> to check for equality with the current instance.</param>
	/// <returns>true if the specified <see cref="object"/> is a <see cref="BinderSecret"/> and is equal to the current instance; otherwise, false.</returns>
	public override bool Equals(object obj)
	{
		return !ReferenceEquals(null, obj) && obj is BinderSecret && Equals((BinderSecret)obj);
	}

	/// <summary>
	/// Serves as a hash function for the <see cref="BinderSecret"/>.
	/// </summary>
	/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
	public override int GetHashCode()
	{
		unchecked
		{
			return (secret.GetHashCode() * 397) ^ hashSizeInBytes.GetHashCode();
		}
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	/// <returns>
	/// A string that represents the current object.
	/// </returns>
	public override string ToString()
	{
		return string.Format("BinderSecret: HashHashSizeInBytes: {0}, Secret: {1}", hashSizeInBytes, secret);
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="BinderSecret"/> to <see cref="Secret"/>.
	/// </summary>
	/// <param name="binderSecret">The binder secret.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public static implicit operator Secret(BinderSecret binderSecret)
	{
		binderSecret.EnsureValid();
		return binderSecret.secret;
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="BinderSecret"/> to <see cref="ByteSegment{T}"/>.
	/// </summary>
	/// <param name="binderSecret">The binder secret.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public static implicit operator ByteSegment<byte>(BinderSecret binderSecret)
	{
		binderSecret.EnsureValid();
		return binderSecret.Key;
	}

	[ReadOnlyField]
	private Secret secret;
	[ReadOnlyField]
	private NonNegativeValue hashSizeInBytes;
	[ReadOnlyField]
	private bool isValid;
}

/// <summary>
/// Contains the client secret bytes and the hash size for the selected hash algorithm.
/// </summary>
internal struct ClientSecret : IEquatable<ClientSecret>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ClientSecret"/> struct.
	/// </summary>
	/// <param name="secret">The secret.</param>
	/// <param name="hashSizeInBytes">The size of <paramref name="secret"/>, in bytes.</param>
	/// <exception cref="ArgumentException"><paramref name="secret"/> does not have specified <paramref name="hashSizeInBytes"/>.</exception>
	public ClientSecret(Secret secret, NonNegativeValue hashSizeInBytes)
	{
		secret.EnsureInitialized();
		hashSizeInBytes.EnsureHasValue();
		this.secret = secret;
		this.hashSizeInBytes = hashSizeInBytes;
		if (secret.Bytes.Count != (int)hashSizeInBytes)
		{
			throw new ArgumentException("secret");
		}
		isValid = true;
	}

	public bool IsValid => isValid;

	/// <summary>
	/// Throws an exception if the instance is not initialized.
	/// </summary>
	public void EnsureValid()
	{
		if (!IsValid)
		{
			TlsThrowHelper.ThrowInvalidState<ClientSecret>();
		}
	}

	/// <summary>
	/// Gets the secret bytes.
	/// </summary>
	public ByteSegment<byte> Key
	{
		get { return secret.Bytes; }
	}

	/// <summary>
	/// Gets the hash size, in bytes.
	/// </summary>
	public NonNegativeValue HashAlgorithm
	{
		get { return hashSizeInBytes; }
	}

	/// <summary>
	/// Indicates whether the current object is equal to another object of the same type.
	/// </summary>
	/// <returns>
	/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
	/// </returns>
	/// <param name="other">An object to compare with this object.</param>
	public bool Equals(ClientSecret other)
	{
		return secret.Equals(other.secret) && hashSizeInBytes.Equals(other.hashSizeInBytes);
	}

	/// <summary>
	/// Determines whether the specified <see cref="object"/> is a <see cref="ClientSecret"/> and is equal to the current instance.
	/// </summary>
	/// <param name="obj">The <see cref="object"/> to check for equality with the current instance.</param>
	/// <returns>true if the specified <see cref="object"/> is a <see cref="ClientSecret"/> and is equal to the current instance; otherwise, false.</returns>
	public override bool Equals(object obj)
	{
		return !ReferenceEquals(null, obj) && obj is ClientSecret && Equals((ClientSecret)obj);
	}

	/// <summary>
	/// Serves as a hash function for the <see cref="ClientSecret"/>.
	/// </summary>
	/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
	public override int GetHashCode()
	{
		unchecked
		{
			return (secret.GetHashCode() * 397) ^ hashSizeInBytes.GetHashCode();
		}
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	/// <returns>
	/// A string that represents the current object.
	/// </returns>
	public override string ToString()
	{
		return string.Format("ClientSecret: HashHashSizeInBytes: {0}, Secret: {1}", hashSizeInBytes, secret);
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="ClientSecret"/> to <see cref="Secret"/>.
	/// </summary>
	/// <param name="clientSecret">The client secret.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public static implicit operator Secret(ClientSecret clientSecret)
	{
		clientSecret.EnsureValid();
		return clientSecret.secret;
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="ClientSecret"/> to <see cref="ByteSegment{T}"/>.
	/// </summary>
	/// <param name="clientSecret">The client secret.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public static implicit operator ByteSegment<byte>(ClientSecret clientSecret)
	{
		clientSecret.EnsureValid();
		return clientSecret.Key;
	}

	[ReadOnlyField]
	private Secret secret;
	[ReadOnlyField]
	private NonNegativeValue hashSizeInBytes;
	[ReadOnlyField]
	private bool isValid;
}

/// <summary>
/// Contains the Context bytes for the used hash algorithm.
/// </summary>
internal struct HandshakeContext : IEquatable<HandshakeContext>
{
	/// <summary>
	/// Initializes new instance of the <see cref="HandshakeContext"/> struct.
	/// </summary>
	/// <param name="context">The context bytes.</param>
	public HandshakeContext(ByteSegment<byte> context)
	{
		this = default(HandshakeContext);
		value = context;
		isValid = true;
	}

	public bool IsValid => isValid;

	/// <summary>
	/// Gets the context bytes.
	/// </summary>
	public ByteSegment<byte> Value
	{
		get { return value; }
	}

	/// <summary>
	/// Indicates whether the current object is equal to another object of the same type.
	/// </summary>
	/// <returns>
	/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
	/// </returns>
	/// <param name="other">An object to compare with this object.</param>
	public bool Equals(HandshakeContext other)
	{
		return Value.Equals(other.Value);
	}

	/// <summary>
	/// Determines whether the specified <see cref="object"/> is a <see cref="HandshakeContext"/> and is equal to the current instance.
	/// </summary>
	/// <param name="obj">The <see cref="object"/> to check for equality with the current instance.</param>
	/// <returns>true if the specified <see cref="object"/> is a <see cref="HandshakeContext"/> and is equal to the current instance; otherwise, false.</returns>
	public override bool Equals(object obj)
	{
		return !ReferenceEquals(null, obj) && obj is HandshakeContext && Equals((HandshakeContext)obj);
	}

	/// <summary>
	/// Serves as a hash function for a context object.
	/// </summary>
	/// <returns>
	/// A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.
	/// </returns>
	public override int GetHashCode()
	{
		return Value.GetHashCode();
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="HandshakeContext"/> to <see cref="ByteSegment{T}"/>.
	/// </summary>
	public static implicit operator ByteSegment<byte>(HandshakeContext context)
	{
		if (!context.IsValid)
		{
			TlsThrowHelper.ThrowInvalidState<HandshakeContext>();
		}
		return context.Value;
	}

	[ReadOnlyField]
	private ByteSegment<byte> value;
	[ReadOnlyField]
	private bool isValid;
}

/// <summary>
/// Enables HKDF functions.
/// </summary>
internal class Hkdf
{
	/// <summary>
	/// HKDF-Extract function, <see href="https://tools.ietf.org/html/rfc5869"/>.
	/// </summary>
	/// <param name="salt">A non-secret random value.</param>
	/// <param name="ikm">Input keying material.</param>
	/// <param name="hashSizeInBytes">The size of the output hash produced by the hash algorithm, in bytes.</param>
	/// <param name="hMacFunc">Function used for computing of the HMAC.</param>
	/// <returns>
	/// The pseudorandom key of length HashSizeInBytes.
	/// </returns>
	/// <exception cref="ArgumentOutOfRangeException"><paramref name="hashSizeInBytes"/> must be greater than zero.</exception>
	/// <exception cref="ArgumentException"><paramref name="ikm"/> must be initialized.</exception>
	/// <exception cref="ArgumentNullException"><paramref name="hMacFunc"/> can not be null.</exception>
	public static PseudoRandomKey Extract(ByteSegment<byte> salt, Ikm ikm, int hashSizeInBytes, Func<ByteSegment<byte>, ByteSegment<byte>, ByteSegment<byte>> hMacFunc)
	{
		if (hashSizeInBytes <= 0)
		{
			throw new ArgumentOutOfRangeException("hashSizeInBytes");
		}
		if (ikm.Key.IsNull)
		{
			throw new ArgumentException("ikm");
		}
		if (hMacFunc == null)
		{
			throw new ArgumentNullException("hMacFunc");
		}
		var actualSalt = !salt.IsNull ? salt : (ByteSegment<byte>)new byte[hashSizeInBytes];
		var prk = hMacFunc(actualSalt, (ByteSegment<byte>)ikm);
		return new PseudoRandomKey(prk);
	}

	/// <summary>
	/// HKDF-Expand function, <see href="https://tools.ietf.org/html/rfc5869"/>.
	/// </summary>
	/// <param name="key">Pseudo-random key.</param>
	/// <param name="info">Optional context and application specific information.</param>
	/// <param name="hashSize">Hash size of hash function defining the <paramref name="hMacFunc"/>.</param>
	/// <param name="requiredOutputLength">The required length of keying material, in bytes.</param>
	/// <param name="hMacFunc">Function used for computing of the HMAC.</param>
	/// <returns>
	/// Keying material of length L.
	/// </returns>
	/// <exception cref="ArgumentOutOfRangeException">
	/// <paramref name="requiredOutputLength" /> must be greater than zero or
	/// <paramref name="hashSize" /> must be greater than zero.
	/// </exception>
	/// <exception cref="ArgumentNullException"><paramref name="hMacFunc" /> cannot be null.</exception>
	/// <exception cref="ArgumentException">
	/// <paramref name="key" /> must be initialized or
	/// size of <paramref name="key" /> has to be at least the value of <paramref name="hashSize" />.
	/// </exception>
	public static DerivedKey Expand(PseudoRandomKey key, ByteSegment<byte> info, int hashSize, int requiredOutputLength, Func<ByteSegment<byte>, ByteSegment<byte>, ByteSegment<byte>> hMacFunc)
	{
		if (key.KeyBytes.IsNull)
		{
			throw new ArgumentException("key");
		}
		if (requiredOutputLength <= 0)
		{
			throw new ArgumentOutOfRangeException("requiredOutputLength");
		}
		if (hMacFunc == null)
		{
			throw new ArgumentNullException("hMacFunc");
		}
		if (hashSize <= 0)
		{
			throw new ArgumentOutOfRangeException("hashSize");
		}
		if (key.KeyBytes.Count < hashSize)
		{
			throw new ArgumentException("key");
		}
		var infoBytes = info.IsNull ? (ByteSegment<byte>)TlsConstants.EmptyBytes : info;
		var output = ArrayExtensions.ToSlice(new byte[requiredOutputLength]);
		var previous = ArrayExtensions.ToSlice(new byte[0]);
		for (var counter = 1; requiredOutputLength > 0; counter++)
		{
			var inputLength = previous.Count + info.Count + 1;
			var input = ArrayExtensions.ToSlice(new byte[inputLength]);
			previous.CopyTo(input);
			var infoTarget = input.Slice(previous.Count);
			infoBytes.CopyTo(infoTarget);
			input[inputLength - 1] = (byte)counter;
			previous = hMacFunc(key.KeyBytes, input);
			var blockLength = Math.Min(requiredOutputLength, hashSize);
			previous = previous.Slice(0, blockLength);
			previous.CopyTo(output);
			output = output.Slice(blockLength);
			requiredOutputLength = requiredOutputLength - previous.Count;
		}
		return new DerivedKey(ArrayExtensions.ToSlice(output.Array));
	}
}

/// <summary>
/// Contains input keying material for HKDF.
/// </summary>
/// <seealso cref="Hkdf"/>
internal struct Ikm : IEquatable<Ikm>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="Ikm" /> struct.
	/// </summary>
	/// <param name="key">The input keying material.</param>
	public Ikm(ByteSegment<byte> key)
	{
		this = default(Ikm);
		if (key.IsNull)
		{
			throw new ArgumentNullException("key");
		}
		this.key = key;
		isValid = true;
	}

	public bool IsValid => isValid;

	/// <summary>
	/// Gets the input keying material.
	/// </summary>
	public ByteSegment<byte> Key
	{
		get { return key; }
	}

	/// <summary>
	/// Indicates whether the current object is equal to another object of the same type.
	/// </summary>
	/// <returns>
	/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
	/// </returns>
	/// <param name="other">An object to compare with this object.</param>
	public bool Equals(Ikm other)
	{
		return Key.Equals(other.Key);
	}

	/// <summary>
	/// Determines whether the specified <see cref="object"/> is a <see cref="Ikm"/> and
	/// is equal to the current instance.
	/// </summary>
	/// <param name="obj">The <see cref="object"/> to check for equality with the current instance.</param>
	/// <returns>
	/// true if the specified <see cref="object"/> is a <see cref="Ikm"/> and
	/// is equal to the current instance; otherwise, false.
	/// </returns>
	public override bool Equals(object obj)
	{
		return !ReferenceEquals(null, obj) && obj is Ikm && Equals((Ikm)obj);
	}

	/// <summary>
	/// Serves as a hash function for a <see cref="Ikm" /> object.
	/// </summary>
	/// <returns>
	/// A hash code for this instance that is suitable for use in
	/// hashing algorithms and data structures such as a hash table.
	/// </returns>
	public override int GetHashCode()
	{
		return Key.GetHashCode();
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="Ikm"/> to <see cref="ByteSegment{T}"/>.
	/// </summary>
	public static implicit operator ByteSegment<byte>(Ikm ikm)
	{
		return ikm.Key;
	}

	[ReadOnlyField]
	private bool isValid;
	[ReadOnlyField]
	private ByteSegment<byte> key;
}

/// <summary>
/// Derives secrets using the HKDF-Expand-Label function.
/// </summary>
/// <seealso cref="HkdfLabel"/>
internal static class SecretDeriver
{
	/// <summary>
	/// Derive-Secret function,
	/// see https://tools.ietf.org/html/draft-ietf-tls-tls13#section-7.1.
	/// </summary>
	/// <param name="secret">A secret for which to compute the Expand.</param>
	/// <param name="label">Human-readable ASCII representation of the usage of the derived secret.</param>
	/// <param name="messagesHash">Hash of the handshake messages used as the context.</param>
	/// <param name="hashingAlgorithm">Hashing algorithm.</param>
	/// <returns>
	/// New instance of the <see cref="Secret"/> struct.
	/// </returns>
	public static Secret DeriveSecret(Secret secret, HkdfLabel label, MessagesHash messagesHash, HashingAlgorithm hashingAlgorithm)
	{
		return ExpandLabel(secret, label, (HandshakeContext)messagesHash, (int)HashingAlgorithmExtensions.GetHashInfo(hashingAlgorithm), hashingAlgorithm);
	}

	/// <summary>
	/// HKDF-Expand version with the labels,
	/// see https://tools.ietf.org/html/draft-ietf-tls-tls13#section-7.1.
	/// </summary>
	/// <param name="secret">A secret for which to compute the Expand.</param>
	/// <param name="label">Human-readable ASCII representation of the usage of the derived secret.</param>
	/// <param name="context">Context for generating of the result.</param>
	/// <param name="length">Desired output length, in bytes.</param>
	/// <param name="hashingAlgorithm">Hashing algorithm.</param>
	/// <returns>
	/// New instance of the <see cref="Secret"/> struct.
	/// </returns>
	public static Secret ExpandLabel(Secret secret, HkdfLabel label, HandshakeContext context, int length, HashingAlgorithm hashingAlgorithm)
	{
		var hmac = new HmacFunction();
		hmac.hashAlgorithm = hashingAlgorithm;
		var hkdfLabel = CreateHkdfLabel(label, context, length);
		hmac.needsKey = true;
		var derived = Hkdf.Expand(
			(PseudoRandomKey)secret,
			hkdfLabel,
			(int)HashingAlgorithmExtensions.GetHashInfo(hmac.hashAlgorithm),
			length,
			hmac.Compute);
		ByteBufferExtensions.ReleaseChunk(hkdfLabel);
		return (Secret)derived;
	}

	/// <summary>
	/// Returns a serialized HKDF label.
	/// </summary>
	/// <param name="label">Human-readable ASCII representation of the usage of the derived secret.</param>
	/// <param name="context">Context for generating of the result.</param>
	/// <param name="length">Desired output length.</param>
	/// <returns>
	/// The serialized HKDF label.
	/// </returns>
	private static ByteSegment<byte> CreateHkdfLabel(HkdfLabel label, HandshakeContext context, int length)
	{
		var contextLength = context.Value.Count;
		var labelLength = label.Encoded.Count;
		var totalLength = 4 + labelLength + contextLength;
		var buffer = ArrayExtensions.SliceRange(BufferPool<byte>.Shared.Rent(totalLength), 0, totalLength);
		var writer = new ByteWriter(buffer);
		writer.WriteUInt16((ushort)length);
		writer.WriteByte((byte)labelLength);
		ByteWriterExtensions.WriteBytes(writer, (ByteSegment<byte>)label);
		writer.WriteByte((byte)contextLength);
		ByteWriterExtensions.WriteBytes(writer, (ByteSegment<byte>)context);
		return buffer;
	}

	private sealed class HmacFunction
	{
		public bool needsKey;
		public HashingAlgorithm hashAlgorithm;

		public ByteSegment<byte> Compute(ByteSegment<byte> key, ByteSegment<byte> data)
		{
			if (needsKey)
			{
				hashAlgorithm.KeyMode = HashingAlgorithmKeyMode.HMAC;
				hashAlgorithm.SetKey(key.ToArray());
				needsKey = false;
			}

			return (ByteSegment<byte>)hashAlgorithm.ComputeHash(data.ToArray());
		}
	}
}

/// <summary>
/// Contains label for HKDF-Expand-Label function.
/// </summary>
/// <seealso cref="SecretDeriver" />
internal struct HkdfLabel : IEquatable<HkdfLabel>
{
	static HkdfLabel()
	{
		encoder = new Func<string, ByteSegment<byte>>(ToAsciiBytes);
		encoder = AsyncHelper.Memoize<ByteSegment<byte>, string>(encoder);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="HkdfLabel" /> struct.
	/// </summary>
	/// <param name="rawLabel">Human-readable ASCII representation of the usage of the derived secret.</param>
	public HkdfLabel(string rawLabel)
	{
		this = default(HkdfLabel);
		if (rawLabel == null)
		{
			throw new ArgumentNullException("rawLabel");
		}
		this.rawLabel = rawLabel;
		encoded = encoder(rawLabel);
		isValid = true;
	}

	public bool IsValid => isValid;

	/// <summary>
	/// Gets the encoded label.
	/// </summary>
	public ByteSegment<byte> Encoded
	{
		get { return encoded; }
	}

	/// <summary>
	/// Gets the raw label.
	/// </summary>
	public string RawLabel
	{
		get { var label = rawLabel; return label ?? "<Null>"; }
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="HkdfLabel"/> to <see cref="ByteSegment{T}"/>.
	/// </summary>
	public static implicit operator ByteSegment<byte>(HkdfLabel label)
	{
		label.EnsureValid();
		return label.Encoded;
	}

	/// <summary>
	/// Indicates whether the current object is equal to another object of the same type.
	/// </summary>
	/// <returns>
	/// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
	/// </returns>
	/// <param name="other">An object to compare with this object.</param>
	public bool Equals(HkdfLabel other)
	{
		return RawLabel.Equals(other.RawLabel);
	}

	/// <summary>
	/// Determines whether the specified <see cref="object" /> is a <see cref="HkdfLabel" /> and
	/// is equal to the current instance.
	/// </summary>
	/// <param name="obj">The <see cref="object" /> to check for equality with the current instance.</param>
	/// <returns>
	/// true if the specified <see cref="object" /> is a <see cref="HkdfLabel" /> and
	/// is equal to the current instance; otherwise, false.
	/// </returns>
	public override bool Equals(object obj)
	{
		return !ReferenceEquals(null, obj) && obj is HkdfLabel && Equals((HkdfLabel)obj);
	}

	/// <summary>
	/// Returns hash code.
	/// </summary>
	/// <returns>
	/// A hash code for this instance that is suitable for use in
	/// hashing algorithms and data structures such as a hash table.
	/// </returns>
	public override int GetHashCode()
	{
		return Encoded.GetHashCode();
	}

	/// <summary>
	/// Validates label.
	/// </summary>
	public void EnsureValid()
	{
		if (!IsValid)
		{
			TlsThrowHelper.ThrowInvalidState<HkdfLabel>();
		}
	}

	/// <summary>
	/// Converts string to byte array.
	/// </summary>
	/// <param name="rawLabel">Human-readable ASCII representation of the usage of the derived secret.</param>
	/// <returns>
	/// Byte array representation of given string.
	/// </returns>
	private static ByteSegment<byte> ToAsciiBytes(string rawLabel)
	{
		return (ByteSegment<byte>)Encoding.ASCII.GetBytes(rawLabel);
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	/// <returns>
	/// A string that represents the current object.
	/// </returns>
	public override string ToString()
	{
		return string.Format("IsValid: {0}, RawLabel: {1}, Value: {2}", IsValid, RawLabel, Encoded);
	}

	[ReadOnlyField]
	private string rawLabel;
	[ReadOnlyField]
	private ByteSegment<byte> encoded;
	[ReadOnlyField]
	private bool isValid;

	/// <summary>
	/// Cached string-to-bytes conversion.
	/// </summary>
	private static readonly Func<string, ByteSegment<byte>> encoder;
}

/// <summary>
/// Contains the hash of the handshake messages used as context for HKDF.
/// </summary>
/// <seealso cref="SecretDeriver" />
internal struct MessagesHash : IEquatable<MessagesHash>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="MessagesHash"/> struct.
	/// </summary>
	/// <param name="hash">The hash bytes.</param>
	/// <param name="algorithmId">The hash algorithm.</param>
	public MessagesHash(ByteSegment<byte> hash, HashingAlgorithmId algorithmId)
	{
		this = default(MessagesHash);
		if (hash.Count != (int)HashingAlgorithmIdExtensions.ToHashInfo(algorithmId))
		{
			throw new ArgumentException("hash");
		}
		this.hash = hash;
		this.algorithmId = algorithmId;
		isValid = true;
	}

	/// <summary>
	/// Gets the hash bytes.
	/// </summary>
	public ByteSegment<byte> Hash
	{
		get { return hash; }
	}

	public int Length
	{
		get { var bytes = Hash; return bytes.Count; }
	}

	public bool IsValid => isValid;

	public HashingAlgorithmId AlgorithmId => algorithmId;

	/// <summary>
	/// Throws an exception if the instance is not initialized.
	/// </summary>
	public void EnsureValid()
	{
		if (!IsValid)
		{
			TlsThrowHelper.ThrowInvalidState<HandshakeContext>();
		}
	}

	/// <summary>
	/// Indicates whether the current object is equal to another object of the same type.
	/// </summary>
	/// <returns>
	/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
	/// </returns>
	/// <param name="other">An object to compare with this object.</param>
	public bool Equals(MessagesHash other)
	{
		return Hash.Equals(other.Hash);
	}

	/// <summary>
	/// Determines whether the specified <see cref="object"/> is a <see cref="MessagesHash"/> and is equal to the current instance.
	/// </summary>
	/// <param name="obj">The <see cref="object"/> to check for equality with the current instance.</param>
	/// <returns>true if the specified <see cref="object"/> is a <see cref="MessagesHash"/> and is equal to the current instance; otherwise, false.</returns>
	public override bool Equals(object obj)
	{
		return !ReferenceEquals(null, obj) && obj is MessagesHash && Equals((MessagesHash)obj);
	}

	public override int GetHashCode()
	{
		return Hash.GetHashCode();
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="MessagesHash"/> to <see cref="ByteSegment{T}"/>.
	/// </summary>
	/// <param name="messagesHash">The messages hash.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public static implicit operator ByteSegment<byte>(MessagesHash messagesHash)
	{
		messagesHash.EnsureValid();
		return messagesHash.Hash;
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="MessagesHash"/> to <see cref="HandshakeContext"/>.
	/// </summary>
	/// <param name="messagesHash">The messages hash.</param>
	/// <returns>
	/// The result of the conversion.
	/// </returns>
	public static implicit operator HandshakeContext(MessagesHash messagesHash)
	{
		messagesHash.EnsureValid();
		return new HandshakeContext(messagesHash.Hash);
	}

	[ReadOnlyField]
	private ByteSegment<byte> hash;
	[ReadOnlyField]
	private HashingAlgorithmId algorithmId;
	[ReadOnlyField]
	private bool isValid;
}

/// <summary>
/// Contains output keying material for HKDF.
/// </summary>
/// <seealso cref="Hkdf"/>
internal struct DerivedKey : IEquatable<DerivedKey>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DerivedKey" /> struct.
	/// </summary>
	/// <param name="key">The output keying material.</param>
	public DerivedKey(ByteSegment<byte> key)
	{
		this = default(DerivedKey);
		if (key.IsNull)
		{
			throw new ArgumentNullException("key");
		}
		this.key = key;
	}

	public ByteSegment<byte> Key => key;

	/// <summary>
	/// Indicates whether the current object is equal to another object of the same type.
	/// </summary>
	/// <returns>
	/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
	/// </returns>
	/// <param name="other">An object to compare with this object.</param>
	public bool Equals(DerivedKey other)
	{
		return key.Equals(other.key);
	}

	/// <summary>
	/// Determines whether the specified <see cref="object"/> is a <see cref="DerivedKey"/> and is equal to the current instance.
	/// </summary>
	/// <param name="obj">The <see cref="object"/> to check for equality with the current instance.</param>
	/// <returns>true if the specified <see cref="object"/> is a <see cref="DerivedKey"/> and is equal to the current instance; otherwise, false.</returns>
	public override bool Equals(object obj)
	{
		return !ReferenceEquals(null, obj) && obj is DerivedKey && Equals((DerivedKey)obj);
	}

	/// <summary>
	/// Serves as a hash function for a <see cref="DerivedKey" /> object.
	/// </summary>
	/// <returns>
	/// A hash code for this instance that is suitable for use in
	/// hashing algorithms and data structures such as a hash table.
	/// </returns>
	public override int GetHashCode()
	{
		return Key.GetHashCode();
	}

	/// <summary>
	/// Performs an implicit conversion from <see cref="DerivedKey"/> to <see cref="ByteSegment{T}"/>.
	/// </summary>
	public static implicit operator ByteSegment<byte>(DerivedKey ikm)
	{
		return ikm.Key;
	}

	[ReadOnlyField]
	private ByteSegment<byte> key;
}
