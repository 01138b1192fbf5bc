/// <summary>
/// Holds one shared codec instance per key kind, created once by the static field initializers and
/// returned by the matching property, so all callers use the same instances.
/// </summary>
internal static class KeyCodecs {
	private static readonly IKeyCodec rsaCodec = new RsaKeyBlobCodec();
	private static readonly IKeyCodec dsaCodec = new DsaKeyInfoConverter();
	private static readonly IKeyCodec ecdsaCodec = new DsaKeyConverter();
	private static readonly IPublicKeyCodec pkcs8Codec = new RsaKeyConverter();

	public static IKeyCodec RsaCodec {
		get {
			return rsaCodec;
		}
	}
	public static IKeyCodec DsaCodec {
		get {
			return dsaCodec;
		}
	}
	public static IKeyCodec EcdsaCodec {
		get {
			return ecdsaCodec;
		}
	}
	public static IPublicKeyCodec Pkcs8Codec {
		get {
			return pkcs8Codec;
		}
	}
}
