/*
 * Models the client's key-share extension as a list of KeyShareEntry values. Parse reads a
 * two-byte outer length and a two-byte list length, then reads entries through KeyShareEntry.Read
 * until the list is consumed, and requires the data to end there. ToGeneric writes the same three
 * parts back through a TypedExtension.
 */
using System;
using System.Linq;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal struct KeyShareClientHelloExtension : IEquatable<KeyShareClientHelloExtension>
{
	[ReadOnlyField] private ByteSegment<KeyShareEntry> entries;
	[ReadOnlyField] private bool isPresent;

	public ByteSegment<KeyShareEntry> Entries { get { return entries; } }
	public bool IsPresent { get { return isPresent; } }

	public KeyShareClientHelloExtension(ByteSegment<KeyShareEntry> clientShares)
	{
		this = new KeyShareClientHelloExtension();
		entries = clientShares;
		isPresent = true;
	}

	public static implicit operator Extension(KeyShareClientHelloExtension keyShareClientHelloExtension)
	{
		return keyShareClientHelloExtension.ToGeneric();
	}

	public static explicit operator KeyShareClientHelloExtension(Extension extension)
	{
		return Parse(extension);
	}

	public static KeyShareClientHelloExtension Parse(Extension extension)
	{
		if (extension.Type != ExtensionType.KeyShare)
		{
			throw new InvalidCastException();
		}
		IBinaryReader reader = new ByteWriter(extension.Data);

		ushort length = reader.ReadUInt16();
		// An outer length below 2 cannot hold the list-length field and is rejected before reading
		// further.
		if (length < 2)
		{
			throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
		}
		var clientShares = ReadClientShares(reader);

		if (ReaderExtensions.IsAtEnd(reader))
		{
			return new KeyShareClientHelloExtension(clientShares);
		}
		throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
	}

	public Extension ToGeneric()
	{
		if (!IsPresent)
		{
			TlsThrowHelper.ThrowInvalidState<KeyShareClientHelloExtension>();
		}

		var clientShares = Entries;
		// Each entry counts 4 header bytes plus its key bytes; one entry with a 32-byte key gives
		// 36, so the outer length written first is 38.
		int length = clientShares.Aggregate(0, (workingIntermediateResult, x) => workingIntermediateResult + x.GetLength());

		var length_ushort = (ushort)(length + 2); // ushorts have 2 bytes

		Action<ByteWriter> ExtAction = (workingStream =>
		{
			workingStream.WriteUInt16(length_ushort);
			workingStream.WriteUInt16((ushort)length);
			ArrayUtils.ForEach<KeyShareEntry>(clientShares, entry => entry.WriteTo(workingStream));
		});

		// The 38 is passed as the body size, so the Extension's own length becomes 42, and the
		// context defaults to ServerHello.
		return new TypedExtension<KeyShareClientHelloExtension>(
			ExtensionType.KeyShare,
			this,
			ExtAction,
			length_ushort
		);
	}

	/// <summary>
	/// Equality and hashing look only at the entries segment, not at IsPresent.
	/// </summary>
	public bool Equals(KeyShareClientHelloExtension other)
	{
		return Entries.Equals(other.Entries);
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj)) return false;
		return obj is KeyShareClientHelloExtension && Equals((KeyShareClientHelloExtension) obj);
	}

	public override int GetHashCode()
	{
		return Entries.GetHashCode();
	}
	private static ByteSegment<KeyShareEntry> ReadClientShares(IBinaryReader bigEndianReader)
	{

		ushort listLength = bigEndianReader.ReadUInt16();
		
		
		// An empty list yields a default segment rather than an empty one.
		if (listLength == 0)
		{
			return default(ByteSegment<KeyShareEntry>);
		}
		
		return ReaderExtensions.ReadExtensions<KeyShareEntry>(bigEndianReader, ExtractKeyShareEntry, listLength);
	}

	private static KeyShareEntry ExtractKeyShareEntry(IBinaryReader bigEndianReader)
	{
		return KeyShareEntry.Read(bigEndianReader);
	}
}
