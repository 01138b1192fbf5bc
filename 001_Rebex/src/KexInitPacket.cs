/// <summary>
/// Holds one side's algorithm name lists for negotiation. The object is either built locally from
/// SshParameters with a random 16-byte cookie, or parsed from a received message whose type byte
/// must be 20. The Create and Find methods are called on one instance with the other packet as
/// argument. Each of them first runs FindFirstMatch, then maps the chosen name through a lazily
/// built lookup table in AlgorithmCache to a concrete object, or to null. Serialize emits the
/// fields in the same order the parsing constructor reads them.
/// </summary>
internal class KexInitPacket : SshPacket
{
	/// <summary>
	/// Exactly 16 bytes: random for a locally built packet, or taken as received when parsed.
	/// </summary>
	private byte[] cookie;
	private string[] languagesClientToServer;
	private string[] languagesServerToClient;
	/// <summary>
	/// Only the parsing constructor sets this field, so a locally built packet keeps false and
	/// serializes false.
	/// </summary>
	private bool firstKexPacketFollows;
	private string[] keyExchangeAlgorithms;
	private string[] serverHostKeyAlgorithms;
	private string[] encryptionClientToServer;
	private string[] encryptionServerToClient;
	private string[] macClientToServer;
	private string[] macServerToClient;
	private string[] compressionClientToServer;
	private string[] compressionServerToClient;
	internal string[] KeyExchangeAlgorithms
	{
		get
		{
			return keyExchangeAlgorithms;
		}
		private set
		{
			keyExchangeAlgorithms = value;
		}
	}
	internal string[] ServerHostKeyAlgorithms
	{
		get
		{
			return serverHostKeyAlgorithms;
		}
		private set
		{
			serverHostKeyAlgorithms = value;
		}
	}
	internal string[] EncryptionClientToServer
	{
		get
		{
			return encryptionClientToServer;
		}
		private set
		{
			encryptionClientToServer = value;
		}
	}
	internal string[] EncryptionServerToClient
	{
		get
		{
			return encryptionServerToClient;
		}
		private set
		{
			encryptionServerToClient = value;
		}
	}
	internal string[] MacClientToServer
	{
		get
		{
			return macClientToServer;
		}
		private set
		{
			macClientToServer = value;
		}
	}
	internal string[] MacServerToClient
	{
		get
		{
			return macServerToClient;
		}
		private set
		{
			macServerToClient = value;
		}
	}
	internal string[] CompressionClientToServer
	{
		get
		{
			return compressionClientToServer;
		}
		private set
		{
			compressionClientToServer = value;
		}
	}
	internal string[] CompressionServerToClient
	{
		get
		{
			return compressionServerToClient;
		}
		private set
		{
			compressionServerToClient = value;
		}
	}
	public bool FirstKexPacketFollows
	{
		get
		{
			return firstKexPacketFollows;
		}
	}
	public bool IsCompatibleWith(KexInitPacket other)
	{
		if (this.KeyExchangeAlgorithms.Length != 0 && other.KeyExchangeAlgorithms.Length != 0 && this.ServerHostKeyAlgorithms.Length != 0 && other.ServerHostKeyAlgorithms.Length != 0 && this.KeyExchangeAlgorithms[0] == other.KeyExchangeAlgorithms[0] && this.ServerHostKeyAlgorithms[0] == other.ServerHostKeyAlgorithms[0])
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// The outer loop runs over peerAlgorithms, so the first list's order decides the winner.
	/// Example: peer {"a","b"} with own {"b","a"} returns "a". Names must match exactly, since ==
	/// on strings is ordinal. The result is null when either list is empty or no name is shared.
	/// </summary>
	private static string FindFirstMatch(string[] peerAlgorithms, string[] ownAlgorithms)
	{
		for (int i = 0; i < peerAlgorithms.Length; i++)
		{
			for (int j = 0; j < ownAlgorithms.Length; j++)
			{
				if (peerAlgorithms[i] == ownAlgorithms[j])
				{
					return ownAlgorithms[j];
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Picks the host key and key exchange names, then turns each one into an enum value, using a
	/// lookup table built on first use. An unknown host key name throws NotSupportedException. An
	/// unknown key exchange name returns null with keyExchangeAlgorithm set to None. When either
	/// name has no match, the method still sets the out values it can, then returns null.
	/// </summary>
	public KeyExchange CreateKeyExchange(KexInitPacket other, out Rebex.Net.SshKeyExchangeAlgorithm keyExchangeAlgorithm, out string keyExchangeName, out Rebex.Net.SshHostKeyAlgorithm hostKeyAlgorithm, out string hostKeyName)
	{
		keyExchangeName = KexInitPacket.FindFirstMatch(other.KeyExchangeAlgorithms, this.KeyExchangeAlgorithms);
		hostKeyName = KexInitPacket.FindFirstMatch(other.ServerHostKeyAlgorithms, this.ServerHostKeyAlgorithms);
		if (hostKeyName != null)
		{
			// The table is created once and reused by later calls; lookups are exact and
			// case-sensitive.
			if (AlgorithmCache.pika == null)
			{
				AlgorithmCache.pika = new System.Collections.Generic.Dictionary<string, int>(12)
				{
					{
						"ssh-rsa",
						0
					},
					{
						"rsa-sha2-256",
						1
					},
					{
						"rsa-sha2-512",
						2
					},
					{
						"ssh-rsa-sha256@ssh.com",
						3
					},
					{
						"ssh-dss",
						4
					},
					{
						"x509v3-sign-rsa",
						5
					},
					{
						"x509v3-sign-dss",
						6
					},
					{
						"x509v3-sign-rsa-sha256@ssh.com",
						7
					},
					{
						"ssh-ed25519",
						8
					},
					{
						"ecdsa-sha2-nistp256",
						9
					},
					{
						"ecdsa-sha2-nistp384",
						10
					},
					{
						"ecdsa-sha2-nistp521",
						11
					}
				};
			}
			int hostKeyIndex;
			if (!AlgorithmCache.pika.TryGetValue(hostKeyName, out hostKeyIndex))
			{
				throw new System.NotSupportedException();
			}
			// Several names share one family: the four RSA names give RSA, and the three x509v3
			// names give Certificate.
			switch (hostKeyIndex)
			{
				case 0:
				case 1:
				case 2:
				case 3:
					hostKeyAlgorithm = Rebex.Net.SshHostKeyAlgorithm.RSA;
					break;
				case 4:
					hostKeyAlgorithm = Rebex.Net.SshHostKeyAlgorithm.DSS;
					break;
				case 5:
				case 6:
				case 7:
					hostKeyAlgorithm = Rebex.Net.SshHostKeyAlgorithm.Certificate;
					break;
				case 8:
					hostKeyAlgorithm = Rebex.Net.SshHostKeyAlgorithm.ED25519;
					break;
				case 9:
					hostKeyAlgorithm = Rebex.Net.SshHostKeyAlgorithm.ECDsaNistP256;
					break;
				case 10:
					hostKeyAlgorithm = Rebex.Net.SshHostKeyAlgorithm.ECDsaNistP384;
					break;
				case 11:
					hostKeyAlgorithm = Rebex.Net.SshHostKeyAlgorithm.ECDsaNistP521;
					break;
				default:
					throw new System.NotSupportedException();
			}
		}
		else
		{
			hostKeyAlgorithm = Rebex.Net.SshHostKeyAlgorithm.None;
		}
		// group carries the group number for fixed Diffie-Hellman groups. It is set to -1 for
		// names that supply a curve and stays 0 for names whose case sets no group. curve and
		// keySize are used only on the -1 path.
		int group = 0;
		int keySize = 0;
		string curve = null;
		Rebex.Security.Cryptography.HashingAlgorithmId hashingAlgorithmId = default(Rebex.Security.Cryptography.HashingAlgorithmId);
		if (keyExchangeName != null)
		{
			if (AlgorithmCache.pikb == null)
			{
				AlgorithmCache.pikb = new System.Collections.Generic.Dictionary<string, int>(13)
				{
					{
						"diffie-hellman-group1-sha1",
						0
					},
					{
						"diffie-hellman-group14-sha1",
						1
					},
					{
						"diffie-hellman-group14-sha256",
						2
					},
					{
						"diffie-hellman-group15-sha512",
						3
					},
					{
						"diffie-hellman-group16-sha512",
						4
					},
					{
						"diffie-hellman-group17-sha512",
						5
					},
					{
						"diffie-hellman-group18-sha512",
						6
					},
					{
						"diffie-hellman-group-exchange-sha1",
						7
					},
					{
						"diffie-hellman-group-exchange-sha256",
						8
					},
					{
						"ecdh-sha2-nistp256",
						9
					},
					{
						"ecdh-sha2-nistp384",
						10
					},
					{
						"ecdh-sha2-nistp521",
						11
					},
					{
						"curve25519-sha256@libssh.org",
						12
					}
				};
			}
			int keyExchangeIndex;
			if (!AlgorithmCache.pikb.TryGetValue(keyExchangeName, out keyExchangeIndex))
			{
				keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.None;
				return null;
			}
			switch (keyExchangeIndex)
			{
				// The group number passed on is 2 for the group1 name, so the number does not
				// always equal the digit in the name.
				case 0:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.DiffieHellmanGroup1SHA1;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA1;
					group = 2;
					break;
				case 1:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA1;
					group = 14;
					break;
				case 2:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.DiffieHellmanOakleyGroupSHA256;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA256;
					group = 14;
					break;
				// Groups 15 to 18 share one enum value and one hash; only the group number tells
				// them apart.
				case 3:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.DiffieHellmanOakleyGroupSHA512;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA512;
					group = 15;
					break;
				case 4:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.DiffieHellmanOakleyGroupSHA512;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA512;
					group = 16;
					break;
				case 5:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.DiffieHellmanOakleyGroupSHA512;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA512;
					group = 17;
					break;
				case 6:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.DiffieHellmanOakleyGroupSHA512;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA512;
					group = 18;
					break;
				case 7:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.DiffieHellmanGroupExchangeSHA1;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA1;
					break;
				case 8:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.DiffieHellmanGroupExchangeSHA256;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA256;
					break;
				// The curve identifier string and the key size travel together to EcdhKeyExchange.
				case 9:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.ECDiffieHellmanNistP256;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA256;
					curve = "1.2.840.10045.3.1.7";
					keySize = 256;
					group = -1;
					break;
				case 10:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.ECDiffieHellmanNistP384;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA384;
					curve = "1.3.132.0.34";
					keySize = 384;
					group = -1;
					break;
				case 11:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.ECDiffieHellmanNistP521;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA512;
					curve = "1.3.132.0.35";
					keySize = 521;
					group = -1;
					break;
				case 12:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.Curve25519;
					hashingAlgorithmId = Rebex.Security.Cryptography.HashingAlgorithmId.SHA256;
					curve = "curve25519";
					keySize = 256;
					group = -1;
					break;
				default:
					keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.None;
					return null;
			}
		}
		else
		{
			keyExchangeAlgorithm = Rebex.Net.SshKeyExchangeAlgorithm.None;
		}
		// Both names must be resolved before any key exchange object is built; the out values set
		// above stay as they are.
		if (hostKeyName == null || keyExchangeName == null)
		{
			return null;
		}
		// -1 selects EcdhKeyExchange with the curve and key size, 0 selects Curve25519KeyExchange,
		// and any other value goes to DhKeyExchange as the group number. Example:
		// "diffie-hellman-group14-sha256" gives DhKeyExchange(14, hostKeyName, SHA256).
		switch (group)
		{
			case -1:
				return new EcdhKeyExchange(hostKeyName, curve, hashingAlgorithmId, keySize);
			case 0:
				return new Curve25519KeyExchange(hostKeyName, hashingAlgorithmId);
			default:
				return new DhKeyExchange(group, hostKeyName, hashingAlgorithmId);
		}
	}
	/// <summary>
	/// SshCipher is constructed from the matched name, and the result is returned only if its sxke
	/// member is non-null; otherwise this returns null. The second argument is true here and false
	/// in the server-to-client variant.
	/// </summary>
	public SshCipher CreateEncryptionClientToServer(KexInitPacket other)
	{
		string text = KexInitPacket.FindFirstMatch(other.EncryptionClientToServer, this.EncryptionClientToServer);
		SshCipher cipher = new SshCipher(text, true);
		if (cipher.sxke != null)
		{
			return cipher;
		}
		return null;
	}
	public SshCipher CreateEncryptionServerToClient(KexInitPacket other)
	{
		string text = KexInitPacket.FindFirstMatch(other.EncryptionServerToClient, this.EncryptionServerToClient);
		SshCipher cipher = new SshCipher(text, false);
		if (cipher.sxke != null)
		{
			return cipher;
		}
		return null;
	}
	/// <summary>
	/// Returns null when the lists share no name or when the shared name is not in the MAC table.
	/// </summary>
	public SshMac CreateMacClientToServer(KexInitPacket other)
	{
		string name = KexInitPacket.FindFirstMatch(other.MacClientToServer, this.MacClientToServer);
		return KexInitPacket.CreateMac(name);
	}
	public SshMac CreateMacServerToClient(KexInitPacket other)
	{
		string name = KexInitPacket.FindFirstMatch(other.MacServerToClient, this.MacServerToClient);
		return KexInitPacket.CreateMac(name);
	}
	public string FindCompressionClientToServer(KexInitPacket other)
	{
		string name = KexInitPacket.FindFirstMatch(other.CompressionClientToServer, this.CompressionClientToServer);
		return KexInitPacket.FindCompression(name);
	}
	public string FindCompressionServerToClient(KexInitPacket other)
	{
		string name = KexInitPacket.FindFirstMatch(other.CompressionServerToClient, this.CompressionServerToClient);
		return KexInitPacket.FindCompression(name);
	}
	private static string FindCompression(string name)
	{
		if (name != null && (name == "zlib" || name == "zlib@openssh.com"))
		{
			return name;
		}
		return null;
	}
	private static SshMac CreateMac(string name)
	{
		if (name != null)
		{
			if (AlgorithmCache.pikc == null)
			{
				AlgorithmCache.pikc = new System.Collections.Generic.Dictionary<string, int>(8)
				{
					{
						"hmac-md5",
						0
					},
					{
						"hmac-md5-96",
						1
					},
					{
						"hmac-sha1",
						2
					},
					{
						"hmac-sha1-96",
						3
					},
					{
						"hmac-sha2-256",
						4
					},
					{
						"hmac-sha2-512",
						5
					},
					{
						"hmac-sha2-256-etm@openssh.com",
						6
					},
					{
						"hmac-sha2-512-etm@openssh.com",
						7
					}
				};
			}
			int num;
			if (AlgorithmCache.pikc.TryGetValue(name, out num))
			{
				switch (num)
				{
					case 0:
						return new SshMac(name, Rebex.Security.Cryptography.HashingAlgorithmId.MD5, Rebex.Net.SshMacAlgorithm.MD5, 16, 16, false);
					case 1:
						return new SshMac(name, Rebex.Security.Cryptography.HashingAlgorithmId.MD5, Rebex.Net.SshMacAlgorithm.MD5, 16, 12, false);
					case 2:
						return new SshMac(name, Rebex.Security.Cryptography.HashingAlgorithmId.SHA1, Rebex.Net.SshMacAlgorithm.SHA1, 20, 20, false);
					case 3:
						return new SshMac(name, Rebex.Security.Cryptography.HashingAlgorithmId.SHA1, Rebex.Net.SshMacAlgorithm.SHA1, 20, 12, false);
					case 4:
						return new SshMac(name, Rebex.Security.Cryptography.HashingAlgorithmId.SHA256, Rebex.Net.SshMacAlgorithm.SHA256, 32, 32, false);
					case 5:
						return new SshMac(name, Rebex.Security.Cryptography.HashingAlgorithmId.SHA512, Rebex.Net.SshMacAlgorithm.SHA512, 64, 64, false);
					case 6:
						return new SshMac(name, Rebex.Security.Cryptography.HashingAlgorithmId.SHA256, Rebex.Net.SshMacAlgorithm.SHA256, 32, 32, true);
					case 7:
						return new SshMac(name, Rebex.Security.Cryptography.HashingAlgorithmId.SHA512, Rebex.Net.SshMacAlgorithm.SHA512, 64, 64, true);
				}
			}
			return null;
		}
		return null;
	}
	/// <summary>
	/// The order must mirror the parsing constructor: type byte, cookie, ten name lists, the flag,
	/// then a zero value that the parser reads and discards. The cookie goes through ilbd with
	/// true, unlike the blobs in the other packets.
	/// </summary>
	public override void Serialize(SshPacketWriter writer)
	{
		SshPacket.ilay(writer, 20);
		SshPacket.ilbd(writer, this.cookie, true);
		SshPacket.ilbf(writer, this.KeyExchangeAlgorithms);
		SshPacket.ilbf(writer, this.ServerHostKeyAlgorithms);
		SshPacket.ilbf(writer, this.EncryptionClientToServer);
		SshPacket.ilbf(writer, this.EncryptionServerToClient);
		SshPacket.ilbf(writer, this.MacClientToServer);
		SshPacket.ilbf(writer, this.MacServerToClient);
		SshPacket.ilbf(writer, this.CompressionClientToServer);
		SshPacket.ilbf(writer, this.CompressionServerToClient);
		SshPacket.ilbf(writer, this.languagesClientToServer);
		SshPacket.ilbf(writer, this.languagesServerToClient);
		SshPacket.ilaz(writer, this.firstKexPacketFollows);
		SshPacket.ilba(writer, 0u);
	}
	/// <summary>
	/// The same array is used for both directions of encryption, MAC and compression. serverName is
	/// passed only to the encryption and MAC lookups. The language lists are empty.
	/// </summary>
	public KexInitPacket(Rebex.Net.SshParameters parameters, string serverName)
	{
		this.cookie = new byte[16];
		SecureRandom.yoyj(this.cookie, 0, this.cookie.Length);
		this.ServerHostKeyAlgorithms = parameters.neyj(true, Rebex.Net.SshHostKeyAlgorithm.Any, Rebex.Net.SshHostKeyAlgorithm.Any);
		this.KeyExchangeAlgorithms = parameters.neyf();
		this.EncryptionServerToClient = (this.EncryptionClientToServer = parameters.neya(serverName));
		this.MacServerToClient = (this.MacClientToServer = parameters.nexx(serverName, true, false));
		this.CompressionServerToClient = (this.CompressionClientToServer = parameters.nexz());
		this.languagesServerToClient = (this.languagesClientToServer = new string[0]);
	}
	/// <summary>
	/// Any type byte other than 20 throws an SshException with ProtocolError. The cookie is read as
	/// exactly 16 bytes, and the ten lists are read in the order Serialize writes them.
	/// </summary>
	public KexInitPacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding)
	{
		SshPacketReader reader = new SshPacketReader(buffer, offset, count, encoding);
		byte b = reader.qaea();
		if (b != 20)
		{
			throw new Rebex.Net.SshException(ResultCode2.ProtocolError, StringFormatter.Format("Unexpected packet {0}.", new object[] { b }));
		}
		this.cookie = reader.qaeg(16);
		this.KeyExchangeAlgorithms = reader.qaek();
		this.ServerHostKeyAlgorithms = reader.qaek();
		this.EncryptionClientToServer = reader.qaek();
		this.EncryptionServerToClient = reader.qaek();
		this.MacClientToServer = reader.qaek();
		this.MacServerToClient = reader.qaek();
		this.CompressionClientToServer = reader.qaek();
		this.CompressionServerToClient = reader.qaek();
		this.languagesClientToServer = reader.qaek();
		this.languagesServerToClient = reader.qaek();
		this.firstKexPacketFollows = reader.qaeb();
		// The trailing value is read only to consume it and is not stored.
		reader.qaed();
	}
}
