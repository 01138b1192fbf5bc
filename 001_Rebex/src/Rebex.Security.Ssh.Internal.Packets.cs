/*
 * Builds and parses fixed-layout protocol messages, and sets up keyed message checksums. Each
 * packet class writes itself in WriteTo: first a leading type byte, then its fields, through the
 * inherited Write helpers. Classes that can be read back take a buffer slice. They read the type
 * byte with SshPacketReader and throw SshException with ResultCode2.Protocol if it differs from
 * the class's own byte. They then read the fields in the same order WriteTo writes them. SshMac
 * holds the algorithm settings plus a key that must be assigned before CreateHashTransform, which
 * wraps the HMAC transform in TruncatedHashTransform when a shorter output is requested.
 */
#region Using directives

using Rebex;
using Rebex.Net;
using Rebex.Security.Cryptography;
using System;
using System.Text;

#endregion

// Packet carrying a single binary string.
internal class RawDataPacket : SshPacket
{
	private readonly byte[] rawData;

	public override void WriteTo(SshPacketWriter writer)
	{
		// This type byte must match the value the parsing constructor checks (61), or a written
		// packet could not be read back by this class.
		Write(writer, (byte)61);
		Write(writer, this.rawData, false);
	}

	// Returns the packet payload.
	public byte[] Data
	{
		get { return this.rawData; }
	}

	public RawDataPacket(byte[] rawData)
	{
		this.rawData = rawData;
	}

	/// <summary>
	/// Parses rawData from index for length bytes. The type byte is checked before any payload is
	/// read, so a mismatched packet throws without reading further.
	/// </summary>
	public RawDataPacket(byte[] rawData, int index, int length, Encoding stringEncoding)
	{
		SshPacketReader reader = new SshPacketReader(rawData, index, length, stringEncoding);
		byte packetType = reader.ReadType();

		if (packetType != 61)
			throw new SshException(ResultCode2.Protocol, StringFormatter.Format("Unexpected packet {0}.", new object[] { packetType }));

		// Only the one binary string is kept, and nothing here checks for bytes after it.
		this.rawData = reader.ReadBinaryString();
	}
}

// Outgoing packet carrying a single binary string.
internal class BlobPacket : SshPacket
{
	/// <summary>
	/// BlobPacket has no parsing constructor, so it is built from an existing array and only
	/// written.
	/// </summary>
	private readonly byte[] data;

	public override void WriteTo(SshPacketWriter writer)
	{
		Write(writer, (byte)66);
		Write(writer, this.data, false);
	}

	public byte[] Data
	{
		get { return this.data; }
	}

	public BlobPacket(byte[] data)
	{
		this.data = data;
	}
}

// Packet carrying two numbers and two strings.
internal class IntPairTextPacket : SshPacket
{
	private readonly int firstNumber;
	private readonly int secondNumber;
	private readonly string firstText;
	private readonly string secondText;

	/// <summary>
	/// The signed numbers go out as unsigned 32-bit values, and the cast keeps the bit pattern. For
	/// example, -1 is written as 4294967295, and the parsing constructor's ReadInt32 turns it back
	/// into -1.
	/// </summary>
	public override void WriteTo(SshPacketWriter writer)
	{
		Write(writer, (byte)64);
		Write(writer, (uint)this.firstNumber);
		Write(writer, (uint)this.secondNumber);
		Write(writer, this.firstText);
		Write(writer, this.secondText);
	}

	public string FirstText
	{
		get { return firstText; }
	}

	/// <summary>
	/// The second text is set to an empty string rather than left null, so WriteTo always has a
	/// string to write as the last field.
	/// </summary>
	public IntPairTextPacket(int firstNumber, int secondNumber, string firstText)
	{
		this.firstNumber = firstNumber;
		this.secondNumber = secondNumber;
		this.firstText = firstText;
		this.secondText = "";
	}

	/// <summary>
	/// Reads fields in exactly the order WriteTo writes them: type byte, two numbers, two strings.
	/// </summary>
	public IntPairTextPacket(byte[] buf, int start, int len, Encoding stringEncoding)
	{
		SshPacketReader reader = new SshPacketReader(buf, start, len, stringEncoding);
		byte packetType = reader.ReadType();

		if (packetType != 64)
			throw new SshException(ResultCode2.Protocol, StringFormatter.Format("Unexpected packet {0}.", new object[] { packetType }));

		this.firstNumber = reader.ReadInt32();
		this.secondNumber = reader.ReadInt32();
		this.firstText = reader.ReadString();
		this.secondText = reader.ReadString();
	}
}

