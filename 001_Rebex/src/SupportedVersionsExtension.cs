using System;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal struct SupportedVersionsExtension : IEquatable<SupportedVersionsExtension>
{
	// The minimum length of the extension data.
	private const int minLength = 2;
	// The maximum length of the extension data.
	private const int maxLength = 254;

	[ReadOnlyField]
	private ContentType context;
	[ReadOnlyField]
	private ByteSegment<ProtocolVersion> versions;
	[ReadOnlyField]
	private ProtocolVersion singleVersion;

	[ReadOnlyField]
	private bool isVersionList;

	[ReadOnlyField]
	private bool isSingleVersion;

	[ReadOnlyField]
	private bool isInitialized;

	/// <summary>
	/// Creates a new <see cref="SupportedVersionsExtension"/> instance, with collection of versions.
	/// </summary>
	/// <param name="versions">Supported TLS versions.</param>
	/// <param name="context">Handshake messages context.</param>
	/// <exception cref="ArgumentNullException"><paramref name="versions"/> is <see langword="null"/> (<c>Nothing</c> in Visual Basic).</exception>
	public SupportedVersionsExtension(ByteSegment<ProtocolVersion> versions, ContentType context)
		: this()
	{
		if (versions.IsNull)
			throw new ArgumentNullException(nameof(versions));

		this.context = context;
		this.versions = versions;
		this.isInitialized = true;
		this.isSingleVersion = false;
		this.isVersionList = true;
	}

	/// <summary>
	/// Creates a new <see cref="SupportedVersionsExtension"/> instance,
	/// with selected TLS version.
	/// </summary>
	/// <param name="version">Selected TLS version.</param>
	/// <param name="context">Handshake messages context.</param>
	public SupportedVersionsExtension(ProtocolVersion version, ContentType context)
		: this()
	{
		this.context = context;
		this.singleVersion = version;
		this.isInitialized = true;
		this.isSingleVersion = true;
		this.isVersionList = false;
	}

	/// <summary>
	/// Gets the collection of TLS versions.
	/// </summary>
	public ByteSegment<ProtocolVersion> Versions => this.versions;

	/// <summary>
	/// Gets the single TLS version.
	/// </summary>
	public ProtocolVersion SingleVersion => this.singleVersion;

	/// <summary>
	/// Gets a value indicating whether
	/// this instance specifies collection of TLS versions.
	/// </summary>
	public bool IsVersionList => this.isVersionList;

	/// <summary>
	/// Gets a value indicating whether
	/// this instance specifies a single TLS version.
	/// </summary>
	public bool IsSingleVersion => this.isSingleVersion;

	/// <summary>
	/// Gets a value indicating whether
	/// this instance was initialized.
	/// </summary>
	public bool IsInitialized => this.isInitialized;

	public static implicit operator Extension(SupportedVersionsExtension supportedVersionsExtension)
	{
		return supportedVersionsExtension.ToExtension();
	}

	public static explicit operator SupportedVersionsExtension(Extension extension)
	{
		return FromExtension(extension);
	}

	public static SupportedVersionsExtension FromExtension(Extension extension)
	{
		if (extension.Type != ExtensionType.SupportedVersions)
			throw new InvalidCastException();

		var rawData = extension.Data;
		var context = extension.Context;

		if (context != ContentType.ServerHello)
			return ReadFromClientHello(rawData, context);

		return ReadFromServerHello(rawData, context);
	}

	private static SupportedVersionsExtension ReadFromClientHello(ByteSegment<byte> rawData, ContentType context)
	{
		IBinaryReader extReaderClientHello = new ByteWriter(rawData);
		//Length (2 bytes)
		var tlsVersions = extReaderClientHello.ReadInt16();
		if (tlsVersions < SupportedVersionsExtension.minLength || tlsVersions > SupportedVersionsExtension.maxLength)
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		//List Length (1 byte)
		var length = extReaderClientHello.ReadByte();
		if (IsInvalidLength(length))
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		var lengthByType = length / sizeof(ushort);
		var versionList = ReaderExtensions.ReadArray(extReaderClientHello, r => (ProtocolVersion)r.ReadUInt16(), lengthByType);

		if (!ReaderExtensions.IsAtEnd(extReaderClientHello))
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		return new SupportedVersionsExtension((ByteSegment<ProtocolVersion>)versionList, context);
	}

	private static bool IsInvalidLength(byte length)
	{
		return length % 2 != 0;
	}

	private static SupportedVersionsExtension ReadFromServerHello(ByteSegment<byte> rawData, ContentType context)
	{
		IBinaryReader extReaderServerHello = new ByteWriter(rawData);
		//Length (2 bytes)
		var tlsVersion = extReaderServerHello.ReadInt16();
		if (tlsVersion < SupportedVersionsExtension.minLength || tlsVersion > SupportedVersionsExtension.maxLength)
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		var version = (ProtocolVersion)extReaderServerHello.ReadUInt16();

		return new SupportedVersionsExtension(version, context);
	}

	public Extension ToExtension()
	{
		if (!this.IsInitialized)
			TlsThrowHelper.ThrowInvalidState<SupportedVersionsExtension>();

		ushort length;
		Action<ByteWriter> writeData;
		if (this.IsSingleVersion)
			writeData = GetSingleVersionWriter(out length);
		else
			writeData = GetVersionListWriter(out length);

		return new TypedExtension<SupportedVersionsExtension>(ExtensionType.SupportedVersions, this, writeData, this.context, length);
	}

	private Action<ByteWriter> GetVersionListWriter(out ushort length)
	{
		var versions = this.Versions;
		// (2 bytes * count of the versions)
		var versionsByteLength = versions.Count * 2;
		// + (1 byte) versions list length
		var extensionLength = (ushort)(versionsByteLength + 1);
		length = extensionLength;

		return writer =>
		{
			writer.WriteUInt16(extensionLength);

			//Add version length
			writer.WriteByte((byte)versionsByteLength);

			//Add versions
			ArrayUtils.ForEach(versions, version => writer.WriteUInt16((ushort)version));
		};
	}

	private Action<ByteWriter> GetSingleVersionWriter(out ushort length)
	{
		var version = this.SingleVersion;
		ushort extensionLength = 2;
		length = extensionLength;

		return writer =>
		{
			writer.WriteUInt16(extensionLength);
			writer.WriteUInt16((ushort)version);
		};
	}

	/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
	public bool Equals(SupportedVersionsExtension other)
	{
		return this.Versions.Equals(other.Versions) &&
			   this.SingleVersion == other.SingleVersion &&
			   (this.IsVersionList == other.IsVersionList
				&& this.IsSingleVersion == other.IsSingleVersion
				&& this.IsInitialized == other.IsInitialized);
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
			return false;

		return obj is SupportedVersionsExtension && Equals((SupportedVersionsExtension)obj);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			var hashCode = this.Versions.GetHashCode();
			hashCode = (hashCode * 397) ^ (ushort)this.SingleVersion;
			hashCode = (hashCode * 397) ^ this.IsVersionList.GetHashCode();
			hashCode = (hashCode * 397) ^ this.IsSingleVersion.GetHashCode();
			hashCode = (hashCode * 397) ^ this.IsInitialized.GetHashCode();
			return hashCode;
		}
	}
}
