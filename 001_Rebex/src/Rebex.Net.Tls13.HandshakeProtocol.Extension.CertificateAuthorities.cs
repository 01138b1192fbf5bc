using System;
using System.Collections.Generic;
using System.Linq;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Security.Certificates;
using Rebex.Utils;

/// <summary>
/// <c>CertificateAuthorities</c> extension used to indicate which CA's are supported.
/// </summary>
internal struct AuthoritiesExtension : IEquatable<AuthoritiesExtension>
{
	/// <summary>
	/// Value signalizing the minimum size of the raw (byte[]) CA data.
	/// </summary>
	public const int MIN_VALUE_SIZE = sizeof(ushort) + sizeof(byte) + sizeof(byte) + sizeof(byte);

	/// <summary>
	/// Value signalizing the maximum size of the raw (byte[]) CA data.
	/// </summary>
	public const int MAX_VALUE_SIZE = UInt16.MaxValue;

	/// <summary>
	/// Minimum size of the list of authorities.
	/// </summary>
	public const int MIN_CA_SEQUENCE_DER_ENCODING_SIZE = sizeof(byte) + sizeof(byte) + sizeof(byte);

	/// <summary>
	/// Maximum size of the list of authorities.
	/// </summary>
	public const int MAX_CA_SEQUENCE_DER_ENCODING_SIZE = UInt16.MaxValue;

	/// <summary>
	/// Minimum size of one encoded authority.
	/// </summary>
	public const int MIN_AUTHORITIES_DATA = sizeof(byte);

	/// <summary>
	/// Maximum size of one encoded authority.
	/// </summary>
	public const int MaxEncodedLength = UInt16.MaxValue;

	/// <summary>
	/// Value of the <c>Authorities</c> field.
	/// </summary>
	[ReadOnlyField]
	private readonly ByteSegment<DistinguishedName> authorities;

	/// <summary>
	/// Flag indicating whether this instance was constructed using the public constructor and is not an uninitialized structure instance.
	/// </summary>
	[ReadOnlyField]
	private readonly bool isAssigned;

	/// <summary>
	/// Constructs structure instance with the specified info.
	/// </summary>
	/// <param name="authorities">Distinguished names of a list of CAs.</param>
	/// <exception cref="ArgumentException"><paramref name="authorities"/> is <c>null</c>.</exception>
	public AuthoritiesExtension(ByteSegment<DistinguishedName> authorities)
	{
		if (authorities.IsNull)
			throw new ArgumentException(nameof(authorities));

		this.authorities = authorities;
		isAssigned = true;
	}

	/// <summary>
	/// Gets the flag indicating whether this instance was constructed using the public constructor and is not an uninitialized structure instance.
	/// </summary>
	public bool IsSet => isAssigned;

	/// <summary>
	/// Distinguished names of the CAs.
	/// </summary>
	public ByteSegment<DistinguishedName> Authorities => authorities;

	/// <summary>
	/// Equality.
	/// </summary>
	public bool Equals(AuthoritiesExtension other)
		=> AuthoritiesToString().Equals(other.AuthoritiesToString());

	/// <summary>
	/// Convenience ToString.
	/// </summary>
	public override string ToString()
		=> AuthoritiesToString();

	/// <summary>
	/// Equality.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
			return false;