// Packet carrying a single binary string, parsed with ASCII encoding.
internal class DataBlobPacket : SshPacket
{
	private readonly byte[] content;

	public DataBlobPacket(byte[] value)
	{
		this.content = value;
	}

	/// <summary>
	/// Uses a fixed ASCII encoding instead of taking one from the caller. The only field read after
	/// the type byte is a binary string.
	/// </summary>
	public DataBlobPacket(byte[] buf, int start, int len)
	{
		SshPacketReader reader = new SshPacketReader(buf, start, len, EncodingTools.ASCII);
		byte packetType = reader.ReadType();

		if (packetType != 65)
			throw new SshException(ResultCode2.Protocol, StringFormatter.Format("Unexpected packet {0}.", new object[] { packetType }));

		this.content = reader.ReadBinaryString();
	}

	public byte[] Blob
	{
		get { return this.content; }
	}

	public override void WriteTo(SshPacketWriter writer)
	{
		Write(writer, (byte)65);
		Write(writer, this.content, false);
	}
}

// Packet carrying a list of values.
internal class ObjectArrayPacket : SshPacket
{
	private object[] items;

	public object[] Items
	{
		get { return this.items; }
	}

	public override void WriteTo(SshPacketWriter writer)
	{
		// The type byte is followed by the whole array, passed to the object-array overload of
		// Write in a single call.
		Write(writer, (byte)81);
		Write(writer, this.items);
	}

	public ObjectArrayPacket()
	{
	}
}

// Packet without payload.
internal class EmptyPacket : SshPacket
{
	public override void WriteTo(SshPacketWriter writer)
	{
		Write(writer, (byte)82);
	}

	/// <summary>
	/// Parsing only validates the type byte, because the message has no fields to read.
	/// </summary>
	public EmptyPacket(byte[] buf, int start, int len, Encoding stringEncoding)
	{
		SshPacketReader reader = new SshPacketReader(buf, start, len, stringEncoding);
		byte packet_Type = reader.ReadType();

		if (packet_Type != 82)
			throw new SshException(ResultCode2.Protocol, StringFormatter.Format("Unexpected packet {0}.", new object[] { packet_Type }));
	}

	public EmptyPacket()
	{

	}
}

// Packet carrying two unsigned numbers and two strings.
internal class UintTextPacket : SshPacket
{
	private readonly uint firstNumber;
	private readonly uint secondNumber;
	private readonly string firstText;
	private readonly string secondText;

	/// <summary>
	/// The layout matches IntPairTextPacket, but with a different type byte, and the numbers are
	/// written as uint without any cast.
	/// </summary>
	public override void WriteTo(SshPacketWriter writer)
	{
		Write(writer, (byte)92);
		Write(writer, this.firstNumber);
		Write(writer, this.secondNumber);
		Write(writer, this.firstText);
		Write(writer, this.secondText);
	}

	public uint FirstNumber
	{
		get { return firstNumber; }
	}

	public uint SecondNumber
	{
		get { return secondNumber; }
	}

	public string FirstText
	{
		get { return firstText; }
	}

	public UintTextPacket(uint firstNumber, uint secondNumber, string firstText)
	{
		this.firstNumber = firstNumber;
		this.secondNumber = secondNumber;
		this.firstText = firstText;
		this.secondText = "";
	}

	public UintTextPacket(byte[] buf, int start, int len, Encoding stringEncoding)
	{
		SshPacketReader reader = new SshPacketReader(buf, start, len, stringEncoding);
		byte packetType = reader.ReadType();

		if (packetType != 92)
			throw new SshException(ResultCode2.Protocol, StringFormatter.Format("Unexpected packet {0}.", new object[] { packetType }));

		// Read as unsigned, so values above Int32.MaxValue arrive intact.
		this.firstNumber = reader.ReadUInt32();
		this.secondNumber = reader.ReadUInt32();
		this.firstText = reader.ReadString();
		this.secondText = reader.ReadString();
	}
}

// Packet carrying four unsigned numbers.
internal class FourUintPacket : SshPacket
{
	private readonly uint firstValue;
	private readonly uint secondValue;
	private readonly uint thirdValue;
	private readonly uint fourthValue;

	public uint FirstValue
	{
		get { return firstValue; }
	}

