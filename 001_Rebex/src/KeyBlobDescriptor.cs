/*
 * Describes how keys of one algorithm and size are exported to and imported from BCrypt blobs: the
 * blob id for each direction and an optional key-format codec. The ECC, RSA, DSA and plain blob-id
 * factories all go through one concurrent cache, keyed by the concatenated ids, bit size and curve
 * name, so equal requests share one instance. Resolve turns an RSA or DSA name into a size through
 * KeySize.FromName and then calls the matching factory. Import ids fall back to the export ids
 * unless they are set when the descriptor is created.
 */
using System;
using System.Collections.Concurrent;
using System.Text;

/// <summary>
/// Describes algorithm key capabilities.
/// </summary>
internal class KeyBlobDescriptor
{

    /// <summary>
    /// Process-wide cache of descriptors, keyed by the string from BuildCacheKey. This class only
    /// adds to it.
    /// </summary>
    private static readonly ConcurrentDictionary<string, KeyBlobDescriptor> loadedAlgorithms;
    private static readonly LookupChain<KeyBlobDescriptor> descriptions;
    [CanBeNull]
    private string importBCryptPrivateKeyBlobId;
    [CanBeNull]
    private string importBCryptPublicKeyBlobId;
    private KeySize keySize;
    private string exportBCryptPublicKeyBlobId;
    private string exportBCryptPrivateKeyBlobId;
    private IKeyCodec keyGeneratorFactory;

