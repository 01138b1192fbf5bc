/*
 * Describes a negotiated cipher: protocol version, key exchange, bulk cipher with its mode and key
 * size, and the older-TLS details (MAC, suite code, PRF hash) that stay empty for TLS 1.3.
 */
using System;
using System.Text;
using Rebex.Security.Certificates;

namespace Rebex.Net
{
	/// <summary>
	/// A negotiated TLS cipher.
	/// </summary>
	public class TlsCipher
	{
		/// <summary>
		/// Shared instance for an unsecured connection: protocol None makes ToString return "None",
		/// and the zero key length makes KeySize 0.
		/// </summary>
		private static readonly TlsCipher none = new TlsCipher(TlsBulkCipherAlgorithm.None, TlsMacAlgorithm.None, TlsBulkCipherMode.None,
			0, 0, 0, 0, 0, 0, 0, TlsProtocol.None, TlsKeyExchangeAlgorithm.None, TlsCipherSuiteId.NULL, SignatureHashAlgorithm.MD5);

		private readonly TlsBulkCipherAlgorithm cipher;
		private readonly TlsMacAlgorithm mac;
		private readonly TlsBulkCipherMode mode;
		private readonly int macSize;
		private readonly int keyMaterialLength;
		/// <summary>
		/// Bulk cipher key length in bytes; KeySize reports it in bits.
		/// </summary>
		private readonly int keyLength;
		private readonly int exportKeyLength;
		private readonly int ivLength;
		private readonly int blockSize;
		private readonly int hashSize;
		private readonly TlsProtocol protocol;
		private readonly TlsKeyExchangeAlgorithm keyExchange;
		private readonly TlsCipherSuiteId suiteId;
		private readonly SignatureHashAlgorithm prfHash;

		/// <summary>
		/// Stores every value as given without checking it; all fields are read-only, so an
		/// instance never changes after construction.
		/// </summary>
		internal TlsCipher(TlsBulkCipherAlgorithm cipher, TlsMacAlgorithm mac, TlsBulkCipherMode mode, int macSize,
			int keyMaterialLength, int keyLength, int exportKeyLength, int ivLength, int blockSize, int hashSize,
			TlsProtocol protocol, TlsKeyExchangeAlgorithm keyExchange, TlsCipherSuiteId suiteId, SignatureHashAlgorithm prfHash)
		{
			this.cipher = cipher;
			this.mac = mac;
			this.mode = mode;
			this.macSize = macSize;
			this.keyMaterialLength = keyMaterialLength;
			this.keyLength = keyLength;
			this.exportKeyLength = exportKeyLength;
			this.ivLength = ivLength;
			this.blockSize = blockSize;
			this.hashSize = hashSize;
			this.protocol = protocol;
			this.keyExchange = keyExchange;
			this.suiteId = suiteId;
			this.prfHash = prfHash;
		}

		/// <summary>
		/// No cipher (the connection is not secured).
		/// </summary>
		public static TlsCipher None
		{
			get { return none; }
		}

		public TlsProtocol Protocol
		{
			get { return protocol; }
		}

		public TlsKeyExchangeAlgorithm KeyExchange
		{
			get { return keyExchange; }
		}

		public TlsBulkCipherAlgorithm Cipher
		{
			get { return cipher; }
		}

		public TlsBulkCipherMode CipherMode
		{
			get { return mode; }
		}

		/// <summary>
		/// Key size of the bulk cipher in bits.
		/// </summary>
		public int KeySize
		{
			// For example, a key length of 16 bytes gives 128.
			get { return keyLength * 8; }
		}

		public TlsMacAlgorithm Mac
		{
			get { return mac; }
		}

		public override string ToString()
		{
			// Checked first, so an unsecured cipher prints just "None" whatever its other fields
			// hold.
			if (protocol == TlsProtocol.None)
				return "None";

			StringBuilder text = new StringBuilder();
			text.Append(protocol);
			if (keyExchange != TlsKeyExchangeAlgorithm.None)
				text.Append(", ").Append(keyExchange == (TlsKeyExchangeAlgorithm)8 ? "DHE" : keyExchange.ToString());
			text.Append(", ").Append(cipher);
			// The key size part is left out when the key length is zero, and the mode part when
			// the mode is None.
			if (keyLength > 0)
				text.Append(" with ").Append(KeySize).Append("-bit key");
			if (mode != TlsBulkCipherMode.None)
				text.Append(" in ").Append(mode).Append(" mode");
			// For example, TLS12, ECDHE, AES, a 32-byte key and GCM give "TLS12, ECDHE, AES with
			// 256-bit key in GCM mode".
			return text.ToString();
		}
	}
}
