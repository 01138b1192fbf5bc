using System;
using System.Collections.Generic;

/// <summary>
/// Describes key size handled by an asymmetric BCrypt algorithm.
/// </summary>
internal class KeySize : IComparable<KeySize>, IComparable
{
    private const int Size256 = 256; // 0x100
    private const int Size384 = 384; // 0x180
    private const int Size512 = 512; // 0x200
    private const int Size521 = 521; // 0x209
    private const int Size1024 = 1024; // 0x400
    private const int Size2048 = 2048; // 0x800
    private const int Size4096 = 4096; // 0x1000
    private const int Size8192 = 8192; // 0x2000
    private const int Size16384 = 16384; // 0x4000
    private const string ObjectTypeMismatchMessage = "Object must be of type BCryptAsymmetricAlgorithmKeySize";

    /// <summary>
    /// 256bit key size.
    /// </summary>
    private static readonly KeySize keySize256 = new KeySize(Size256);

    /// <summary>
    /// 384bit key size.
    /// </summary>
    private static readonly KeySize keySize384 = new KeySize(Size384);

    /// <summary>
    /// 512bit key size.
    /// </summary>
    private static readonly KeySize keySize512 = new KeySize(Size512);

    /// <summary>
    /// 521bit key size (corner case for the P-521 curve).
    /// </summary>
    private static readonly KeySize keySize521 = new KeySize(Size521);

    /// <summary>
    /// 1024bit key size.
    /// </summary>
    private static readonly KeySize keySize1024 = new KeySize(Size1024);

    /// <summary>
    /// 2048bit key size.
    /// </summary>
    private static readonly KeySize keySize2048 = new KeySize(Size2048);

    /// <summary>
    /// 4096bit key size.
    /// </summary>
    private static readonly KeySize keySize4096 = new KeySize(Size4096);

    /// <summary>
    /// 8192bit key size.
    /// </summary>
    private static readonly KeySize keySize8192 = new KeySize(Size8192);

    /// <summary>
    /// 16384bit key size.
    /// </summary>
    private static readonly KeySize keySize16384 = new KeySize(Size16384);

    private static readonly LookupChain<KeySize> parsers;

    private int sizeInBits;
    private int sizeInBytes;