    /// <summary>
    /// Initializes the <see cref="KeyBlobDescriptor"/> type.
    /// </summary>
    [PublicAPI]
    static KeyBlobDescriptor()
    {
        loadedAlgorithms = new ConcurrentDictionary<string, KeyBlobDescriptor>();

        // Each entry tests the name and yields a parser, or null if the name does not match. RSA
        // names go to ParseRsa and DSA names go to ParseDsa.
        descriptions =
            ProviderFactory.CreateProvider<KeyBlobDescriptor>(
                new Func<string, Func<string, KeyBlobDescriptor>>[]
                {
                    name => AlgorithmNamePredicates.IsRsaName(name) ? new Func<string, KeyBlobDescriptor>(ParseRsa) : null,
                    name => AlgorithmNamePredicates.IsDsaName(name) ? new Func<string, KeyBlobDescriptor>(ParseDsa) : null,
                });
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyBlobDescriptor"/> type.
    /// </summary>
    private KeyBlobDescriptor(
        KeySize keySize,
        string privateBlobId,
        string publicBlobId,
        IKeyCodec keyFormat)
    {
        // A null size throws. Null blob ids are stored as empty strings, while a null keyFormat is
        // kept and makes HasKeyFormat false.
        if (keySize == null)
            throw new ArgumentNullException(nameof(keySize));

        this.KeySize = keySize;
        this.ExportPublicBlobId = publicBlobId ?? string.Empty;
        this.ExportPrivateBlobId = privateBlobId ?? string.Empty;

        this.KeyFormat = keyFormat;
    }

    /// <summary>
    /// Gets key size.
    /// </summary>
    [NotNull]
    [PublicAPI]
    public KeySize KeySize
    {
        get { return this.keySize; }
        private set { this.keySize = value; }
    }

    /// <summary>
    /// Gets export public key blob id.
    /// </summary>
    [NotNull]
    [PublicAPI]
    public string ExportPublicBlobId
    {
        get { return this.exportBCryptPublicKeyBlobId; }
        private set { this.exportBCryptPublicKeyBlobId = value; }
    }

    /// <summary>
    /// Gets export private key blob id.
    /// </summary>
    [NotNull]
    [PublicAPI]
    public string ExportPrivateBlobId
    {
        get { return this.exportBCryptPrivateKeyBlobId; }
        private set { this.exportBCryptPrivateKeyBlobId = value; }
    }

    /// <summary>
    /// Gets import private key blob id.
    /// </summary>
    [NotNull]
    [PublicAPI]
    public string ImportPrivateBlobId
    {
        // Only GetOrCreateWithImportIds sets import ids. Otherwise the export id is returned, so
        // ECC, DSA and plain blob-id descriptors use one blob per key kind in both directions.
        get { return this.importBCryptPrivateKeyBlobId ?? this.ExportPrivateBlobId; }
        private set { this.importBCryptPrivateKeyBlobId = value; }
    }

    /// <summary>
    /// Gets import public key blob id.
    /// </summary>
    [NotNull]
    [PublicAPI]
    public string ImportPublicBlobId
    {
        get { return this.importBCryptPublicKeyBlobId ?? this.ExportPublicBlobId; }
        private set { this.importBCryptPublicKeyBlobId = value; }
    }

    /// <summary>
    /// Gets the codec for the key format.
    /// </summary>
    [PublicAPI]
    public IKeyCodec KeyFormat
    {
        get { return this.keyGeneratorFactory; }
        private set { this.keyGeneratorFactory = value; }
    }

    /// <summary>
    /// Gets value indicating whether this algorithm has a key format codec.
    /// </summary>
    [PublicAPI]
    public bool HasKeyFormat
    {
        get
        {
            return !ReferenceEquals(this.KeyFormat, null);
        }
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // The import ids are reported after the fallback to the export ids has been applied.
        return string.Format(
            "KeySize: {0}, ExportBCryptPublicKeyBlobId: {1}, ExportBCryptPrivateKeyBlobId: {2}, ImportBCryptPrivateKeyBlobId: {3}, ImportBCryptPublicKeyBlobId: {4}",
            this.KeySize,
            this.ExportPublicBlobId,
            this.ExportPrivateBlobId,
            this.ImportPrivateBlobId,
            this.ImportPublicBlobId);
    }

    /// <summary>
    /// A new converter is built on every call but is kept only if this call adds the cache entry.
    /// The curve name keeps descriptors for different curves of the same size apart.
    /// </summary>
    public static KeyBlobDescriptor CreateEccKey(CngKeyDescriptor descriptor, KeySize keySize)
    {
        return GetOrCreate(
            "ECCPRIVATEBLOB",
            "ECCPUBLICBLOB",
            keySize,
            new AsymmetricKeyConverter(descriptor, keySize),
            descriptor.Name);
    }

    public static KeyBlobDescriptor CreateRsaKey(KeySize keySize)
    {
        // RSA exports the full private blob but imports the plain private blob. The public blob is
        // the same in both directions.
        return GetOrCreateWithImportIds(
            "RSAFULLPRIVATEBLOB",
            "RSAPUBLICBLOB",
            "RSAPRIVATEBLOB",
            "RSAPUBLICBLOB",
            keySize,
            KeyCodecs.RsaCodec);
    }

    public static KeyBlobDescriptor CreateDsaKey(KeySize keySize)
    {
        // The comparison is by bits: sizes up to 1024 get DsaCodec, and for example 2048 gets
        // EcdsaCodec. The null curve name is left out of the cache key.
        var algKeyGenFactory = keySize <= KeySize.KeySize1024 ? KeyCodecs.DsaCodec : KeyCodecs.EcdsaCodec;
        return GetOrCreate(
            "DSAPRIVATEBLOB",
            "DSAPUBLICBLOB",
            keySize,
            algKeyGenFactory,
            null);
    }

    public static KeyBlobDescriptor CreateFromBlobNames(KeySize keySize, string privateBlobId, string publicBlobId)
    {
        return CreateFromBlobNamesWithFormat(keySize, privateBlobId, publicBlobId, null);
    }

    /// <summary>
    /// keyFormat is not part of the cache key. A later call with the same ids and size therefore
    /// returns the descriptor cached first, along with that descriptor's codec.
    /// </summary>
    public static KeyBlobDescriptor CreateFromBlobNamesWithFormat(KeySize keySize, string privateBlobId, string publicBlobId, IKeyCodec keyFormat)
    {
        return GetOrCreate(
            privateBlobId,
            publicBlobId,
            keySize,
            keyFormat,
            null);
    }

    /// <summary>
    /// Gets algorithm description by name.
    /// </summary>
    [CanBeNull]
    [PublicAPI]
    public static KeyBlobDescriptor Resolve(string name)
    {
        // rhck picks a function for this name, and that function is then called with the same
        // name. A name whose size suffix does not parse leads ParseRsa or ParseDsa to return null.
        return descriptions.rhck(name)(name);
    }

    /// <summary>
    /// Parses "RsaXYZ" strings.
    /// </summary>
    [CanBeNull]
    private static KeyBlobDescriptor ParseRsa(string name)
    {
        // If the suffix is not a valid RSA size, for example one that is not a multiple of 64, the
        // size is null and no descriptor is created or cached.
        var keySize = KeySize.FromName(name);
        return keySize != null ? CreateRsaKey(keySize) : null;
    }

    /// <summary>
    /// Parses "DsaXYZ" strings.
    /// </summary>
    [CanBeNull]
    private static KeyBlobDescriptor ParseDsa(string name)
    {
        var keySize = KeySize.FromName(name);
        return keySize != null ? CreateDsaKey(keySize) : null;
    }

    private static KeyBlobDescriptor GetOrCreate(
        string privateBlobId,
        string publicBlobId,
        KeySize keySize,
        IKeyCodec keyFormat,
        string curveName)
    {
        var key = BuildCacheKey(
            privateBlobId,
            publicBlobId,
            keySize.SizeInBits,
            curveName);

        KeyBlobDescriptor algorithm;
        // TryGetValue avoids building a descriptor on a cache hit. On a race, GetOrAdd returns
        // whichever instance was stored first, so every caller shares it.
        if (loadedAlgorithms.TryGetValue(key, out algorithm))
            return algorithm;

        algorithm = new KeyBlobDescriptor(keySize, privateBlobId, publicBlobId, keyFormat);
        return loadedAlgorithms.GetOrAdd(key, algorithm);
    }

    /// <summary>
    /// Stores algorithms loaded up to this point in the <see cref="loadedAlgorithms"/> dictionary.
    /// </summary>
    private static KeyBlobDescriptor GetOrCreateWithImportIds(
        string privateBlobId,
        string publicBlobId,
        string importPrivateBlobId,
        string importPublicBlobId,
        KeySize keySize,
        IKeyCodec keyFormat)
    {
        // The import ids follow the export ids in public-then-private order. For RSA 2048 the key
        // is "RSAFULLPRIVATEBLOBRSAPUBLICBLOBRSAPUBLICBLOBRSAPRIVATEBLOB2048".
        var key = BuildCacheKey(
            privateBlobId,
            publicBlobId,
            importPublicBlobId,
            importPrivateBlobId,
            keySize.SizeInBits);

        KeyBlobDescriptor algorithm;
        if (loadedAlgorithms.TryGetValue(key, out algorithm))
            return algorithm;

        // The import ids are set in the initializer before GetOrAdd, so the instance is complete
        // before it enters the shared cache.
        algorithm = new KeyBlobDescriptor(keySize, privateBlobId, publicBlobId, keyFormat)
        {
            ImportPrivateBlobId = importPrivateBlobId,
            ImportPublicBlobId = importPublicBlobId,
        };
        return loadedAlgorithms.GetOrAdd(key, algorithm);
    }

    /// <summary>
    /// Returns key for the <see cref="loadedAlgorithms"/> dictionary.
    /// </summary>
    private static string BuildCacheKey(params object[] parts)
    {
        // Null parts are skipped and the rest are appended without separators. For example,
        // ("DSAPRIVATEBLOB", "DSAPUBLICBLOB", 1024, null) gives "DSAPRIVATEBLOBDSAPUBLICBLOB1024".
        var keyBuilder = new StringBuilder();
        foreach (var part in parts)
        {
            if (null != part)
                keyBuilder.Append(part);
        }

        return keyBuilder.ToString();
    }
}
