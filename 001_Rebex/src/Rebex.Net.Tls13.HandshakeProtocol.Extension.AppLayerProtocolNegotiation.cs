using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Rebex.EncodingTools;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

/// <summary>
/// Class that represents an Application-Layer Protocol Negotiation extension (.ALPN) extension, that allows the server
/// and the client to negotiate an Application Layer Protocol, for use within the TLS session.
/// </summary>
internal struct AlpnExtension : IEquatable<AlpnExtension>
{
	/// <summary>
	/// Minimal length of the extension data.
	/// </summary>
	private const int MIN_PROTOCOL_NAME_UTF8_ENCODED_LENGTH = 2;

	/// <summary>
	/// Maximal length of the extension data.
	/// </summary>
	private const int MAX_PROTOCOL_NAME_UTF8_ENCODED_LENGTH = 65535;

	/// <summary>
	/// Minimal length of the UTF-8 encoded protocol name.
	/// </summary>
	private const int DEFAULT_EXTENSION_LENGTH = 1;

	/// <summary>
	/// Maximal length of the UTF-8 encoded protocol name.
	/// </summary>
	private const int MAX_UTF8_ENCODED_LENGTH_OF_STRING = 255;

	/// <summary>
	/// Error message used when a protocol name has an invalid encoded length.
	/// </summary>
	private const string INDICATED_PROTOCOL_NOT_OFFERED_BY_CLIENT_ERROR_MSG =
		"AppLayerProtocolNegotiation extension - invalid length of the utf8 encoded protocol name.";

	/// <summary>
	/// Type of the message the extension belongs to.
	/// </summary>
	[ReadOnlyField]
	private readonly ContentType format;

	/// <summary>
	/// Optional. List of Application-Layer Protocol that can be employed that the next layer supports.
	/// </summary>
	[ReadOnlyField]
	private readonly ByteSegment<string> protocolNamesList;

	/// <summary>
	/// Flag indicating whether the value <see cref="protocolNamesList"/> is assigned.
	/// </summary>
	[ReadOnlyField]
	private readonly bool isAssignedProtocolNames;

	/// <summary>
	/// Flag indicating whether the value <see cref="selectedAppProtocol"/> is assigned.
	/// </summary>
	[ReadOnlyField]
	private readonly bool isAssignedAppProtocol;

	/// <summary>
	/// Flag indicating whether this instance was constructed using the public constructor.
	/// </summary>
	[ReadOnlyField]
	private readonly bool isAssigned;

	/// <summary>
	/// Optional. Application-Layer selected by the server.
	/// </summary>
	[ReadOnlyField]
	private readonly string selectedAppProtocol;

	/// <summary>
	/// Creates the extension holding the list of offered protocols.
	/// </summary>
	/// <param name="appLayerProtocolNames">Practical list of Application-Layer Protocol.</param>
	/// <param name="formatType">Type of the message the extension belongs to.</param>
	/// <exception cref="ArgumentException">If <paramref name="appLayerProtocolNames"/> is null.</exception>
	public AlpnExtension(ByteSegment<string> appLayerProtocolNames, ContentType formatType)
	{
		this = default(AlpnExtension);

		if (appLayerProtocolNames.IsNull)
			throw new ArgumentException("appProtocolNames");

		format = formatType;
		protocolNamesList = appLayerProtocolNames;
		isAssignedProtocolNames = true;
		isAssignedAppProtocol = false;
		isAssigned = true;
	}

	/// <summary>
	/// Creates the extension holding the protocol selected by the server.
	/// </summary>
	/// <param name="selectedAppProtocol">Application-Layer Protocol selection by the server.</param>
	/// <param name="formatType">Type of the message the extension belongs to.</param>
	public AlpnExtension(string selectedAppProtocol, ContentType formatType)
	{
		this = default(AlpnExtension);

		if (string.IsNullOrEmpty(nameof(selectedAppProtocol)))
			throw new ArgumentException(nameof(selectedAppProtocol));

		format = formatType;
		this.selectedAppProtocol = selectedAppProtocol;
		isAssignedProtocolNames = false;
		isAssignedAppProtocol = true;
		isAssigned = true;
	}

	/// <summary>
	/// Type of the message the extension belongs to.
	/// </summary>
	public ContentType Format => format;

