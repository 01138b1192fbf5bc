/*
 * Builds the ClientHello of TLS 1.2 that is offered next to the TLS 1.3 one: the AES-GCM suites
 * with an ephemeral elliptic-curve key exchange, the curves the key exchange supports, the
 * uncompressed point format, the signature algorithms, and the server name and renegotiation
 * info when given.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Rebex.Net;

internal static class TlsHandshakeFactory
{
	private const byte ClientHelloType = 1;
	private const int Tls12Version = 0x0303;

	private const int ServerNameExtension = 0;
	private const int SupportedGroupsExtension = 10;
	private const int PointFormatsExtension = 11;
	private const int SignatureAlgorithmsExtension = 13;
	private const int RenegotiationInfoExtension = 0xFF01;

	private static readonly TlsCipherSuiteId[] Suites =
	{
		TlsCipherSuiteId.ECDHE_ECDSA_WITH_AES_128_GCM_SHA256,
		TlsCipherSuiteId.ECDHE_RSA_WITH_AES_128_GCM_SHA256,
		TlsCipherSuiteId.ECDHE_ECDSA_WITH_AES_256_GCM_SHA384,
		TlsCipherSuiteId.ECDHE_RSA_WITH_AES_256_GCM_SHA384,
	};

	private static readonly NamedGroup[] Curves =
	{
		NamedGroup.X25519,
		NamedGroup.Secp256r1,
		NamedGroup.Secp384r1,
		NamedGroup.Secp521r1,
	};

	private static readonly SignatureScheme[] Signatures =
	{
		SignatureScheme.EcdsaSecp256r1Sha256,
		SignatureScheme.EcdsaSecp384r1Sha384,
		SignatureScheme.EcdsaSecp521r1Sha512,
		SignatureScheme.RsaPssRsaeSha256,
		SignatureScheme.RsaPssRsaeSha384,
		SignatureScheme.RsaPssRsaeSha512,
		SignatureScheme.RsaPkcs1Sha256,
		SignatureScheme.RsaPkcs1Sha384,
		SignatureScheme.RsaPkcs1Sha512,
	};

	/// <summary>
	/// Creates the ClientHello.
	/// </summary>
	/// <param name="parameters">Parameters that tell which curves are usable.</param>
	/// <param name="includeExtensions">Whether to add the extensions.</param>
	/// <param name="serverName">Host name for the server_name extension, or null.</param>
	/// <param name="session">Session to resume (its id is sent), or null.</param>
	/// <param name="isRenegotiation">True when renegotiating; the renegotiation info is then sent in the extension.</param>
	/// <param name="renegotiationInfo">The client's verify data of the previous handshake when renegotiating, or null.</param>
	public static Tls12ClientHello CreateClientHello(TlsParameters parameters, bool includeExtensions, string serverName, TlsSession session, bool isRenegotiation, byte[] renegotiationInfo)
	{
		if (parameters == null)
			throw new ArgumentNullException("parameters");

		List<byte> body = new List<byte>();
		WriteUInt16(body, Tls12Version);

		byte[] random = new byte[32];
		using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
			generator.GetBytes(random);
		body.AddRange(random);

		byte[] sessionId = session != null && session.IdBytes != null ? session.IdBytes : new byte[0];
		body.Add((byte)sessionId.Length);
		body.AddRange(sessionId);

		List<TlsCipherSuiteId> suites = new List<TlsCipherSuiteId>(Suites);
		if (!isRenegotiation)
			suites.Add(TlsCipherSuiteId.EMPTY_RENEGOTIATION_INFO_SCSV);
		WriteUInt16(body, suites.Count * 2);
		foreach (TlsCipherSuiteId suite in suites)
			WriteUInt16(body, (int)suite);

		// null compression only
		body.Add(1);
		body.Add(0);

		if (includeExtensions)
		{
			List<byte> extensions = new List<byte>();

			if (!string.IsNullOrEmpty(serverName))
			{
				byte[] name = Encoding.ASCII.GetBytes(serverName);
				List<byte> list = new List<byte>();
				WriteUInt16(list, name.Length + 3);
				list.Add(0); // host_name
				WriteUInt16(list, name.Length);
				list.AddRange(name);
				WriteExtension(extensions, ServerNameExtension, list);
			}

			List<byte> groups = new List<byte>();
			foreach (NamedGroup curve in Curves)
			{
				if (parameters.IsSupported((ErrorReason)curve, TlsProtocol.TLS12))
					WriteUInt16(groups, (int)curve);
			}
			List<byte> groupList = new List<byte>();
			WriteUInt16(groupList, groups.Count);
			groupList.AddRange(groups);
			WriteExtension(extensions, SupportedGroupsExtension, groupList);

			// uncompressed points only
			WriteExtension(extensions, PointFormatsExtension, new List<byte> { 1, 0 });

			List<byte> schemes = new List<byte>();
			WriteUInt16(schemes, Signatures.Length * 2);
			foreach (SignatureScheme scheme in Signatures)
				WriteUInt16(schemes, (int)scheme);
			WriteExtension(extensions, SignatureAlgorithmsExtension, schemes);

			if (isRenegotiation)
			{
				byte[] info = renegotiationInfo ?? new byte[0];
				List<byte> data = new List<byte>();
				data.Add((byte)info.Length);
				data.AddRange(info);
				WriteExtension(extensions, RenegotiationInfoExtension, data);
			}

			WriteUInt16(body, extensions.Count);
			body.AddRange(extensions);
		}

		List<byte> message = new List<byte>();
		message.Add(ClientHelloType);
		message.Add((byte)(body.Count >> 16));
		WriteUInt16(message, body.Count & 0xFFFF);
		message.AddRange(body);

		byte[] bytes = message.ToArray();
		return new Tls12ClientHello(bytes, 0, bytes.Length);
	}

	private static void WriteExtension(List<byte> output, int type, List<byte> data)
	{
		WriteUInt16(output, type);
		WriteUInt16(output, data.Count);
		output.AddRange(data);
	}

	private static void WriteUInt16(List<byte> output, int value)
	{
		output.Add((byte)(value >> 8));
		output.Add((byte)value);
	}
}
