using System;
using System.Collections.Generic;
using static Rebex.EncodingTools;

/// <summary>
/// Provides utility methods for IBinaryReader.
/// </summary>
internal static class ReaderExtensions
{
    /// <summary>
    /// Reads a 24-bit value.
    /// </summary>
    /// <param name="reader">IBinaryReader instance.</param>
    /// <returns>The unsigned 24-bit integer read from the stream.</returns>
    public static UInt24 ReadUInt24(this IBinaryReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));

        var buffer = new byte[4];

        reader.ReadBytesInto(buffer, 0, 3);
        buffer[3] = 0;

        if (BitConverter.IsLittleEndian)
            Array.Reverse(buffer, 0, buffer.Length - 1);

        var length = BitConverter.ToUInt32(buffer, 0);

        return (UInt24)(int)length;
    }

    /// <summary>
    /// Reads the specified number of bytes, or returns an empty buffer when the count is zero.
    /// </summary>
    /// <param name="reader">IBinaryReader instance.</param>
    /// <param name="count">Number of bytes to read.</param>
    /// <returns>Array of bytes.</returns>
    public static ByteSegment<byte> ReadBytesOrEmpty(this IBinaryReader reader, int count)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));

        return (ByteSegment<byte>)(count == 0 ? TlsConstants.EmptyBytes : reader.ReadBytes(count));
    }

    /// <summary>
    /// Reads the specified number of elements.
    /// </summary>
    /// <typeparam name="T">The type of element to read.</typeparam>
    /// <param name="reader">IBinaryReader instance.</param>
    /// <param name="factory">The delegate to read from binary reader and create element.</param>
    /// <param name="numberOfElements">The number of elements to read.</param>
    /// <returns>Array of elements.</returns>
    public static T[] ReadArray<T>(this IBinaryReader reader, Func<IBinaryReader, T> factory, int numberOfElements)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));

        if (numberOfElements < 0)
            throw new ArgumentOutOfRangeException(nameof(numberOfElements));

        var result = new T[numberOfElements];
        for (var i = 0; i < numberOfElements; i++)
            result[i] = factory(reader);

        return result;
    }

    /// <summary>
    /// Determines whether all data has been read.
    /// </summary>
    /// <param name="reader">IBinaryReader instance.</param>
    /// <returns>True when no more data is available.</returns>
    public static bool IsAtEnd(this IBinaryReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));

        return reader.Offset == reader.Available;
    }

    /// <summary>
    /// Reads a string data with specified length.
    /// </summary>
    /// <param name="reader">IBinaryReader instance.</param>
    /// <param name="length">The length of string.</param>
    /// <returns>A string with specified length.</returns>
    public static string ReadAsciiString(this IBinaryReader reader, int length)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));

        if (length < 0)
            throw new ArgumentOutOfRangeException(nameof(length));

        if (length > reader.Available - reader.Offset)
            throw new InsufficientDataException("Not enough data available.");

        var binary = reader.ReadSegment();
        var value = ASCII.GetString(binary.Array, binary.Offset + reader.Offset, length);
        reader.Skip(length);

        return value;
    }

    /// <summary>
    /// Returns the remaining unread data.
    /// </summary>
    /// <param name="reader">IBinaryReader instance.</param>
    /// <returns>The remaining bytes.</returns>
    public static ByteSegment<byte> ReadRemaining(this IBinaryReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));

        var binary = reader.ReadSegment();
        return binary.Slice(reader.Offset);
    }

    /// <summary>
    /// Reads an raw extension binary data into array of extensions.
    /// </summary>
    /// <typeparam name="T">The type of element to read.</typeparam>
    /// <param name="reader">IBinaryReader instance.</param>
    /// <param name="factory">The delegate to read from binary reader and create element.</param>
    /// <param name="length">The length of raw data for extensions.</param>
    /// <returns>Array of extensions.</returns>
    public static ByteSegment<T> ReadExtensions<T>(this IBinaryReader reader, Func<IBinaryReader, T> factory, int length)
    {
        var offset = 0;
        var tmp = new List<T>();

        while (offset < length)
        {
            var before = reader.Offset;

            var element = factory(reader);
            tmp.Add(element);

            offset += reader.Offset - before;
        }
        if (offset != length)
            throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");

        return (ByteSegment<T>)tmp.ToArray();
    }
}