	/// <summary>
	/// Practical list of Application-Layer Protocol.
	/// </summary>
	public ByteSegment<string> Protocols => protocolNamesList;

	/// <summary>
	/// Flag indicating whether this extension holds a list of protocols.
	/// </summary>
	public bool IsList => isAssignedProtocolNames;

	/// <summary>
	/// Flag indicating whether this extension holds the selected protocol.
	/// </summary>
	public bool IsSelected => isAssignedAppProtocol;

	/// <summary>
	/// Flag indicating whether this instance was constructed using the public constructor and is not an uninitialized structure instance.
	/// </summary>
	public bool IsInitialized => isAssigned;

	/// <summary>
	/// Application-Layer selected by the server.
	/// </summary>
	public string SelectedProtocol => selectedAppProtocol;

	/// <summary>
	/// Converts the ALPN extension to a generic extension.
	/// </summary>
	/// <param name="appLayerProtocolNegotiationExtensionExtension">Extension to convert.</param>
	/// <returns>Freshly generated extension.</returns>
	public static implicit operator Extension(AlpnExtension appLayerProtocolNegotiationExtensionExtension)
		=> appLayerProtocolNegotiationExtensionExtension.ToExtension();

	/// <summary>
	/// Explicit conversion from <see cref="Extension"/> to <see cref="AlpnExtension"/>.
	/// </summary>
	/// <param name="extension">Input to cast into a <see cref="AlpnExtension"/> structure.</param>
	/// <returns>Structure <see cref="AlpnExtension"/> filled with the <paramref name="extension"/> information.</returns>
	/// <exception cref="InvalidCastException">When the <paramref name="extension"/> is not an ALPN extension.</exception>
	public static explicit operator AlpnExtension(Extension extension)
		=> FromExtension(extension);

	/// <summary>
	/// Creates a <see cref="AlpnExtension"/> from the <paramref name="extension"/>.
	/// </summary>
	/// <param name="extension">Input to cast into a <see cref="AlpnExtension"/> structure.</param>
	/// <returns>Structure <see cref="AlpnExtension"/> filled with the <paramref name="extension"/> information.</returns>
	/// <exception cref="InvalidCastException">When the <paramref name="extension"/> is not an ALPN extension.</exception>
	public static AlpnExtension FromExtension(Extension extension)
	{
		if (extension.Type != ExtensionType.ApplicationLayerProtocolNegotiation)
			throw new InvalidCastException();

		ByteSegment<byte> rawData = extension.Data;
		ContentType formatType = extension.Context;

		if (formatType != ContentType.ClientHello)
			return CreateFromResponse(rawData, formatType);

		return CreateFromRequest(rawData, formatType);
	}

	/// <summary>
	/// Creates extension (from the raw parameter and type parameters)
	/// that will be added to the handshake message.
	/// </summary>
	/// <returns>Created extension.</returns>
	public Extension ToExtension()
	{
		if (!IsInitialized)
			TlsThrowHelper.ThrowInvalidState<AlpnExtension>();

		Action<ByteWriter> buffer;
		ushort length;

		if (IsSelected)
			buffer = CreateResponse(out length);
		else
			buffer = CreateRequest(out length);

		return new TypedExtension<AlpnExtension>(ExtensionType.ApplicationLayerProtocolNegotiation, this, buffer, Format, length);
	}

	/// <summary>
	/// Equality.
	/// </summary>
	public bool Equals(AlpnExtension other)
	{
		if (isAssignedProtocolNames != other.isAssignedProtocolNames
		    || isAssignedAppProtocol != other.isAssignedAppProtocol
		    || isAssigned != other.isAssigned)
			return false;

		return CreateFullProtocolNamesString().Equals(other.CreateFullProtocolNamesString());
	}

	/// <summary>
	/// Equality.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
			return false;

