/*
 * Converts between the typed Server Name Indication value and the raw `Extension` in both
 * directions. `FromExtension` checks the outer and list length prefixes, then reads each entry
 * through `ReadHostName` and builds the value with the validating public constructor.
 * `ToExtension` works the other way: it computes both length prefixes up front and returns a
 * deferred writer that emits the same layout the reader expects.
 */
using System;
using System.Linq;
using Rebex;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

/// <summary>
/// Represents a Server Name Indication extension.
/// </summary>
internal struct ServerNameExtension : IEquatable<ServerNameExtension>
{
	/// <summary>
	/// Both constructors set this to true; a default struct leaves it false, and `ToExtension` then
	/// throws an invalid-state error.
	/// </summary>
	[ReadOnlyField]
	private bool isInitialized;
	[ReadOnlyField]
	private ByteSegment<ServerName2> hostNames;
	#region Constants

	private const ushort zero = 0;
	public const int MinHostNameLength = 1;
	public const int MaxHostNameLength = 65535;
	public const int MinNameCount = 1;
	public const int MaxNameListLength = 65535;
	public const int MinNameListLength = 1;
	public const int ListLengthPrefixSize = 2;
	public const int NameLengthPrefixSize = 2;
	#endregion

	/// <summary>
	/// Shared instance with an empty host-name list, returned by `FromExtension` whenever the first
	/// length prefix is zero.
	/// </summary>
	private static ServerNameExtension emptyExtension = new ServerNameExtension(string.Empty);

	/// <summary>
	/// Creates a new <see cref="ServerNameExtension"/> instance, with specified host names.
	/// </summary>
	/// <param name="hostNames">Host names.</param>
	/// <exception cref="ArgumentNullException"><paramref name="hostNames"/> is <see langword="null"/> (<c>Nothing</c> in Visual Basic).</exception>
	/// <exception cref="ArgumentException">One or more values in <paramref name="hostNames"/> is not valid.</exception>
	public ServerNameExtension(ByteSegment<ServerName2> hostNames)
	{
		if (hostNames.IsNull)
			throw new ArgumentNullException(nameof(hostNames));

		// Any entry whose `IsSet` is false rejects the whole list, so a built instance holds only
		// set names.
		foreach (var nameEntry in hostNames)
		{
			if (!nameEntry.IsSet)
				throw new ArgumentException("Host name must be valid.");
		}

		this.hostNames = hostNames;
		this.isInitialized = true;
	}

	/// <summary>
	/// Creates a new <see cref="ServerNameExtension"/> instance, with specified single host name.
	/// </summary>
	/// <param name="hostName">Host name.</param>
	private ServerNameExtension(string hostName)
	{
		if (hostName == string.Empty)
		{
			this.hostNames = ByteSegment<ServerName2>.Empty;
			this.isInitialized = true;
		}
		else
		{
			// A non-empty name is wrapped and routed through the public constructor so it gets the
			// same validation.
			this = new ServerNameExtension(new ServerName2(hostName));
		}
	}

	/// <summary>
	/// Gets the collection of host names.
	/// </summary>
	public ByteSegment<ServerName2> HostNames => this.hostNames;

	/// <summary>
	/// Gets a value indicating
	/// whether this instance was initialized.
	/// </summary>
	public bool IsInitialized => this.isInitialized;

	public static implicit operator Extension(ServerNameExtension sniExtension)
	{
		return sniExtension.ToExtension();
	}

	public static explicit operator ServerNameExtension(Extension extension)
	{
		return FromExtension(extension);
	}

	public static ServerNameExtension FromExtension(Extension extension)
	{
		if (extension.Type != ExtensionType.ServerName)
			throw new InvalidCastException();

		var rawData = extension.Data;
		IBinaryReader reader = new ByteWriter(rawData);
		var length = reader.ReadUInt16();
		// A zero outer length ends decoding here, before the list length is read or the remaining
		// bytes are checked.
		if (length == ServerNameExtension.zero)
			return emptyExtension;

		if (length < 4)
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		int listLength = reader.ReadUInt16();
		// The two prefixes plus the list must fill the data exactly. For example, one
		// three-character name gives a list length of 6 (1 type + 2 length + 3 chars), so the data
		// must be 10 bytes.
		if (listLength < 1 || listLength > ushort.MaxValue || (2 * sizeof(ushort) + listLength) != rawData.Count)
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		var hostNames = ReaderExtensions.ReadExtensions(reader, r => ReadHostName(r), listLength);

		// Bytes left over after the list make the extension invalid.
		if (!ReaderExtensions.IsAtEnd(reader))
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		return new ServerNameExtension(hostNames);
	}

	private static ServerName2 ReadHostName(IBinaryReader reader)
	{
		byte nameType = reader.ReadByte();
		// Only name type 0 is accepted; any other type is reported as an illegal parameter, not a
		// decode error.
		if (nameType != 0)
			throw new IllegalParameterException("Unsupported SNI name type.");

		int nameLength = reader.ReadUInt16();
		if ((nameLength < 1) || (nameLength > ushort.MaxValue))
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

		var value = ReaderExtensions.ReadAsciiString(reader, nameLength);

		return new ServerName2(value);
	}

	public Extension ToExtension()
	{
		ByteSegment<ServerName2> names;
		ushort namesLength;
		ushort totalLength;

		if (!this.IsInitialized)
			TlsThrowHelper.ThrowInvalidState<ServerNameExtension>();

		// This branch writes nothing and declares a length of 0.
		if (this.hostNames.IsNull)
			return new TypedExtension<ServerNameExtension>(ExtensionType.ServerName, this, writer => { }, (ushort)0);

		names = this.HostNames;
		// Each name takes 1 type byte, 2 length bytes and its characters. For "a.b" this gives 6,
		// so the total length is 8.
		namesLength = (ushort)names.Aggregate(0, (length, name) => length + sizeof(byte) /* { name_type } */ + sizeof(ushort) /* { length_host_name } */ + name.Length);
		totalLength = (ushort)(namesLength + sizeof(ushort));

		// Writes the total length, the list length, then each entry as type 0, name length and
		// ASCII bytes, matching what `FromExtension` parses.
		return new TypedExtension<ServerNameExtension>(ExtensionType.ServerName, this, writer =>
		{
			writer.WriteUInt16(totalLength);
			writer.WriteUInt16(namesLength);

			foreach (var name in names)
			{
				writer.WriteByte(0);
				writer.WriteUInt16((ushort)name.Length);
				writer.WriteBytes(EncodingTools.ASCII.GetBytes((string)name));
			}
		}, totalLength);
	}

	/// <inheritdoc cref="IEquatable{T}.Equals(T)"/>
	public bool Equals(ServerNameExtension other)
	{
		// Only the host names are compared; `isInitialized` is ignored, and `GetHashCode` uses the
		// same field.
		return this.HostNames.Equals(other.HostNames);
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
			return false;

		return obj is ServerNameExtension && Equals((ServerNameExtension)obj);
	}

	public override int GetHashCode()
		=> this.HostNames.GetHashCode();
}
