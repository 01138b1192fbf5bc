using System;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

/// <summary>
/// <c>CookieExtension</c> extension included by the server in the <c>HelloRetryRequest</c> message and by a client in the next <c>ClientHello</c>.
/// It allows statelessness for <c>HelloRetryRequest</c> by transferring all the state in this extension.
/// </summary>
internal struct CookieExtension : IEquatable<CookieExtension>
{
	/// <summary>
	/// Minimal length of the cookie (used for validation).
	/// </summary>
	public const int MinCookieLength = 1;

	/// <summary>
	/// Maximal length of the cookie (used for validation).
	/// </summary>
	public const int MaxCookieLength = UInt16.MaxValue;

	/// <summary>
	/// The cookie value.
	/// </summary>
	[ReadOnlyField]
	private readonly ByteSegment<byte> cookieValue;

	/// <summary>
	/// Flag indicating whether this instance was constructed using the public constructor.
	/// </summary>
	[ReadOnlyField]
	private readonly bool isAssigned;

	/// <summary>
	/// Constructs the instance of <see cref="CookieExtension"/>.
	/// </summary>
	/// <param name="value">The cookie value.</param>
	public CookieExtension(ByteSegment<byte> value)
	{
		if (value.IsNull)
			throw new ArgumentNullException(nameof(value));

		cookieValue = value;
		isAssigned = true;
	}

	/// <summary>
	/// Flag indicating whether this instance was constructed using the public constructor and is not an uninitialized structure instance.
	/// </summary>
	public bool HasValue => isAssigned;

	/// <summary>
	/// Value of the extension.
	/// </summary>
	public ByteSegment<byte> Value => cookieValue;

	/// <summary>
	/// Declares implicit conversion from the <see cref="CookieExtension"/> to <see cref="Extension"/> structure.
	/// </summary>
	/// <param name="cookieExtension">Implicitly converted object to handle.</param>
	/// <returns>Converted extension handled by the <see cref="Extension"/>.</returns>
	public static implicit operator Extension(CookieExtension cookieExtension) => cookieExtension.ToExtension();

	/// <summary>
	/// Declares explicit casting from <see cref="Extension"/> to <see cref="CookieExtension"/> structure.
	/// </summary>
	/// <param name="extension">Cast object to structure.</param>
	/// <returns>Filled structure <see cref="CookieExtension"/>.</returns>
	/// <exception cref="InvalidCastException">When the cast operation cannot be provided successfully.</exception>
	public static explicit operator CookieExtension(Extension extension)
		=> FromExtension(extension);

	/// <summary>
	/// Creates the structure from <see cref="Extension"/>.
	/// </summary>
	/// <param name="extension">Input extension.</param>
	/// <returns>Filled structure <see cref="CookieExtension"/>.</returns>
	/// <exception cref="InvalidCastException">When the cast operation cannot be provided successfully.</exception>
	public static CookieExtension FromExtension(Extension extension)
	{
		if (extension.Type != ExtensionType.Cookie)
			throw new InvalidCastException();

		ByteSegment<byte> rawData = extension.Data;
		IBinaryReader reader = new ByteWriter(rawData);

		// Read the length of the rest of the data in the extension.
		ushort length = reader.ReadUInt16();
		if (length < sizeof(ushort) + MinCookieLength)
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		// Read the length of the cookie.
		ushort cookieLength = reader.ReadUInt16();
		if (cookieLength < MinCookieLength || cookieLength > MaxCookieLength)
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		ByteSegment<byte> cookie = ReaderExtensions.ReadBytesOrEmpty(reader, cookieLength);

		if (!ReaderExtensions.IsAtEnd(reader))
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		return new CookieExtension(cookie);
	}

	/// <summary>
	/// Convenience member serializing the instance.
	/// </summary>
	/// <returns>Created extension.</returns>
	public Extension ToExtension()
	{
		if (!HasValue)
			TlsThrowHelper.ThrowInvalidState<CookieExtension>();

		ByteSegment<byte> cookie = Value;
		ushort length = (ushort)(cookie.Count + sizeof(ushort));

		// Append the length of the following data and the cookie.
		Action<ByteWriter> buffer = writer =>
								{
								    writer.WriteUInt16(length);
								    writer.WriteUInt16((ushort)cookie.Count);
								    ByteWriterExtensions.WriteSegment(writer, cookie);
								};

		return new TypedExtension<CookieExtension>(ExtensionType.Cookie, this, buffer, length);
	}

	/// <summary>
	/// Equality.
	/// </summary>
	public bool Equals(CookieExtension other)
	{
		if (HasValue != other.HasValue)
			return false;

		return cookieValue.Equals(other.cookieValue);
	}

	/// <summary>
	/// Equality.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
			return false;

		return obj is CookieExtension && Equals((CookieExtension)obj);
	}

	/// <summary>
	/// Hash code of object.
	/// </summary>
	public override int GetHashCode()
	{
		bool isAss = HasValue;

		unchecked
		{
			return (isAss.GetHashCode() * 397) ^ cookieValue.GetHashCode();
		}
	}
}