		return obj is AlpnExtension && Equals((AlpnExtension)obj);
	}

	/// <summary>
	/// Hash code of object.
	/// </summary>
	public override int GetHashCode()
	{
		unchecked
		{
			int hashCode = CreateFullProtocolNamesString().GetHashCode();
			hashCode = (hashCode * 397) ^ isAssignedProtocolNames.GetHashCode();
			hashCode = (hashCode * 397) ^ isAssignedAppProtocol.GetHashCode();
			hashCode = (hashCode * 397) ^ isAssigned.GetHashCode();

			return hashCode;
		}
	}

	/// <summary>
	/// Convenience ToString.
	/// </summary>
	public override string ToString()
	{
		string protocolNames = CreateFullProtocolNamesString();

		if (IsSelected)
			return $"SelectedProtocol: {SelectedProtocol}";

		return $"Protocols: {protocolNames}";
	}

	/// <summary>
	/// Creates a <see cref="AlpnExtension"/> from the <paramref name="rawData"/> that contains the protocol selected by the server.
	/// </summary>
	/// <param name="rawData">Input to cast into a <see cref="AlpnExtension"/> structure.</param>
	/// <param name="formatType">Type of the message the extension belongs to.</param>
	/// <returns>Structure <see cref="AlpnExtension"/> filled with the <paramref name="rawData"/> information.</returns>
	/// <exception cref="DecodeErrorException">When the <paramref name="rawData"/> does not contain a valid ALPN.</exception>
	private static AlpnExtension CreateFromResponse(ByteSegment<byte> rawData, ContentType formatType)
	{
		IBinaryReader reader = new ByteWriter(rawData);

		// Length of the extension data.
		ushort length = reader.ReadUInt16();
		ValidateLength(length);

		// Length of the list of the app. protocols.
		ushort listLength = reader.ReadUInt16();
		string protocol = ParseAndDecodeProtocolNames(reader, listLength).Single();

		if (!ReaderExtensions.IsAtEnd(reader))
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		return new AlpnExtension(protocol, formatType);
	}

	/// <summary>
	/// Decode a protocol name.
	/// </summary>
	/// <param name="bytes">UTF-8 encoded protocol name.</param>
	/// <returns>String extracted from the raw data.</returns>
	private static string UTF8DecodeProtocolName(byte[] bytes)
	{
		return UTF8.GetString(bytes);
	}

	/// <summary>
	/// Creates a <see cref="AlpnExtension"/> from <paramref name="rawData"/> that contains the list of protocols offered by the client.
	/// </summary>
	/// <param name="rawData">Input to cast into a <see cref="AlpnExtension"/> structure.</param>
	/// <param name="formatType">Type of the message the extension belongs to.</param>
	/// <returns>Structure <see cref="AlpnExtension"/> filled with the <paramref name="rawData"/> information.</returns>
	/// <exception cref="DecodeErrorException">When the <paramref name="rawData"/> does not contain a valid ALPN.</exception>
	private static AlpnExtension CreateFromRequest(ByteSegment<byte> rawData, ContentType formatType)
	{
		IBinaryReader reader = new ByteWriter(rawData);

		// Length of the extension data.
		ushort length = reader.ReadUInt16();
		ValidateLength(length);

		// Length of the list of the supported app. protocols.
		ushort listLength = reader.ReadUInt16();
		string[] protocols = ParseAndDecodeProtocolNames(reader, listLength).ToArray();

		if (!ReaderExtensions.IsAtEnd(reader))
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		return new AlpnExtension((ByteSegment<string>)protocols, formatType);
	}

	/// <summary>
	/// Parses the list of protocol names.
	/// </summary>
	/// <param name="subReader">Reader of the raw data.</param>
	/// <param name="length">Length of the list payload.</param>
	/// <returns>Protocol names.</returns>
	private static IEnumerable<string> ParseAndDecodeProtocolNames(IBinaryReader subReader, int length)
	{
		return (IEnumerable<string>)ReaderExtensions.ReadExtensions(subReader, ParseAndDecodeSingleProtocol, length);
	}

	/// <summary>
	/// Parse and decode the length and raw (byte[]) representation of one protocol name (encoded with <c>UTF-8</c>).
	/// </summary>
	/// <param name="subReader">Reader of the raw data.</param>
	/// <returns>Parsed and decoded protocol name.</returns>
	private static string ParseAndDecodeSingleProtocol(IBinaryReader subReader)
	{
		byte length = subReader.ReadByte();
		ValidateEncodedProtocolNameLength(length);

		byte[] bytes = subReader.ReadBytes(length);
		return UTF8DecodeProtocolName(bytes);
	}

	/// <summary>
	/// Creates a text representation of the protocol names.
	/// </summary>
	/// <returns>Protocol names, one per line, or the selected protocol.</returns>
	private string CreateFullProtocolNamesString()
	{
		if (!IsSelected)
		{
			return ((IEnumerable<string>)Protocols).Aggregate(new StringBuilder(), (builder, name) => builder.AppendLine(name)).ToString();
		}
		else
			return SelectedProtocol;
	}

	/// <summary>
	/// Creates a callback, that serializes the list of offered protocols to the writer,
	/// gets the full length of the extension.
	/// </summary>
	/// <param name="length">Length of the extension.</param>
	/// <returns>Callback action.</returns>
	private Action<ByteWriter> CreateRequest(out ushort length)
	{
		// Grab all encoded strings and check their lengths.
		ByteSegment<byte>[] utf8EncodedStrings = ArrayUtils.Apply(((IEnumerable<string>)Protocols).Select(EncodeProtocolName),
			encodedString => ValidateEncodedProtocolNameLength(encodedString.Count)).ToArray();

		// Get the extension length and ensure it is not too long.
		int entriesLength = utf8EncodedStrings.Sum(encodedString => encodedString.Count + 1);
		ushort extensionLength = (ushort)(entriesLength + sizeof(ushort));
		ValidateLength(extensionLength);

		length = extensionLength;

		return writer =>
			   {
				   // Extension data length.
				   writer.WriteUInt16(extensionLength);

				   // All ProtocolName's length.
				   writer.WriteUInt16((ushort)entriesLength);

				   // Write all ProtocolName's.
				   ArrayUtils.ForEach(utf8EncodedStrings, encodedString =>
														  {
															  // Protocol name's length in bytes!
															  writer.WriteByte((byte)encodedString.Count);
															  ByteWriterExtensions.WriteSegment(writer, encodedString);
														  });
			   };
	}

	/// <summary>
	/// Creates a callback, that serializes the selected protocol to the writer,
	/// gets the full length of the extension.
	/// </summary>
	/// <param name="length">Length of the extension.</param>
	/// <returns>Callback action.</returns>
	private Action<ByteWriter> CreateResponse(out ushort length)
	{
		ByteSegment<byte> utf8EncodedString = EncodeProtocolName(SelectedProtocol);
		ValidateEncodedProtocolNameLength(utf8EncodedString.Count);

		// Get the extension length and ensure it is not too long.
		int entryLength = utf8EncodedString.Count + 1;
		ushort extensionLength = (ushort)(entryLength + sizeof(ushort));
		ValidateLength(extensionLength);

		// Mark the output.
		length = extensionLength;

		return writer =>
			   {
				   writer.WriteUInt16(extensionLength);
				   writer.WriteUInt16((ushort)entryLength);
				   writer.WriteByte((byte)utf8EncodedString.Count);
				   ByteWriterExtensions.WriteSegment(writer, utf8EncodedString);
			   };
	}

	/// <summary>
	/// Check the <paramref name="length"/> of the payload data.
	/// </summary>
	/// <param name="length">Length of the payload data.</param>
	private static void ValidateLength(int length)
	{
		if (length < MIN_PROTOCOL_NAME_UTF8_ENCODED_LENGTH || length > MAX_PROTOCOL_NAME_UTF8_ENCODED_LENGTH)
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
	}

	/// <summary>
	/// Encode the protocol name with UTF-8.
	/// </summary>
	/// <param name="protocolName">Protocol name.</param>
	/// <returns>UTF8 encoded string.</returns>
	private static ByteSegment<byte> EncodeProtocolName(string protocolName)
	{
		return (ByteSegment<byte>)UTF8.GetBytes(protocolName);
	}

	/// <summary>
	/// Check <paramref name="length"/> throws exception when length from the UTF8 encoding is wrong.
	/// </summary>
	/// <param name="length">Length of the protocol name encoded with UTF8.</param>
	private static void ValidateEncodedProtocolNameLength(int length)
	{
		if (length < DEFAULT_EXTENSION_LENGTH || length > MAX_UTF8_ENCODED_LENGTH_OF_STRING)
			throw new DecodeErrorException(INDICATED_PROTOCOL_NOT_OFFERED_BY_CLIENT_ERROR_MSG);
	}
}