	public uint SecondValue
	{
		get { return secondValue; }
	}

	public uint ThirdValue
	{
		get { return thirdValue; }
	}

	public int FourthValueClamped
	{
		// Clamps the unsigned field to the int range instead of letting the cast wrap. For
		// example, 3000000000 exceeds 2147483647 and yields 2147483647, while 65536 is returned
		// unchanged.
		get { return (fourthValue <= Int32.MaxValue) ? (int)fourthValue : Int32.MaxValue; }
	}

	public override void WriteTo(SshPacketWriter writer)
	{
		// The four values are written in the same order the parsing constructor reads them.
		Write(writer, (byte)91);
		Write(writer, firstValue);
		Write(writer, secondValue);
		Write(writer, thirdValue);
		Write(writer, fourthValue);
	}

	public FourUintPacket(byte[] buf, int start, int len, Encoding stringEncoding)
	{
		SshPacketReader reader = new SshPacketReader(buf, start, len, stringEncoding);
		byte packetType = reader.ReadType();

		if (packetType != 91)
			throw new SshException(ResultCode2.Protocol, StringFormatter.Format("Unexpected packet {0}.", new object[] { packetType }));

		this.firstValue = reader.ReadUInt32();
		this.secondValue = reader.ReadUInt32();
		this.thirdValue = reader.ReadUInt32();
		this.fourthValue = reader.ReadUInt32();
	}

	public FourUintPacket(uint firstValue, uint secondValue, uint thirdValue, uint fourthValue)
	{
		this.firstValue = firstValue;
		this.secondValue = secondValue;
		this.thirdValue = thirdValue;
		this.fourthValue = fourthValue;
	}
}

// Packet carrying two unsigned numbers.
internal class TwoUintPacket : SshPacket
{
	private readonly uint firstValue;
	private readonly uint secondValue;

	public uint FirstValue
	{
		get { return firstValue; }
	}

	public uint SecondValue
	{
		get { return secondValue; }
	}

	public override void WriteTo(SshPacketWriter writer)
	{
		Write(writer, (byte)93);
		Write(writer, firstValue);
		Write(writer, secondValue);
	}

	public TwoUintPacket(uint firstValue, uint secondValue)
	{
		this.firstValue = firstValue;
		this.secondValue = secondValue;
	}

	public TwoUintPacket(byte[] buf, int start, int len, Encoding stringEncoding)
	{
		SshPacketReader reader = new SshPacketReader(buf, start, len, stringEncoding);
		byte packetType = reader.ReadType();

		if (packetType != 93)
			throw new SshException(ResultCode2.Protocol, StringFormatter.Format("Unexpected packet {0}.", new object[] { packetType }));

		this.firstValue = reader.ReadUInt32();
		this.secondValue = reader.ReadUInt32();
	}
}

// Packet of a selectable type carrying one unsigned number.
internal class TypedUintPacket : SshPacket
{
	private readonly PacketType packetType;
	private readonly uint value;

	public override void WriteTo(SshPacketWriter writer)
	{
		// The type byte comes from the constructor argument rather than a constant. It is
		// therefore always one of the values the constructor allowed.
		Write(writer, (byte)this.packetType);
		Write(writer, this.value);
	}

	public TypedUintPacket(PacketType packetType, uint value)
	{
		// Only five type bytes are accepted. Any other value throws NotSupportedException before a
		// field is assigned, so no instance can exist with an unchecked type.
		switch ((byte)packetType)
		{
			case 94:
			case 96:
			case 97:
			case 99:
			case 100:
				break;
			default:
				throw new NotSupportedException();
		}

		this.packetType = packetType;
		this.value = value;
	}
}

// Packet carrying an unsigned number and a segment of a byte array.
internal class SegmentPacket : SshPacket
{
	private readonly uint number;
	private readonly byte[] data;
	private readonly int offset;
	private readonly int count;

	/// <summary>
	/// Writes only count bytes starting at offset, taken from the array given to the constructor.
	/// The array is held by reference, so changes made to it before WriteTo show up in the output.
	/// </summary>
	public override void WriteTo(SshPacketWriter writer)
	{
		Write(writer, (byte)94);
		Write(writer, this.number);
		Write(writer, this.data, this.offset, this.count, false);
	}

	public SegmentPacket(uint number, byte[] data, int offset, int count)
	{
		this.number = number;
		this.data = data;
		this.offset = offset;
		this.count = count;
	}
}

