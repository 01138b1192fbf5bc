/*
 * A ClientHello of TLS 1.2 and older in wire form (handshake header included), read back into its
 * fields: the random, the session id, the cipher suite codes and the raw extension list. The TLS 1.3
 * ClientHello takes these over when both protocol families are offered (ClientHelloMerger).
 */
using System;
using System.Collections.Generic;
using Rebex.Net;

internal sealed class Tls12ClientHello
{
	private const byte ClientHelloType = 1;
	private const int RandomLength = 32;

	private readonly byte[] raw;
	private readonly int version;
	private readonly byte[] random;
	private readonly byte[] sessionId;
	private readonly ushort[] cipherSuites;
	private readonly byte[] compressionMethods;
	private readonly byte[] extensions;

	/// <summary>
	/// Reads the ClientHello handshake message in the given part of the buffer.
	/// </summary>
	public Tls12ClientHello(byte[] buffer, int offset, int count)
	{
		if (buffer == null)
			throw new ArgumentNullException("buffer");
		if (offset < 0 || count < 0 || offset + count > buffer.Length)
			throw new ArgumentOutOfRangeException("count");

		raw = new byte[count];
		Array.Copy(buffer, offset, raw, 0, count);

		int position = 0;
		if (ReadByte(ref position) != ClientHelloType)
			throw new DecodeErrorException("Not a ClientHello message.");
		int length = (ReadByte(ref position) << 16) | ReadUInt16(ref position);
		if (length != raw.Length - 4)
			throw new DecodeErrorException("Invalid length of the ClientHello message.");

		version = ReadUInt16(ref position);
		random = ReadBytes(ref position, RandomLength);
		sessionId = ReadBytes(ref position, ReadByte(ref position));

		int suitesLength = ReadUInt16(ref position);
		if ((suitesLength & 1) != 0)
			throw new DecodeErrorException("Invalid length of the cipher suite list.");
		cipherSuites = new ushort[suitesLength / 2];
		for (int i = 0; i < cipherSuites.Length; i++)
			cipherSuites[i] = (ushort)ReadUInt16(ref position);

		compressionMethods = ReadBytes(ref position, ReadByte(ref position));

		if (position < raw.Length)
			extensions = ReadBytes(ref position, ReadUInt16(ref position));
		else
			extensions = new byte[0];

		if (position != raw.Length)
			throw new DecodeErrorException("Unexpected data after the ClientHello message.");
	}

	/// <summary>
	/// The legacy protocol version (0x0303 for TLS 1.2).
	/// </summary>
	public int Version
	{
		get { return version; }
	}

	public byte[] Random
	{
		get { return random; }
	}

	public byte[] SessionId
	{
		get { return sessionId; }
	}

	public byte[] CompressionMethods
	{
		get { return compressionMethods; }
	}

	/// <summary>
	/// The extension list without its two-byte length.
	/// </summary>
	public byte[] ExtensionData
	{
		get { return extensions; }
	}

	/// <summary>
	/// The whole message in wire form.
	/// </summary>
	public byte[] GetBytes()
	{
		return (byte[])raw.Clone();
	}

	/// <summary>
	/// Gets the offered cipher suites keyed by their position in the list.
	/// </summary>
	public SortedDictionary<int, TlsCipherSuiteId> GetCipherSuites()
	{
		SortedDictionary<int, TlsCipherSuiteId> suites = new SortedDictionary<int, TlsCipherSuiteId>();
		for (int i = 0; i < cipherSuites.Length; i++)
			suites.Add(i, (TlsCipherSuiteId)cipherSuites[i]);
		return suites;
	}

	private int ReadByte(ref int position)
	{
		if (position >= raw.Length)
			throw new DecodeErrorException("Unexpected end of the ClientHello message.");
		return raw[position++];
	}

	private int ReadUInt16(ref int position)
	{
		int high = ReadByte(ref position);
		return (high << 8) | ReadByte(ref position);
	}

	private byte[] ReadBytes(ref int position, int count)
	{
		if (position + count > raw.Length)
			throw new DecodeErrorException("Unexpected end of the ClientHello message.");
		byte[] data = new byte[count];
		Array.Copy(raw, position, data, 0, count);
		position += count;
		return data;
	}
}
