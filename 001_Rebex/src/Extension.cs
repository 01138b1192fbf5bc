/*
 * Base for a TLS extension that is backed either by stored bytes or by a delegate that writes its
 * body. Write emits the type as two bytes and then runs WriteAction. Data returns the stored
 * bytes, or renders WriteAction into a fresh ByteWriter on each read. Create picks the
 * TypedExtension subtype for a type code and gives it the matching parser, which runs only later,
 * when As is called. Copy turns a delegate-backed instance into a byte-backed one through Create.
 */
using System;
using System.Linq;
using Rebex;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal abstract class Extension : IEquatable<Extension>
{
	private const string CouldntReturnTExtensionString = "Could not return TExtension.";

	[ReadOnlyField] private ushort length;
	[ReadOnlyField] private ByteSegment<byte> rawData;
	[ReadOnlyField] private ExtensionType type;
	[ReadOnlyField] private ContentType context;

	/// <summary>
	/// Byte-backed form: WriteAction passes initialData with the writer to
	/// ByteWriterExtensions.ToBigEndian. The length counts the two type bytes plus the data, e.g. 6
	/// data bytes give 8.
	/// </summary>
	protected Extension(
		ExtensionType extensionType,
		ByteSegment<byte> initialData,
		ContentType state)
	{
		const int ExtensionTypeLength = 2;

		WriteAction = extensionData =>
		{
			ByteWriterExtensions.ToBigEndian(extensionData, initialData);
		};

		type = extensionType;
		rawData = initialData;
		this.context = state;
		length = (ushort)(ExtensionTypeLength + initialData.Count);
	}

	protected Extension(
		ExtensionType extensionType,
		Action<ByteWriter> extensionWriteFunction,
		ContentType state,
		ushort byteLength)
		: this(
		extensionType, extensionWriteFunction, byteLength)
	{
		this.context = state;
	}
	
	/// <summary>
	/// Delegate-backed form: byteLength is the body size the caller reports, so the length adds the
	/// two type bytes and two length bytes, e.g. 4 gives 8. Context defaults to ServerHello unless
	/// the overload above sets it.
	/// </summary>
	protected Extension(
		ExtensionType extensionType,
		Action<ByteWriter> extensionWriteFunction,
		ushort byteLength)
	{
		if (extensionWriteFunction == null)
		{
			throw new ArgumentNullException("writeDataWithoutTypeFunc");
		}

		const int ExtensionTypeLength = 2;
		const int ExtensionDataLengthLength = 2;

		type = extensionType;
		WriteAction = extensionWriteFunction;
		length = (ushort)(ExtensionTypeLength + ExtensionDataLengthLength + byteLength);
		context = ContentType.ServerHello;
	}

	public ExtensionType Type
	{
		get { return type; }
	}

	public bool IsDefined
	{
		get { return Enum.IsDefined(typeof(ExtensionType), Type); }
	}

	public ByteSegment<byte> Data
	{
		get
		{
			// Byte-backed instances return their stored segment; others are rendered anew on each
			// call, so each read allocates.
			if (!rawData.IsNull)
			{
				return rawData;
			}

			var workingStream = new ByteWriter();
			WriteAction.Invoke(workingStream);

			return (ByteSegment<byte>)workingStream.ToArray();
		}
	}

	public Action<ByteWriter> WriteAction { get; private set; }


	public ushort GetLength()
	{
		return length;
	}

	public ContentType Context
	{
		get { return context; }
	}

	public void Write(ByteWriter workingStream)
	{
		if (workingStream == null)
		{
			throw new ArgumentNullException("packetStream");
		}

		WriteHeader(workingStream);

		WriteAction.Invoke(workingStream);
	}

	public void WriteHeader(ByteWriter workingStream)
	{
		workingStream.WriteUInt16((ushort) type);
	}

	/// <summary>
	/// Byte-backed instances are returned as is, not cloned. Otherwise the body is rendered once
	/// and passed to Create, which picks the subtype and parser for the type and keeps the context;
	/// rawData is then set from a second ToArray of the same writer.
	/// </summary>
	public Extension Copy()
	{
		if (!rawData.IsNull)
		{
			return this;
		}

		var workingStream = new ByteWriter();
		WriteAction.Invoke(workingStream);

		Extension result = Create(type, (ByteSegment<byte>)workingStream.ToArray(), context);
		result.rawData = (ByteSegment<byte>)workingStream.ToArray();

		return result;
	}


	public bool Equals(Extension other)
	{
		// Compares the type and the stored rawData segment only; WriteAction output is not
		// rendered here.
		return (Type == other.Type) && rawData.Equals(other.rawData);
	}

	/// <summary>
	/// Succeeds only when this instance was built as a TypedExtension of exactly TExtension; the
	/// value comes from TypedExtension.GetValue, which may parse and throw there.
	/// </summary>
	public TExtension As<TExtension>() where TExtension : struct
	{
		var extension = this as TypedExtension<TExtension>;
		if (extension == null)
		{
			throw new InvalidOperationException(CouldntReturnTExtensionString);
		}

		return extension.GetValue();
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj)) return false;
		return obj is Extension && Equals((Extension)obj);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			var hashCode = rawData.GetHashCode();
			hashCode = (hashCode*397) ^ (ushort)Type;
			return hashCode;
		}
	}

	public override string ToString()
	{
		const string StringFormat = "{0}: data=byte[{1}]";

		var valuesArray = new object[2];
		valuesArray[0] = TlsValueHelper.GetExtensionName(Type);
		valuesArray[1] = Data.Count;

		return StringFormatter.InvariantFormat(StringFormat, valuesArray);
	}

	public static Extension Create(
		ExtensionType extensionType,
		ByteSegment<byte> data,
		ContentType state)
	{
		switch (extensionType)
		{
			case ExtensionType.ServerName:
				return new TypedExtension<ServerNameExtension>(
					extensionType, data, state, ServerNameExtension.FromExtension);

			case ExtensionType.SupportedGroups:
				return new TypedExtension<SupportedGroupsExtension>(
					extensionType, data, state, SupportedGroupsExtension.Parse);

			case ExtensionType.SignatureAlgorithms:
				return new TypedExtension<SignatureAlgorithmsExtension>(
					extensionType, data, state, SignatureAlgorithmsExtension.FromExtension);

			case ExtensionType.ApplicationLayerProtocolNegotiation:
				return new TypedExtension<AlpnExtension>(
					extensionType, data, state, AlpnExtension.FromExtension);

			case ExtensionType.PreSharedKey:
				return new TypedExtension<PreSharedKeyExtension2>(
					extensionType, data, state, PreSharedKeyExtension2.FromExtension);

			case ExtensionType.EarlyData:
				return new TypedExtension<EarlyDataExtension>(
					extensionType, data, state, EarlyDataExtension.Parse);

			case ExtensionType.SupportedVersions:
				return new TypedExtension<SupportedVersionsExtension>(
					extensionType, data, state, SupportedVersionsExtension.FromExtension);

			case ExtensionType.Cookie:
				return new TypedExtension<CookieExtension>(
					extensionType, data, state, CookieExtension.FromExtension);

			case ExtensionType.PskKeyExchangeModes:
				return new TypedExtension<KeyExchangeModesExtension>(
					extensionType, data, state, KeyExchangeModesExtension.Parse);

			case ExtensionType.CertificateAuthorities:
				return new TypedExtension<AuthoritiesExtension>(
					extensionType, data, state, AuthoritiesExtension.FromExtension);

			case ExtensionType.PostHandshakeAuth:
				return new TypedExtension<PostHandshakeAuthExtension>(
					extensionType, data, state, PostHandshakeAuthExtension.Parse);

			// Outside ClientHello, the data size chooses the form: 4 bytes or fewer take the
			// HelloRetryRequest parser, and 5 or more take the ServerHello one.
			case ExtensionType.KeyShare: // Client Hello, Hello Retry Request and Server Hello
				if (state == ContentType.ClientHello)
				{
					return new TypedExtension<KeyShareClientHelloExtension>(
						extensionType, data, state, KeyShareClientHelloExtension.Parse);
				}
				if (data.Count <= 4)
				{
					return new TypedExtension<KeyShareHelloRetryRequestExtension>(
						extensionType, data, state, KeyShareHelloRetryRequestExtension.Parse);
				}
				return new TypedExtension<KeyShareServerHelloExtension>(
					extensionType, data, state, KeyShareServerHelloExtension.Parse);


			// Any other type code, defined or not, still gets a TypedExtension, parsed by
			// UnknownExtensionFactory.CreateUnknown.
			default:
				return new TypedExtension<UnknownExtensionFactory>(extensionType, data, state, UnknownExtensionFactory.CreateUnknown);
		}
	}
}
