using System;
using System.Text;

/// <summary>
/// A big-endian (network order) reader and writer over a byte buffer, as the TLS records and
/// handshake messages need it. Made with no argument it writes into a buffer of its own that
/// grows; made over an array or a segment it reads that data and writes into it in place,
/// moving to a buffer of its own only when a write goes past the end.
/// </summary>
/// <remarks>
/// <see cref="Position"/> is the place of the next read or write, counted from the start of the
/// data; <see cref="Length"/> (also <see cref="Available"/>) is the length of the data. A write
/// past the end lengthens the data.
/// </remarks>
internal class ByteWriter : IBinaryReader
{
	private const int InitialCapacity = 256;

	private byte[] buffer;

	private int start;

	private int capacity;

	private int position;

	private int length;

	public ByteWriter()
	{
		buffer = new byte[InitialCapacity];
		start = 0;
		capacity = buffer.Length;
		position = 0;
		length = 0;
	}

	public ByteWriter(byte[] data)
	{
		if (data == null)
			throw new ArgumentNullException("data");
		buffer = data;
		start = 0;
		capacity = data.Length;
		position = 0;
		length = data.Length;
	}

	public ByteWriter(ByteSegment<byte> data)
	{
		buffer = data.Array ?? new byte[0];
		start = data.Offset;
		capacity = data.Count;
		position = 0;
		length = data.Count;
	}

	#region Position and length

	/// <summary>The place of the next read or write, from the start of the data.</summary>
	public int Position
	{
		get { return position; }
		set
		{
			if (value < 0)
				throw new ArgumentOutOfRangeException("value");
			position = value;
		}
	}

	/// <summary>The length of the data.</summary>
	public int Length
	{
		get { return length; }
	}

	/// <summary>
	/// The length of the data; setting it shortens the data (or lengthens it with the bytes
	/// already in the buffer, zeros past them).
	/// </summary>
	public int Available
	{
		get { return length; }
		set
		{
			if (value < 0)
				throw new ArgumentOutOfRangeException("value");
			EnsureCapacity(value);
			length = value;
		}
	}

	int IBinaryReader.Offset
	{
		get { return Position; }
		set { Position = value; }
	}

	/// <summary>Moves the position <paramref name="count"/> bytes on, as long as the data goes that far.</summary>
	public void Skip(int count)
	{
		if (count < 0)
			throw new ArgumentOutOfRangeException("count");
		EnsureReadable(count);
		position += count;
	}

	#endregion

	#region Data

	/// <summary>All the data (not a copy).</summary>
	public ByteSegment<byte> GetSegment()
	{
		return new ByteSegment<byte>(buffer, start, length);
	}

	ByteSegment<byte> IBinaryReader.ReadSegment()
	{
		return GetSegment();
	}

	/// <summary>The data from its start up to the position (not a copy): what has been written so far.</summary>
	public ByteSegment<byte> qmtx()
	{
		EnsureCapacity(position);
		return new ByteSegment<byte>(buffer, start, position);
	}

	/// <summary>A copy of the data.</summary>
	public byte[] ToArray()
	{
		byte[] result = new byte[length];
		Buffer.BlockCopy(buffer, start, result, 0, length);
		return result;
	}

	/// <summary>A copy of the data.</summary>
	public byte[] ToByteArray()
	{
		return ToArray();
	}

	#endregion

	#region Writing

	public void WriteByte(byte value)
	{
		int index = PrepareWrite(1);
		buffer[index] = value;
	}

	public void WriteUInt16(ushort value)
	{
		int index = PrepareWrite(2);
		buffer[index] = (byte)(value >> 8);
		buffer[index + 1] = (byte)value;
	}

	/// <summary>Writes a 16-bit number, as <see cref="WriteUInt16"/>.</summary>
	public void Write(ushort value)
	{
		WriteUInt16(value);
	}

	public void WriteUInt32(uint value)
	{
		int index = PrepareWrite(4);
		buffer[index] = (byte)(value >> 24);
		buffer[index + 1] = (byte)(value >> 16);
		buffer[index + 2] = (byte)(value >> 8);
		buffer[index + 3] = (byte)value;
	}

	public void WriteInt32(int value)
	{
		WriteUInt32((uint)value);
	}

	public void Write(byte[] data, int offset, int count)
	{
		ArgumentValidation.CheckBufferRange(data, offset, count);
		int index = PrepareWrite(count);
		Buffer.BlockCopy(data, offset, buffer, index, count);
	}

