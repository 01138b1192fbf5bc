/*
 * One key share: a named group and its key-exchange bytes, read and written as a two-byte group, a
 * two-byte byte count and the bytes themselves. Read validates the count before reading the bytes.
 * The constructor marks the entry present, so WriteTo can refuse default values.
 */
using System;
using System.Linq;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal struct KeyShareEntry : IEquatable<KeyShareEntry>
{
	public const int MinLength = 2;
	public const int MaxLength = 65535;

	[ReadOnlyField] private NamedGroup group;
	[ReadOnlyField] private ByteSegment<byte> keyExchange;
	[ReadOnlyField] private bool isPresent;

	public KeyShareEntry(NamedGroup keyExchangeType, ByteSegment<byte> keyExchange)
	{
		this = new KeyShareEntry();
		// A null segment is refused; an empty but non-null one is accepted.
		if (keyExchange.IsNull)
		{
			throw new ArgumentNullException("keyExchange");
		}
		group = keyExchangeType;
		this.keyExchange = keyExchange;
		isPresent = true;
	}

	public NamedGroup Group { get { return group; } }
	public ByteSegment<byte> KeyExchange { get { return keyExchange; } }

	public bool IsPresent { get { return isPresent; } }


	/// <summary>
	/// Size on the wire, e.g. a 32-byte key gives 2 + 2 + 32 = 36; KeyShareClientHelloExtension
	/// sums these values for its list length.
	/// </summary>
	public ushort GetLength()
	{
		const int groupLength = 2; // ushort 2 Bytes
		const int keyExchangeLengthLength = 2; // ushort 2 Bytes
		return (ushort) (groupLength + keyExchangeLengthLength + KeyExchange.Count);			
	}

	public void WriteTo(ByteWriter workingStreamnt)
	{
		if (workingStreamnt == null)
		{
			throw new ArgumentNullException("stream");
		}
		if (!IsPresent)
		{
			TlsThrowHelper.ThrowInvalidState<KeyShareEntry>();
		}
		workingStreamnt.WriteUInt16((ushort)Group);
		workingStreamnt.WriteUInt16((ushort)KeyExchange.Count);
		ByteWriterExtensions.ToBigEndian(workingStreamnt, KeyExchange);
	}

	public static KeyShareEntry Read(IBinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("bigEndianReader");
		}

		NamedGroup group = (NamedGroup)reader.ReadUInt16();
		ushort keyExchangeLength = reader.ReadUInt16();
		// Counts of 0 and 1 are rejected, so every entry read here carries at least two key bytes.
		if (keyExchangeLength < MinLength || keyExchangeLength > MaxLength)
		{
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
		}
		ByteSegment<byte> keyExchange = ReaderExtensions.ReadBytesOrEmpty(reader, keyExchangeLength);
		
		return new KeyShareEntry(group, keyExchange);
	}
	
	public bool Equals(KeyShareEntry other)
	{
		// Unlike the extension that holds the list, equality here also compares IsPresent and the
		// group.
		return IsPresent == other.IsPresent && Group == other.Group && KeyExchange.Equals(other.KeyExchange);
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj)) return false;
		return obj is KeyShareEntry && Equals((KeyShareEntry) obj);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			var hashCode = IsPresent.GetHashCode();
			hashCode = (hashCode*397) ^ (ushort)Group;
			hashCode = (hashCode*397) ^ KeyExchange.GetHashCode();
			return hashCode;
		}
	}
}
