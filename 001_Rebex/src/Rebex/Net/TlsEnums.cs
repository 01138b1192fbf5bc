/*
 * Public TLS value types: protocol versions, connection sides, debug event codes, record content
 * types, the pieces a negotiated cipher is described by, and option flags of TlsParameters.
 */
using System;

namespace Rebex.Net
{
	/// <summary>
	/// TLS/SSL versions that may be enabled in <see cref="TlsParameters.Version"/>.
	/// </summary>
	[Flags]
	public enum TlsVersion
	{
		None = 0,
		SSL30 = 1,
		TLS10 = 2,
		TLS11 = 4,
		TLS12 = 8,
		TLS13 = 16,

		/// <summary>
		/// Any of the versions older than TLS 1.3 (those a TLS 1.2 ClientHello is built for).
		/// </summary>
		Any = SSL30 | TLS10 | TLS11 | TLS12,
	}

	/// <summary>
	/// A TLS/SSL protocol version; the values are the protocol's own version codes.
	/// </summary>
	public enum TlsProtocol
	{
		None = 0,
		SSL30 = 0x0300,
		TLS10 = 0x0301,
		TLS11 = 0x0302,
		TLS12 = 0x0303,
		TLS13 = 0x0304,
	}

	/// <summary>
	/// Key exchange algorithm of a cipher. Finite-field Diffie-Hellman is 8 (see TlsDefaults).
	/// </summary>
	public enum TlsKeyExchangeAlgorithm
	{
		None = 0,
		ECDHE = 16,
	}

	/// <summary>
	/// Bulk encryption algorithm of a cipher.
	/// </summary>
	public enum TlsBulkCipherAlgorithm
	{
		None = 0,
		AES = 6,
	}

	/// <summary>
	/// Mode of the bulk encryption algorithm of a cipher.
	/// </summary>
	public enum TlsBulkCipherMode
	{
		None = 0,
		GCM = 3,
	}

	/// <summary>
	/// Message authentication algorithm of a cipher (none for AEAD ciphers).
	/// </summary>
	public enum TlsMacAlgorithm
	{
		None = 0,
	}

	/// <summary>
	/// Cipher suite codes of the older TLS versions.
	/// </summary>
	public enum TlsCipherSuiteId
	{
		NULL = 0x0000,
		EMPTY_RENEGOTIATION_INFO_SCSV = 0x00FF,
		ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 = 0xC02B,
		ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 = 0xC02C,
		ECDHE_RSA_WITH_AES_128_GCM_SHA256 = 0xC02F,
		ECDHE_RSA_WITH_AES_256_GCM_SHA384 = 0xC030,
	}

	/// <summary>
	/// The side of a TLS connection.
	/// </summary>
	public enum TlsConnectionEnd
	{
		Client = 0,
		Server = 1,
	}

	/// <summary>
	/// Record compression method.
	/// </summary>
	public enum TlsCompressionMethod
	{
		None = 0,
	}

	/// <summary>
	/// Record content types.
	/// </summary>
	public enum TlsContentType
	{
		ChangeCipherSpec = 20,
		Alert = 21,
		Handshake = 22,
		ApplicationData = 23,
	}

	/// <summary>
	/// Amount of TLS debug events raised.
	/// </summary>
	public enum TlsDebugLevel
	{
		None = 0,
		Important = 1,
		Detailed = 2,
	}

	/// <summary>
	/// Group of a TLS debug event (the high 16 bits of <see cref="TlsDebugEventType"/>).
	/// </summary>
	public enum TlsDebugEventGroup
	{
		StateChange = 1,
		Alert = 2,
		ChangeCipherSpec = 3,
		Message = 4,
	}

	/// <summary>
	/// Type of a TLS debug event; the high 16 bits hold its <see cref="TlsDebugEventGroup"/>.
	/// </summary>
	public enum TlsDebugEventType
	{
		Secured = ((int)TlsDebugEventGroup.StateChange << 16) | 1,
		Closed = ((int)TlsDebugEventGroup.StateChange << 16) | 2,
		Alert = ((int)TlsDebugEventGroup.Alert << 16) | 1,
		ChangeCipherSpec = ((int)TlsDebugEventGroup.ChangeCipherSpec << 16) | 1,
		UnknownMessageType = ((int)TlsDebugEventGroup.Message << 16) | 0xFF,
	}

	/// <summary>
	/// Direction of the data a TLS debug event reports.
	/// </summary>
	public enum TlsDebugEventSource
	{
		Unspecified = 0,
		Received = 1,
		Sent = 2,
	}

	/// <summary>
	/// Behaviour options of a TLS connection.
	/// </summary>
	[Flags]
	public enum TlsOptions
	{
		None = 0,
		AllowCloseWhileNegotiating = 1,
		SilentUnprotect = 2,
		SilentClose = 4,
	}
}