// Message authentication code settings.
internal class SshMac
{
	// Name of the algorithm
	private string _name;

	// Hash algorithm used for the keyed hash.
	private HashingAlgorithmId _hashId;

	private SshMacAlgorithm _algId;

	// Size of the hash
	private int _hashSize;

	// Size of the resulting MAC
	private int _truncatedSize;

	/// <summary>
	/// The flag is only stored and exposed here, and nothing in this class reads it.
	/// </summary>
	private bool _isEncryptThenMac;

	/// <summary>
	/// Key is the only property with a public setter. The constructor leaves it null, so it must be
	/// assigned before CreateHashTransform passes it to SetKey.
	/// </summary>
	private byte[] _key;

	public string Name
	{
		get { return this._name; }
		private set { this._name = value; }
	}

	public HashingAlgorithmId HashAlgorithmId
	{
		get { return this._hashId; }
		private set { this._hashId = value; }
	}

	public SshMacAlgorithm MacAlgorithm
	{
		get { return this._algId; }
		private set { this._algId = value; }
	}

	public int HashSize
	{
		get { return this._hashSize; }
		private set { this._hashSize = value; }
	}

	public int TruncatedSize
	{
		get { return this._truncatedSize; }
		private set { this._truncatedSize = value; }
	}

	public bool IsEncryptThenMac
	{
		get { return this._isEncryptThenMac; }
		private set { this._isEncryptThenMac = value; }
	}

	public byte[] Key
	{
		get { return this._key; }
		set { this._key = value; }
	}

	/// <summary>
	/// Sizes are in bytes. TruncatedHashTransform reports its size in bits by multiplying by 8.
	/// </summary>
	public SshMac(string name, HashingAlgorithmId hashId, SshMacAlgorithm algId, int hashSize, int truncatedSize, bool isEncryptThenMac)
	{
		this.Name = name;
		this.HashAlgorithmId = hashId;
		this.MacAlgorithm = algId;
		this.HashSize = hashSize;
		this.TruncatedSize = truncatedSize;
		this.IsEncryptThenMac = isEncryptThenMac;
	}

	/// <summary>
	/// Builds a new HashingAlgorithm in HMAC mode on every call, keyed with the current Key. Each
	/// returned transform is therefore independent, and a Key change affects only later calls.
	/// </summary>
	public IHashTransform CreateHashTransform()
	{
		HashingAlgorithm passer = new HashingAlgorithm(this.HashAlgorithmId);
		passer.KeyMode = HashingAlgorithmKeyMode.HMAC;
		passer.SetKey(this.Key);
		IHashTransform ht = passer.CreateTransform();

		// truncate the MAC when a shorter size is requested.
		if (this.HashSize != this.TruncatedSize)
		{
			ht = new TruncatedHashTransform(ht, this.TruncatedSize);
		}

		return ht;
	}

	/// <summary>
	/// Wraps another transform and shortens its output. It passes input, reset and dispose straight
	/// through to the inner transform.
	/// </summary>
	private class TruncatedHashTransform : IHashTransform, IDisposable
	{
		private readonly IHashTransform transform;
		private readonly int hashSize;

		public TruncatedHashTransform(IHashTransform transform, int hashSize)
		{
			this.transform = transform;
			this.hashSize = hashSize;
		}

		int IHashTransform.HashSize
		{
			// The stored size is in bytes, but the interface reports bits. For example, a size of
			// 12 gives 96.
			get { return this.hashSize * 8; }
		}

		void IHashTransform.Process(byte[] buffer, int offset, int count)
		{
			this.transform.Process(buffer, offset, count);
		}

		byte[] IHashTransform.GetHash()
		{
			// Computes the full digest first, then copies its leading hashSize bytes into a new
			// array. The rest of the digest is dropped.
			byte[] tmp = this.transform.GetHash();
			byte[] retval = new byte[this.hashSize];
			Array.Copy(tmp, 0, retval, 0, this.hashSize);

			return retval;
		}

		/// <summary>
		/// Resetting the wrapper resets the inner transform, so the wrapper holds no state of its
		/// own between messages.
		/// </summary>
		void IHashTransform.Reset()
		{
			this.transform.Reset();
		}

		/// <summary>
		/// The wrapper owns the inner transform, so disposing the wrapper also disposes the
		/// transform it was given.
		/// </summary>
		void IDisposable.Dispose()
		{
			this.transform.Dispose();
		}
	}
}