		return obj is AuthoritiesExtension && Equals((AuthoritiesExtension)obj);
	}

	/// <summary>
	/// Hash code of object.
	/// </summary>
	public override int GetHashCode()
		=> AuthoritiesToString().GetHashCode();

	/// <summary>
	/// Converts the <see cref="AuthoritiesExtension"/> to the generic <see cref="Extension"/>.
	/// </summary>
	/// <param name="authoritiesExtension">Extension to convert.</param>
	/// <returns>An instance of <see cref="Extension"/>.</returns>
	public static implicit operator Extension(AuthoritiesExtension authoritiesExtension)
		=> authoritiesExtension.ToExtension();

	/// <summary>
	/// Creates instance of <see cref="AuthoritiesExtension"/> from the generic <see cref="Extension"/>.
	/// </summary>
	/// <param name="extension">Extension used to create the <see cref="AuthoritiesExtension"/> instance.</param>
	/// <returns>An instance of <see cref="AuthoritiesExtension"/>.</returns>
	/// <exception cref="InvalidCastException">Mismatched <see cref="Extension.Type"/>.</exception>
	public static explicit operator AuthoritiesExtension(Extension extension) => FromExtension(extension);

	/// <summary>
	/// Static helper method for creation of <see cref="AuthoritiesExtension"/> using the cast operations.
	/// </summary>
	/// <param name="extension">Extension used to create the <see cref="AuthoritiesExtension"/> instance.</param>
	/// <returns>An instance of <see cref="AuthoritiesExtension"/>.</returns>
	/// <exception cref="InvalidCastException">Mismatched <see cref="Extension.Type"/>.</exception>
	/// <exception cref="DecodeErrorException">The raw (byte[]) data are not valid.</exception>
	public static AuthoritiesExtension FromExtension(Extension extension)
	{
		if (extension.Type != ExtensionType.CertificateAuthorities)
			throw new InvalidCastException();

		ByteSegment<byte> rawData = extension.Data;
		IBinaryReader reader = new ByteWriter(rawData);

		// Read the length of the rest of the data in the extension.
		ushort length = reader.ReadUInt16();
		if (length < MIN_VALUE_SIZE || length > MAX_VALUE_SIZE)
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		// Get the length of the authorities sequence.
		ushort authoritiesLength = reader.ReadUInt16();
		if (authoritiesLength < MIN_CA_SEQUENCE_DER_ENCODING_SIZE || length > MAX_VALUE_SIZE)
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		ByteSegment<DistinguishedName> authorities = ReaderExtensions.ReadExtensions(reader, ParseAndDecodeAuthority, authoritiesLength);

		if (!ReaderExtensions.IsAtEnd(reader))
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		return new AuthoritiesExtension(authorities);
	}

	/// <summary>
	/// Convenience method that creates the generic extension from this instance.
	/// </summary>
	/// <returns>Created extension.</returns>
	public Extension ToExtension()
	{
		if (!IsSet)
			TlsThrowHelper.ThrowInvalidState<AuthoritiesExtension>();

		// Pre-compile the sequence.
		byte[][] preparedAuthorities = ((IEnumerable<DistinguishedName>)Authorities).Select(authority => authority.ToArray()).ToArray();
		ushort authoritiesLength = (ushort)preparedAuthorities.Aggregate(0, (current, authority)
			=> current + authority.Length + sizeof(ushort));

		// Whole length of the extension data.
		ushort length = (ushort)(authoritiesLength + sizeof(ushort));

		// Append the length of the following data and the authorities.
		Action<ByteWriter> buffer = writer =>
								{
								    writer.WriteUInt16(length);
								    writer.WriteUInt16(authoritiesLength);
								    ArrayUtils.ForEach(preparedAuthorities, certAuthority =>
								    {
								        writer.WriteUInt16((ushort)certAuthority.Length);
								        writer.WriteBytes(certAuthority);
								    });
								};

		return new TypedExtension<AuthoritiesExtension>(ExtensionType.CertificateAuthorities, this, buffer, length);
	}

	/// <summary>
	/// Parse the sequence, containing one <c>CertificateAuthority</c>.
	/// </summary>
	/// <param name="subReader">Sequence holding one specific CA.</param>
	/// <returns>Distinguished name of one specific CA.</returns>
	private static DistinguishedName ParseAndDecodeAuthority(IBinaryReader subReader)
	{
		ushort authorityLength = subReader.ReadUInt16();
		if (authorityLength < MIN_AUTHORITIES_DATA || authorityLength > MaxEncodedLength)
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		byte[] authority = subReader.ReadBytes(authorityLength);

		return new DistinguishedName(authority);
	}

	/// <summary>
	/// Convenience method for creating a text description of the authorities.
	/// </summary>
	/// <returns>Authorities separated by semicolons.</returns>
	private string AuthoritiesToString() => ((IEnumerable<DistinguishedName>)Authorities).Aggregate(string.Empty, (current, authority) =>
			current == string.Empty ? authority.ToString() : current + ';' + authority);
}