    /// <summary>
    /// Initializes the <see cref="KeySize"/> type.
    /// </summary>
    [PublicAPI]
    static KeySize()
    {
        Func<Func<string, Tuple<bool, int?>>, Func<string, string>, Func<int, bool>, string, KeySize> parse = Parse;
        var numberParser = AsyncHelper.Bind(parse, new Func<string, Tuple<bool, int?>>(ParseNumber));
        var rsaParser =
            AsyncHelper.Bind(
                AsyncHelper.Bind(numberParser, new Func<string, string>(StripRsaPrefix)),
                new Func<int, bool>(IsValidRsaSize));
        var dsaParser =
            AsyncHelper.Bind(
                AsyncHelper.Bind(numberParser, new Func<string, string>(StripDsaPrefix)),
                new Func<int, bool>(IsValidDsaSize));

        parsers =
            ProviderFactory.CreateProvider<KeySize>(
                new Func<string, Func<string, KeySize>>[]
                {
                    name => AlgorithmNamePredicates.IsRsaName(name) ? rsaParser : null,
                    name => AlgorithmNamePredicates.IsDsaName(name) ? dsaParser : null,
                });
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="KeySize"/> type.
    /// </summary>
    [PublicAPI]
    public KeySize(int sizeInBits)
    {
        if (sizeInBits < 0)
            throw new ArgumentOutOfRangeException(nameof(sizeInBits));

        this.SizeInBits = sizeInBits;
        this.SizeInBytes = (sizeInBits + 7) / 8;
    }

    /// <summary>
    /// Gets key size in bits.
    /// </summary>
    [PublicAPI]
    public int SizeInBits
    {
        get { return this.sizeInBits; }
        private set { this.sizeInBits = value; }
    }

    /// <summary>
    /// Gets key size in bytes.
    /// </summary>
    [PublicAPI]
    public int SizeInBytes
    {
        get { return this.sizeInBytes; }
        private set { this.sizeInBytes = value; }
    }

    /// <summary>
    /// Gets 256b key size description.
    /// </summary>
    public static KeySize KeySize256
    {
        get { return keySize256; }
    }

    /// <summary>
    /// Gets 384b key size description.
    /// </summary>
    public static KeySize KeySize384
    {
        get { return keySize384; }
    }

    /// <summary>
    /// Gets 512b key size description.
    /// </summary>
    public static KeySize KeySize512
    {
        get { return keySize512; }
    }

    /// <summary>
    /// Gets 521b key size description (corner case for the P-521 curve).
    /// </summary>
    public static KeySize KeySize521
    {
        get { return keySize521; }
    }

    /// <summary>
    /// Gets 1024b key size description.
    /// </summary>
    public static KeySize KeySize1024
    {
        get { return keySize1024; }
    }

    /// <summary>
    /// Gets 2048b key size description.
    /// </summary>
    public static KeySize KeySize2048
    {
        get { return keySize2048; }
    }

    /// <summary>
    /// Gets 4096b key size description.
    /// </summary>
    public static KeySize KeySize4096
    {
        get { return keySize4096; }
    }

    /// <summary>
    /// Gets 8192b key size description.
    /// </summary>
    public static KeySize KeySize8192
    {
        get { return keySize8192; }
    }

    /// <summary>
    /// Gets 16384b key size description.
    /// </summary>
    public static KeySize KeySize16384
    {
        get { return keySize16384; }
    }

    /// <summary>
    /// Parses strings of type: "RsaXYZ" or "DsaXYZ".
    /// </summary>
    [CanBeNull]
    public static KeySize FromName(string name)
    {
        return parsers.rhck(name)(name);
    }

    /// <inheritdoc />
    public int CompareTo(KeySize other)
    {
        if (ReferenceEquals(this, other))
            return 0;

        if (ReferenceEquals(null, other))
            return 1;

        return this.SizeInBits.CompareTo(other.SizeInBits);
    }

    /// <inheritdoc />
    public int CompareTo(object obj)
    {
        if (ReferenceEquals(null, obj))
            return 1;

        if (ReferenceEquals(this, obj))
            return 0;

        if (!(obj is KeySize))
            throw new ArgumentException(ObjectTypeMismatchMessage);

        return this.CompareTo((KeySize) obj);
    }

    /// <inheritdoc />
    public static bool operator <(KeySize left, KeySize right)
    {
        return Comparer<KeySize>.Default.Compare(left, right) < 0;
    }

    /// <inheritdoc />
    public static bool operator >(KeySize left, KeySize right)
    {
        return Comparer<KeySize>.Default.Compare(left, right) > 0;
    }

    /// <inheritdoc />
    public static bool operator <=(KeySize left, KeySize right)
    {
        return Comparer<KeySize>.Default.Compare(left, right) <= 0;
    }

    /// <inheritdoc />
    public static bool operator >=(KeySize left, KeySize right)
    {
        return Comparer<KeySize>.Default.Compare(left, right) >= 0;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return string.Format("Key SizeInBits: {0}, Key SizeInBytes: {1}", this.SizeInBits, this.SizeInBytes);
    }

    [CanBeNull]
    private static KeySize Parse(
        [NotNull] Func<string, Tuple<bool, int?>> numberParser,
        [NotNull] Func<string, string> suffixExtractor,
        [NotNull] Func<int, bool> sizeValidator,
        [NotNull] string name)
    {
        var suffix = suffixExtractor(name);

        var parseResult = numberParser(suffix);
        if (!parseResult.Item1 || !parseResult.Item2.HasValue)
            return null;

        var value = (int) parseResult.Item2;
        if (!sizeValidator(value))
            return null;

        return new KeySize(value);
    }

    [CanBeNull]
    private static string StripRsaPrefix([NotNull] string name)
    {
        return StripPrefix(name, "rsa");
    }

    [CanBeNull]
    private static string StripDsaPrefix([NotNull] string name)
    {
        return StripPrefix(name, "dsa");
    }

    [NotNull]
    private static string StripPrefix([NotNull] string name, [NotNull] string prefix)
    {
        return name.Substring(prefix.Length);
    }

    [NotNull]
    private static Tuple<bool, int?> ParseNumber([NotNull] string text)
    {
        int number;

        var parseResult = ArgumentValidation.yvxo(text, out number);
        var suffix = number != 0 ? (int?) number : default(int?);

        return Tuple.Create(parseResult, suffix);
    }

    private static bool IsValidDsaSize(int size)
    {
        return
            IsInRange(size, Size512, Size1024) &&
            IsMultipleOf64(size);
    }

    private static bool IsValidRsaSize(int size)
    {
        return
            IsInRange(size, Size512, Size16384) &&
            IsMultipleOf64(size);
    }

    private static bool IsInRange(int value, int minimum, int maximum)
    {
        return
            value >= minimum &&
            value <= maximum;
    }

    private static bool IsMultipleOf64(int value)
    {
        return value % 64 == 0;
    }
}
