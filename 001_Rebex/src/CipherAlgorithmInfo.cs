/*
 * Describes CNG symmetric ciphers and serves them from a static registry keyed by the algorithm
 * string followed by a chain-mode string. The static constructor fills the registry with AES in
 * CBC, ECB and GCM modes only when CNG is available; otherwise the registry stays null and
 * LookupAlgorithm returns null before reading it. Building an entry opens provider handles through
 * CreateHandle, which sets the ChainingMode property, and reads the supported key sizes and the
 * block length from them. CreateAlgorithm then passes the entry to its stored creator, which wraps
 * it in the CBC, ECB or GCM algorithm class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using Rebex.Security.Cryptography;
using Rebex.Security.Cryptography.Cng;

[SecuritySafeCritical]
internal class CipherAlgorithmInfo {
	/// <summary>
	/// Filled with the algorithm string and the rejected size, e.g. "AES - Invalid key length: 100
	/// bits."
	/// </summary>
	public const string KeyLengthErrorFormat = "{0} - Invalid key length: {1} bits.";
	private static readonly Dictionary<string, CipherAlgorithmInfo> algorithms;
	private readonly Func<CipherAlgorithmInfo, ISymmetricAlgorithm> creator;
	private readonly string chainMode;
	/// <summary>
	/// Every size from KeySizeTable, sorted ascending so IsValidKeySize can binary-search it and
	/// GetMinKeySize can take the first element.
	/// </summary>
	List<int> sortedKeySizes;
	private CipherMode? cipherMode;
	private KeySizes[] keySizeTable;
	private int blockSize;
	private KeySizes[] legalKeySizes;
	private CngAlgorithm algorithmName;

	static CipherAlgorithmInfo() {
		if (!CryptoHelper.IsCngAvailable)
			return;
		Dictionary<string, CipherAlgorithmInfo> d = new Dictionary<string, CipherAlgorithmInfo>();
		// Enum entries are keyed by mode.ToString(), so this key is "AESCBC", matching what Create
		// and CreateInternal build, while the handle itself is given the BCrypt name from
		// GetChainingModeName.
		d.Add(GetRegistryKey(CngAlgorithm.Aes, System.Security.Cryptography.CipherMode.CBC.ToString()), new CipherAlgorithmInfo(CngAlgorithm.Aes, System.Security.Cryptography.CipherMode.CBC, CreateCbc));
		d.Add(GetRegistryKey(CngAlgorithm.Aes, System.Security.Cryptography.CipherMode.ECB.ToString()), new CipherAlgorithmInfo(CngAlgorithm.Aes, System.Security.Cryptography.CipherMode.ECB, CreateEcb));
		d.Add(GetRegistryKey(CngAlgorithm.Aes, "ChainingModeGCM"), new CipherAlgorithmInfo(CngAlgorithm.Aes, "ChainingModeGCM", CreateGcm));
		algorithms = d;
	}
	internal CipherAlgorithmInfo(CngAlgorithm algName, CipherMode mode, Func<CipherAlgorithmInfo, ISymmetricAlgorithm> creator)
	: this(algName, BCryptHelper.GetChainingModeName(mode), creator) {
		// The chained string constructor resets CipherMode to null, so the enum mode can only be
		// assigned here, after it returns.
		CipherMode = new CipherMode?(mode);
	}
	internal CipherAlgorithmInfo(CngAlgorithm algName, string chainMode, Func<CipherAlgorithmInfo, ISymmetricAlgorithm> creator) {
		if (algName == null)
			throw new ArgumentNullException("algName");
		if (string.IsNullOrEmpty(chainMode))
			throw new ArgumentException("chainMode");
		if (creator == null)
			throw new ArgumentNullException("creator");
		this.creator = creator;
		this.chainMode = chainMode;
		AlgorithmName = algName;
		CipherMode = new CipherMode?();
		// Both steps open a provider handle with the stored chain mode and algorithm name, so
		// those fields must be set before these calls.
		InitializeKeySizes();
		InitializeBlockSize();
	}
	public CipherMode? CipherMode {
		get {
			return cipherMode;
		}
		private set {
			cipherMode = value;
		}
	}
	public KeySizes[] KeySizeTable {
		get {
			return keySizeTable;
		}
		private set {
			keySizeTable = value;
		}
	}
	public int BlockSize {
		get {
			return blockSize;
		}
		private set {
			blockSize = value;
		}
	}
	public KeySizes[] LegalKeySizes {
		get {
			return legalKeySizes;
		}
		private set {
			legalKeySizes = value;
		}
	}
	internal CngAlgorithm AlgorithmName {
		get {
			return algorithmName;
		}
		private set {
			algorithmName = value;
		}
	}

	public static CipherAlgorithmInfo Create(string algName, CipherMode mode) {
		CngAlgorithm a = new CngAlgorithm(algName);
		// The lookup is a case-sensitive dictionary match, so an unknown name or mode, or other
		// casing such as "aes", yields null rather than an exception.
		return LookupAlgorithm(a, mode.ToString());
	}
	public static CipherAlgorithmInfo CreateWithChainMode(string algName, string chainMode) {
		CngAlgorithm a = new CngAlgorithm(algName);
		return LookupAlgorithm(a, chainMode);
	}
	public virtual ISymmetricAlgorithm CreateAlgorithm() {
		return creator(this);
	}
	public byte[] GenerateKeyOfSize(int keySizeInBytes) {
		if (keySizeInBytes <= 0)
			throw new ArgumentOutOfRangeException("keySizeInBytes");
		else
			return GenerateRandomBytes(keySizeInBytes);
	}
	/// <summary>
	/// The length is BlockSize, as read from the provider's BlockLength property.
	/// </summary>
	public byte[] GenerateKey() {
		return GenerateRandomBytes(BlockSize);
	}
	public void ValidateKeySize(int keySize) {
		if (!IsValidKeySize(keySize))
			throw new CryptographicException(string.Format(KeyLengthErrorFormat, AlgorithmName.Algorithm, keySize));
	}
	/// <summary>
	/// BinarySearch returns a non-negative index only on an exact hit; with a table of 128 to 256
	/// in steps of 64, 192 is valid and 160 is not.
	/// </summary>
	public bool IsValidKeySize(int keySize) {
		return sortedKeySizes.BinarySearch(keySize) > -1;
	}
	/// <summary>
	/// Throws ArgumentOutOfRangeException if the provider reported no key sizes.
	/// </summary>
	public int GetMinKeySize() {
		return sortedKeySizes[0];
	}
	public byte[] GenerateIV(int size) {
		return GenerateRandomBytes(size);
	}
	public byte[] GenerateRandomBytes(int count) {
		return CryptoHelper.GetRandomBytes(count);
	}
	internal static CipherAlgorithmInfo CreateInternal(CngAlgorithm algName, CipherMode mode) {
		return LookupAlgorithm(algName, mode.ToString());
	}
	internal static CipherAlgorithmInfo LookupAlgorithm(CngAlgorithm algName, string chainMode) {
		if (algName == null)
			throw new ArgumentNullException("algName");
		// Checked before the dictionary because the static constructor leaves algorithms null when
		// CNG is missing.
		if (!CryptoHelper.IsCngAvailable)
			return null;
		string a = GetRegistryKey(algName, chainMode);
		CipherAlgorithmInfo d;
		algorithms.TryGetValue(a, out d);
		return d;
	}
	internal AlgorithmProvider CreateHandle() {
		AlgorithmProvider cryptAlg = new AlgorithmProvider(AlgorithmName);
		// The mode name is passed as UTF-16 bytes and the status goes to CheckStatus; the handle
		// is returned open, so callers own it, as InitializeBlockSize and QueryKeySizes show by
		// disposing theirs.
		byte[] b = System.Text.Encoding.Unicode.GetBytes(chainMode);
		uint uiStatus = BCryptNative.SetProperty((BCryptNative.AlgorithmHandle)cryptAlg, "ChainingMode", b, b.Length, 0);
		BCryptNative.CheckStatus(uiStatus);
		return cryptAlg;
	}
	static string GetRegistryKey(CngAlgorithm algName, string chainMode) {
		string a = algName.Algorithm + chainMode;
		return a;
	}
	void InitializeBlockSize() {
		using (AlgorithmProvider h = CreateHandle())
			blockSize = BCryptHelper.GetIntProperty("BlockLength", (BCryptNative.AlgorithmHandle)h);
		// One entry whose minimum and maximum are the block size with a skip of 0, so enumerating
		// it yields just that single value.
		LegalKeySizes = new KeySizes[] { new KeySizes(blockSize, blockSize, 0) };
	}
	void InitializeKeySizes() {
		KeySizeTable = QueryKeySizes();
		// A table entry of (128, 256, 64) expands to 128, 192, 256; sorting keeps the list ordered
		// even when several entries overlap or arrive out of order.
		sortedKeySizes = KeySizeTable.EnumerateAllLegalSizes().ToList();
		sortedKeySizes.Sort();
	}
	KeySizes[] QueryKeySizes() {
		AlgorithmProvider b = CreateHandle();
		KeySizes[] a;
		try {
			a = BCryptHelper.GetKeySizes(b);
		}
		finally {
			b?.Dispose();
		}
		return a;
	}
	static ISymmetricAlgorithm CreateCbc(CipherAlgorithmInfo info) {
		return new CbcSymmetricAlgorithm(info);
	}
	static ISymmetricAlgorithm CreateEcb(CipherAlgorithmInfo info) {
		return new EcbSymmetricAlgorithm(info);
	}
	static ISymmetricAlgorithm CreateGcm(CipherAlgorithmInfo info) {
		return new GcmSymmetricAlgorithm(info);
	}
}