	public void WriteBytes(byte[] data)
	{
		if (data == null)
			throw new ArgumentNullException("data");
		Write(data, 0, data.Length);
	}

	#endregion

	#region Reading

	public byte ReadByte()
	{
		EnsureReadable(1);
		return buffer[start + position++];
	}

	public bool ReadBoolean()
	{
		return ReadByte() != 0;
	}

	public ushort ReadUInt16()
	{
		EnsureReadable(2);
		int index = start + position;
		position += 2;
		return (ushort)((buffer[index] << 8) | buffer[index + 1]);
	}

	public short ReadInt16()
	{
		return (short)ReadUInt16();
	}

	public uint ReadUInt32()
	{
		EnsureReadable(4);
		int index = start + position;
		position += 4;
		return ((uint)buffer[index] << 24) | ((uint)buffer[index + 1] << 16) | ((uint)buffer[index + 2] << 8) | buffer[index + 3];
	}

	public int ReadInt32()
	{
		return (int)ReadUInt32();
	}

	public ulong ReadUInt64()
	{
		ulong high = ReadUInt32();
		ulong low = ReadUInt32();
		return (high << 32) | low;
	}

	public long ReadInt64()
	{
		return (long)ReadUInt64();
	}

	/// <summary>Reads up to <paramref name="count"/> bytes (fewer at the end of the data) and returns how many it read.</summary>
	public int Read(byte[] target, int offset, int count)
	{
		ArgumentValidation.CheckBufferRange(target, offset, count);
		int available = Math.Max(0, Math.Min(count, length - position));
		Buffer.BlockCopy(buffer, start + position, target, offset, available);
		position += available;
		return available;
	}

	public void ReadBytesInto(byte[] target, int offset, int count)
	{
		ArgumentValidation.CheckBufferRange(target, offset, count);
		EnsureReadable(count);
		Buffer.BlockCopy(buffer, start + position, target, offset, count);
		position += count;
	}

	public byte[] ReadBytes(int count)
	{
		if (count < 0)
			throw new ArgumentOutOfRangeException("count");
		byte[] result = new byte[count];
		ReadBytesInto(result, 0, count);
		return result;
	}

	public byte[] ReadRemainingBytes()
	{
		return ReadBytes(Math.Max(0, length - position));
	}

	/// <summary>Reads a block of bytes that a 32-bit length precedes.</summary>
	public byte[] ReadByteArray()
	{
		uint count = ReadUInt32();
		if (count > (uint)(length - position))
			throw new InsufficientDataException("Not enough data available.");
		return ReadBytes((int)count);
	}

	/// <summary>As <see cref="ReadByteArray"/>.</summary>
	public byte[] ReadBlob()
	{
		return ReadByteArray();
	}

	/// <summary>Reads UTF-8 text that a 32-bit length precedes.</summary>
	public string ReadString()
	{
		return ReadUtf8String();
	}

	public string ReadUtf8String()
	{
		return Rebex.EncodingTools.UTF8.GetString(ReadByteArray());
	}

	public string ReadAsciiString()
	{
		return Rebex.EncodingTools.ASCII.GetString(ReadByteArray());
	}

	/// <summary>Reads a comma-separated list of names that a 32-bit length precedes.</summary>
	public string[] ReadStringList()
	{
		string text = ReadAsciiString();
		if (text.Length == 0)
			return new string[0];
		return text.Split(',');
	}

	#endregion

	public void Dispose()
	{
	}

	private void EnsureReadable(int count)
	{
		if (count > length - position)
			throw new InsufficientDataException("Not enough data available.");
	}

	/// <summary>Makes room for <paramref name="count"/> bytes at the position and returns their index in the buffer.</summary>
	private int PrepareWrite(int count)
	{
		int end = position + count;
		EnsureCapacity(end);
		int index = start + position;
		position = end;
		if (end > length)
			length = end;
		return index;
	}

	private void EnsureCapacity(int needed)
	{
		if (needed <= capacity)
			return;
		int newCapacity = Math.Max(needed, Math.Max(capacity * 2, InitialCapacity));
		byte[] newBuffer = new byte[newCapacity];
		Buffer.BlockCopy(buffer, start, newBuffer, 0, Math.Min(length, capacity));
		buffer = newBuffer;
		start = 0;
		capacity = newCapacity;
	}
}
