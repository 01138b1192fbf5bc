/*
 * Keeps a process-wide registry of SSH key-exchange and public-key algorithm entries and answers
 * name lookups against it. When CryptoHelper.hlnf is set, the static constructor first wires an
 * RSA/DSA resolver chain. InitializeAlgorithms then fills a fixed table of ECDH, ECDSA, RSA and
 * DSA entries, pairs each ECDH curve with its ECDSA curve, and records which entries belong to the
 * shared signature, ECDH and RSA lists. Lookup combines a direct table read with that chain, which
 * can create and store further RSA or DSA entries. Each instance builds its working algorithm
 * object through the factory it was given.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using Rebex.Security.Cryptography;

internal class SshAlgorithm
{
    /// <summary>
    /// Name-keyed table of stored instances, filled by init_algorithm_table. The resolvers extend
    /// it through GetOrAdd, so each name keeps a single instance.
    /// </summary>
    private static ConcurrentDictionary<string, SshAlgorithm> algorithms;
    /// <summary>
    /// Two-way ECDH/ECDSA pairing built by init_ecdh_map. SshAlgorithm does not override Equals or
    /// GetHashCode, so keys match by reference and only the exact instances stored in algorithms
    /// are found.
    /// </summary>
    private static ConcurrentDictionary<SshAlgorithm, SshAlgorithm> counterparts;
    private readonly Func<SshAlgorithm, AsymmetricAlgorithmBase> algorithmFactory;
    /// <summary>
    /// These three predicates test membership in the shared static lists. They are set up in the
    /// constructor and invoked on each read of the matching property.
    /// </summary>
    private readonly Func<bool> ecdhSupported;
    private readonly Func<bool> signatureSupported;
    private readonly Func<bool> rsaSupported;
    /// <summary>
    /// Optional. When null, IsFipsExcluded reports false for this entry.
    /// </summary>
    private readonly Func<bool> fipsExcluded;
    /// <summary>
    /// Holds the signature, ECDH and RSA lists keyed by CacheSlot. It is recreated at the start of
    /// InitializeAlgorithms.
    /// </summary>
    private static ConcurrentDictionary<CacheSlot, SyncList<SshAlgorithm>> cacheSlots;
    private static Func<string, SshAlgorithm> lookup;
    /// <summary>
    /// Fallback used by the lookup delegate for names handled by the RSA and DSA resolvers.
    /// </summary>
    private static LookupChain<SshAlgorithm> lookupChain;

    static SshAlgorithm()
    {
        // When hlnf is false, none of the static state is set. Lookup and FromTraits return null,
        // and IsFipsExcluded returns false, without reading it.
        if (!CryptoHelper.hlnf)
        {
            return;
        }

        // init_resolvers must come first because the lookup delegate built inside
        // InitializeAlgorithms refers to lookupChain.
        init_resolvers();
        InitializeAlgorithms();
    }

    /// <summary>
    /// Rejects null for the descriptor, key details and factory. Only the FIPS delegate may be
    /// omitted.
    /// </summary>
    public SshAlgorithm(CngKeyDescriptor complexName, KeyBlobDescriptor keyInfo, Func<SshAlgorithm, AsymmetricAlgorithmBase> algFactory, Func<bool> fipsExcluded = null)
    {
        if (complexName == null)
        {
            throw new ArgumentNullException("complexName");
        }

        if (keyInfo == null)
        {
            throw new ArgumentNullException("keyInfo");
        }

        if (algFactory == null)
        {
            throw new ArgumentNullException("algFactory");
        }

        ComplexName = complexName;
        KeyDetails = keyInfo;
        this.algorithmFactory = algFactory;

        // Each predicate captures this and checks the static list, so the answer comes from list
        // contents rather than from any field of the instance. Each is then passed through
        // AsyncHelper.Memoize.
        signatureSupported = () => SignatureAlgorithms.Contains(this);
        signatureSupported = AsyncHelper.Memoize(signatureSupported);

        ecdhSupported = () => EcdhAlgorithms.Contains(this);
        ecdhSupported = AsyncHelper.Memoize(ecdhSupported);

        rsaSupported = () => RsaAlgorithms.Contains(this);
        rsaSupported = AsyncHelper.Memoize(rsaSupported);
        this.fipsExcluded = fipsExcluded;
    }

    public bool IsSignatureSupported
    {
        get
        {
            return signatureSupported.Invoke();
        }
    }

    public bool IsEcdhSupported
    {
        get
        {
            return ecdhSupported.Invoke();
        }
    }

    public bool IsRsaSupported
    {
        get
        {
            return rsaSupported.Invoke();
        }
    }

    /// <summary>
    /// Example: a brainpool entry reports true while UseFipsAlgorithmsOnly is set. A NIST entry,
    /// built without a delegate, always reports false.
    /// </summary>
    public bool IsFipsExcluded
    {
        get
        {
            if (CryptoHelper.hlnf)
            {
                return this.fipsExcluded != null && this.fipsExcluded.Invoke();
            }

            return false;
        }
    }

    public CngKeyDescriptor ComplexName { get; private set; }

    public KeyBlobDescriptor KeyDetails { get; private set; }

    public CngAlgorithm BCryptName
    {
        get
        {
            return ComplexName.Algorithm;
        }
    }

    public AsymmetricKeyAlgorithmId KeyAlgorithmId
    {
        get
        {
            return ComplexName.AsymmetricAlgorithm;
        }
    }

    /// <summary>
    /// GetOrAdd creates each list the first time its slot is read. The lists therefore need
    /// cacheSlots to exist but no other setup.
    /// </summary>
    private static SyncList<SshAlgorithm> EcdhAlgorithms
    {
        get
        {
            return cacheSlots.GetOrAdd(CacheSlot.Ecdh, slot => new SyncList<SshAlgorithm>());
        }
    }

    private static SyncList<SshAlgorithm> SignatureAlgorithms
    {
        get
        {
            return cacheSlots.GetOrAdd(CacheSlot.Signature, slot => new SyncList<SshAlgorithm>());
        }
    }

    private static SyncList<SshAlgorithm> RsaAlgorithms
    {
        get
        {
            return cacheSlots.GetOrAdd(CacheSlot.Rsa, slot => new SyncList<SshAlgorithm>());
        }
    }

    /// <summary>
    /// A null name is rejected even when hlnf is false. Example: "rsa" + KeySize2048.SizeInBits is
    /// a table key. Another name accepted by AlgorithmNamePredicates.IsRsaName can reach the RSA
    /// resolver instead.
    /// </summary>
    public static SshAlgorithm Lookup(string complexName)
    {
        if (complexName == null)
        {
            throw new ArgumentNullException("complexName");
        }

        if (!CryptoHelper.hlnf)
        {
            return null;
        }

        return lookup(complexName);
    }

    /// <summary>
    /// Traits with neither a curve nor a size are rejected. The rest are turned into a name that
    /// uses the same forms as the table keys.
    /// </summary>
    public static SshAlgorithm FromTraits(KeyAlgorithmInfo traits)
    {
        if (traits == null)
        {
            throw new ArgumentNullException("bCryptAlgorithmTraits");
        }

        if (traits.HasNeitherCurveNorSize())
        {
            throw new ArgumentException("bCryptAlgorithmTraits");
        }

        if (!CryptoHelper.hlnf)
        {
            return null;
        }

        string name = format_bcrypt_algorithm_name(traits);
        return Lookup(name);
    }

    /// <summary>
    /// Returns the paired entry from counterparts: an ECDH entry yields its ECDSA curve and an
    /// ECDSA entry yields its ECDH curve. RSA, DSA and any instance not stored in the table yield
    /// null.
    /// </summary>
    public virtual SshAlgorithm GetSigningAlgorithm()
    {
        return get_original_descriptor(this);
    }

    /// <summary>
    /// Passes this instance to the factory chosen at construction. For table entries, ECDH uses
    /// EcdhFactory, ECDSA uses EcdsaFactory, and RSA and DSA use their own factories.
    /// </summary>
    public virtual AsymmetricAlgorithmBase CreateAlgorithm()
    {
        return this.algorithmFactory.Invoke(this);
    }

    /// <summary>
    /// Order matters here. cacheSlots must exist before any list is touched, and lookup must be set
    /// before Lookup is called. init_algorithm_table must fill algorithms before the later steps,
    /// which call Lookup for table names. Dictionary rejects a null key, so init_ecdh_map throws if
    /// one of its names cannot be found.
    /// </summary>
    public static void InitializeAlgorithms()
    {
        cacheSlots = new ConcurrentDictionary<CacheSlot, SyncList<SshAlgorithm>>();
        Func<string, SshAlgorithm> func = get_next_lookup();

        lookup = func;
        lookup = AsyncHelper.Memoize<SshAlgorithm, string>(lookup);
        init_algorithm_table();
        init_ecdh_map();
        init_ecdh_algs();
        init_standard_pubkeyalgs();
        init_rsa_algs();
    }

    public override string ToString()
    {
        return string.Format("KeyInfo: {0}, BCryptAlgorithmName: {1}", this.KeyDetails, this.BCryptName);
    }

    /// <summary>
    /// Example: with a curve, an AlgorithmId printing as ECDsa and curve nistp256 give
    /// ecdsa-sha2-nistp256. Without a curve, an id printing as RSA with 2048 bits gives rsa2048,
    /// matching the RSA table keys.
    /// </summary>
    private static string format_bcrypt_algorithm_name(KeyAlgorithmInfo traits)
    {
        if (traits.HasCurve)
        {
            return traits.AlgorithmId.ToString().ToLower() + "-" + "sha2" + "-" + traits.Curve;
        }

        return string.Concat(traits.AlgorithmId.ToString().ToLowerInvariant(), traits.KeySizeInBits);
    }

    private static void init_resolvers()
    {
        SignatureLookupState x;

        // Shared resolve step. It fetches key details for the name, returns null when there are
        // none, builds a candidate and publishes it with GetOrAdd. Only the caller whose candidate
        // was stored registers it in the lists. Two racing lookups of one name therefore add one
        // instance to the lists, and both return the stored instance.
        Func<Func<string, KeyBlobDescriptor>, Func<string, KeyBlobDescriptor, SshAlgorithm>, Func<SshAlgorithm, SshAlgorithm>, string, SshAlgorithm> func1 = (resolveKey, create, register, name) =>
        {
            KeyBlobDescriptor keyInfo = resolveKey(name);

            if (keyInfo == null)
            {
                return null;
            }

            SshAlgorithm created = create(name, keyInfo);
            SshAlgorithm stored = algorithms.GetOrAdd(name, created);

            if (object.ReferenceEquals(stored, created))
            {
                register(created);
            }

            return stored;
        };

        // func2 adds an entry to the signature list and func3 adds it to the RSA list. The RSA
        // resolver receives both through AsyncHelper.sque, while the DSA resolver receives only
        // func2.
        Func<SshAlgorithm, SshAlgorithm> func2 = algorithm => { SignatureAlgorithms.Add(algorithm); return algorithm; };
        Func<SshAlgorithm, SshAlgorithm> func3 = algorithm => { RsaAlgorithms.Add(algorithm); return algorithm; };
        x = new SignatureLookupState();

        Func<Func<string, KeyBlobDescriptor, SshAlgorithm>, Func<SshAlgorithm, SshAlgorithm>, string, SshAlgorithm> funk
            = AsyncHelper.squi(func1, new Func<string, KeyBlobDescriptor>(KeyBlobDescriptor.Resolve));

        // Resolved RSA entries all share a generic rsa descriptor and RsaFactory. The key size is
        // carried only by the KeyBlobDescriptor resolved for the name.
        x.RsaResolver = AsyncHelper.squg(AsyncHelper.squh(funk, (string name, KeyBlobDescriptor keyInfo) =>
        {
            return new SshAlgorithm(new CngKeyDescriptor("rsa", ConstantTag.Zero, CngAlgorithm.Rsa, AsymmetricKeyAlgorithmId.RSA), keyInfo, AlgorithmFactories.RsaFactory);
        }), AsyncHelper.sque(func2, func3));

        x.DsaResolver = AsyncHelper.squg(AsyncHelper.squh(funk, (string name, KeyBlobDescriptor keyInfo) =>
        {
            return new SshAlgorithm(new CngKeyDescriptor("dsa", ConstantTag.Zero, CngAlgorithm.Dsa, AsymmetricKeyAlgorithmId.DSA), keyInfo, AlgorithmFactories.DsaFactory);
        }), func2);

        // Each link returns null for names outside its own family, and otherwise returns its
        // resolver.
        lookupChain = new LookupChain<SshAlgorithm>(new Func<string, Func<string, SshAlgorithm>>[]
        {
            x.ResolveRsa,
            x.ResolveDsa
        });
    }

    private static Func<string, SshAlgorithm> get_next_lookup()
    {
        // Reads algorithms at call time, so it works even though algorithms is assigned after this
        // delegate is built.
        Func<string, SshAlgorithm> direct = (string name) =>
        {
            SshAlgorithm found;
            algorithms.TryGetValue(name, out found);
            return found;
        };

        // The second delegate asks lookupChain for a resolver matching the name and invokes it
        // with that same name.
        return AsyncHelper.squa<string, SshAlgorithm>(direct, new Func<string, SshAlgorithm>[]
        {
            (string name) => lookupChain.rhck(name).Invoke(name)
        });
    }

    /// <summary>
    /// Adds the six fixed RSA sizes, 512 through 16384 bits. RSA entries created later by the
    /// resolver join this list through func3.
    /// </summary>
    private static void init_rsa_algs()
    {
        RsaAlgorithms.AddRange(new SshAlgorithm[]
        {
            Lookup("rsa" + KeySize.KeySize512.SizeInBits),
            Lookup("rsa" + KeySize.KeySize1024.SizeInBits),
            Lookup("rsa" + KeySize.KeySize2048.SizeInBits),
            Lookup("rsa" + KeySize.KeySize4096.SizeInBits),
            Lookup("rsa" + KeySize.KeySize8192.SizeInBits),
            Lookup("rsa" + KeySize.KeySize16384.SizeInBits)
        });
    }

    private static SshAlgorithm get_original_descriptor(SshAlgorithm originalDescriptor)
    {
        if (originalDescriptor == null)
        {
            throw new ArgumentNullException("originalDescriptor");
        }

        SshAlgorithm counterpart;
        // TryGetValue leaves counterpart null when the instance has no pair.
        counterparts.TryGetValue(originalDescriptor, out counterpart);
        return counterpart;
    }

    private static void init_standard_pubkeyalgs()
    {
        // Holds the seven ECDSA curves plus the fixed RSA and DSA sizes. ECDH entries are not
        // included, so their IsSignatureSupported is false.
        SignatureAlgorithms.AddRange(new SshAlgorithm[]
        {
            Lookup("ecdsa-sha2-nistp256"),
            Lookup("ecdsa-sha2-nistp384"),
            Lookup("ecdsa-sha2-nistp521"),
            Lookup("ecdsa-sha2-brainpoolp256r1"),
            Lookup("ecdsa-sha2-brainpoolp384r1"),
            Lookup("ecdsa-sha2-brainpoolp512r1"),
            Lookup("ecdsa-sha2-secp256k1"),
            Lookup("rsa" + KeySize.KeySize512.SizeInBits),
            Lookup("rsa" + KeySize.KeySize1024.SizeInBits),
            Lookup("rsa" + KeySize.KeySize2048.SizeInBits),
            Lookup("rsa" + KeySize.KeySize4096.SizeInBits),
            Lookup("rsa" + KeySize.KeySize8192.SizeInBits),
            Lookup("rsa" + KeySize.KeySize16384.SizeInBits),
            Lookup("dsa" + KeySize.KeySize512.SizeInBits),
            Lookup("dsa" + KeySize.KeySize1024.SizeInBits)
        });
    }

    private static void init_ecdh_algs()
    {
        // The seven ECDH curves, which only this list holds.
        EcdhAlgorithms.AddRange(new SshAlgorithm[]
        {
            Lookup("ecdh-sha2-nistp256"),
            Lookup("ecdh-sha2-nistp384"),
            Lookup("ecdh-sha2-nistp521"),
            Lookup("ecdh-sha2-brainpoolp256r1"),
            Lookup("ecdh-sha2-brainpoolp384r1"),
            Lookup("ecdh-sha2-brainpoolp512r1"),
            Lookup("ecdh-sha2-secp256k1")
        });
    }

    private static void init_ecdh_map()
    {
        // Starts with the seven ECDH-to-ECDSA pairs, matched by curve.
        var map = new ConcurrentDictionary<SshAlgorithm, SshAlgorithm>(new Dictionary<SshAlgorithm, SshAlgorithm>()
        {
            {
                Lookup("ecdh-sha2-nistp256"), Lookup("ecdsa-sha2-nistp256")
            },
            {
                Lookup("ecdh-sha2-nistp384"), Lookup("ecdsa-sha2-nistp384")
            },
            {
                Lookup("ecdh-sha2-nistp521"), Lookup("ecdsa-sha2-nistp521")
            },
            {
                Lookup("ecdh-sha2-brainpoolp256r1"), Lookup("ecdsa-sha2-brainpoolp256r1")
            },
            {
                Lookup("ecdh-sha2-brainpoolp384r1"), Lookup("ecdsa-sha2-brainpoolp384r1")
            },
            {
                Lookup("ecdh-sha2-brainpoolp512r1"), Lookup("ecdsa-sha2-brainpoolp512r1")
            },
            {
                Lookup("ecdh-sha2-secp256k1"), Lookup("ecdsa-sha2-secp256k1")
            }
        });

        // The reversed pairs are collected before any are added, so the loop sees only the seven
        // original pairs. After adding them the map is two-way with fourteen entries.
        var reversed = new List<KeyValuePair<SshAlgorithm, SshAlgorithm>>();

        foreach (var pair in map)
        {
            reversed.Add(new KeyValuePair<SshAlgorithm, SshAlgorithm>(pair.Value, pair.Key));
        }

        // The explicit ICollection Add throws on a duplicate key. That cannot occur here because
        // every ECDH and ECDSA instance is distinct.
        reversed.ForEach(pair => ((ICollection<KeyValuePair<SshAlgorithm, SshAlgorithm>>)map).Add(pair));
        counterparts = map;
    }

    private static void init_algorithm_table()
    {
        // ConstantTag values are grouped: NIST ECDH uses Tag2, NIST ECDSA uses Tag1, brainpool and
        // secp256k1 ECDH use Tag8, their ECDSA entries use Tag7, and RSA and DSA use Zero.
        CngKeyDescriptor ecdhNistP256 = new CngKeyDescriptor("ecdh-sha2-nistp256", ConstantTag.Tag2, CngAlgorithm.EcdhP256, AsymmetricKeyAlgorithmId.ECDH);
        CngKeyDescriptor ecdhNistP384 = new CngKeyDescriptor("ecdh-sha2-nistp384", ConstantTag.Tag2, CngAlgorithm.EcdhP384, AsymmetricKeyAlgorithmId.ECDH);
        CngKeyDescriptor ecdhNistP521 = new CngKeyDescriptor("ecdh-sha2-nistp521", ConstantTag.Tag2, CngAlgorithm.EcdhP521, AsymmetricKeyAlgorithmId.ECDH);
        CngKeyDescriptor ecdsaNistP256 = new CngKeyDescriptor("ecdsa-sha2-nistp256", ConstantTag.Tag1, CngAlgorithm.EcdsaP256, AsymmetricKeyAlgorithmId.ECDsa);
        CngKeyDescriptor ecdsaNistP384 = new CngKeyDescriptor("ecdsa-sha2-nistp384", ConstantTag.Tag1, CngAlgorithm.EcdsaP384, AsymmetricKeyAlgorithmId.ECDsa);
        CngKeyDescriptor ecdsaNistP521 = new CngKeyDescriptor("ecdsa-sha2-nistp521", ConstantTag.Tag1, CngAlgorithm.EcdsaP521, AsymmetricKeyAlgorithmId.ECDsa);
        CngKeyDescriptor ecdhBrainpool256 = new CngKeyDescriptor("ecdh-sha2-brainpoolp256r1", ConstantTag.Tag8, CngAlgorithm.EcdhBrainpoolP256r1, AsymmetricKeyAlgorithmId.ECDH);
        CngKeyDescriptor ecdhBrainpool384 = new CngKeyDescriptor("ecdh-sha2-brainpoolp384r1", ConstantTag.Tag8, CngAlgorithm.EcdhBrainpoolP384r1, AsymmetricKeyAlgorithmId.ECDH);
        CngKeyDescriptor ecdhBrainpool512 = new CngKeyDescriptor("ecdh-sha2-brainpoolp512r1", ConstantTag.Tag8, CngAlgorithm.EcdhBrainpoolP512r1, AsymmetricKeyAlgorithmId.ECDH);
        CngKeyDescriptor ecdsaBrainpool256 = new CngKeyDescriptor("ecdsa-sha2-brainpoolp256r1", ConstantTag.Tag7, CngAlgorithm.EcdsaBrainpoolP256r1, AsymmetricKeyAlgorithmId.ECDsa);
        CngKeyDescriptor ecdsaBrainpool384 = new CngKeyDescriptor("ecdsa-sha2-brainpoolp384r1", ConstantTag.Tag7, CngAlgorithm.EcdsaBrainpoolP384r1, AsymmetricKeyAlgorithmId.ECDsa);
        CngKeyDescriptor ecdsaBrainpool512 = new CngKeyDescriptor("ecdsa-sha2-brainpoolp512r1", ConstantTag.Tag7, CngAlgorithm.EcdsaBrainpoolP512r1, AsymmetricKeyAlgorithmId.ECDsa);
        CngKeyDescriptor ecdhSecp256k1 = new CngKeyDescriptor("ecdh-sha2-secp256k1", ConstantTag.Tag8, CngAlgorithm.EcdhSecP256k1, AsymmetricKeyAlgorithmId.ECDH);
        CngKeyDescriptor ecdsaSecp256k1 = new CngKeyDescriptor("ecdsa-sha2-secp256k1", ConstantTag.Tag7, CngAlgorithm.EcdsaSecP256k1, AsymmetricKeyAlgorithmId.ECDsa);

        // Only the brainpool and secp256k1 entries are given check_fips_exclusion. RSA and DSA
        // keys are the base name plus the bit count, for example rsa1024, while their descriptors
        // carry only rsa or dsa.
        var table = new Dictionary<string, SshAlgorithm>()
        {
            {
                "ecdh-sha2-nistp256", new SshAlgorithm(ecdhNistP256, KeyBlobDescriptor.CreateEccKey(ecdhNistP256, KeySize.KeySize256), AlgorithmFactories.EcdhFactory)
            },
            {
                "ecdh-sha2-nistp384", new SshAlgorithm(ecdhNistP384, KeyBlobDescriptor.CreateEccKey(ecdhNistP384, KeySize.KeySize384), AlgorithmFactories.EcdhFactory)
            },
            {
                "ecdh-sha2-nistp521", new SshAlgorithm(ecdhNistP521, KeyBlobDescriptor.CreateEccKey(ecdhNistP521, KeySize.KeySize521), AlgorithmFactories.EcdhFactory)
            },
            {
                "ecdsa-sha2-nistp256", new SshAlgorithm(ecdsaNistP256, KeyBlobDescriptor.CreateEccKey(ecdsaNistP256, KeySize.KeySize256), AlgorithmFactories.EcdsaFactory)
            },
            {
                "ecdsa-sha2-nistp384", new SshAlgorithm(ecdsaNistP384, KeyBlobDescriptor.CreateEccKey(ecdsaNistP384, KeySize.KeySize384), AlgorithmFactories.EcdsaFactory)
            },
            {
                "ecdsa-sha2-nistp521", new SshAlgorithm(ecdsaNistP521, KeyBlobDescriptor.CreateEccKey(ecdsaNistP521, KeySize.KeySize521), AlgorithmFactories.EcdsaFactory)
            },
            {
                "ecdh-sha2-brainpoolp256r1", new SshAlgorithm(ecdhBrainpool256, KeyBlobDescriptor.CreateEccKey(ecdhBrainpool256, KeySize.KeySize256), AlgorithmFactories.EcdhFactory, check_fips_exclusion)
            },
            {
                "ecdh-sha2-brainpoolp384r1", new SshAlgorithm(ecdhBrainpool384, KeyBlobDescriptor.CreateEccKey(ecdhBrainpool384, KeySize.KeySize384), AlgorithmFactories.EcdhFactory, check_fips_exclusion)
            },
            {
                "ecdh-sha2-brainpoolp512r1", new SshAlgorithm(ecdhBrainpool512, KeyBlobDescriptor.CreateEccKey(ecdhBrainpool512, KeySize.KeySize512), AlgorithmFactories.EcdhFactory, check_fips_exclusion)
            },
            {
                "ecdsa-sha2-brainpoolp256r1", new SshAlgorithm(ecdsaBrainpool256, KeyBlobDescriptor.CreateEccKey(ecdsaBrainpool256, KeySize.KeySize256), AlgorithmFactories.EcdsaFactory, check_fips_exclusion)
            },
            {
                "ecdsa-sha2-brainpoolp384r1", new SshAlgorithm(ecdsaBrainpool384, KeyBlobDescriptor.CreateEccKey(ecdsaBrainpool384, KeySize.KeySize384), AlgorithmFactories.EcdsaFactory, check_fips_exclusion)
            },
            {
                "ecdsa-sha2-brainpoolp512r1", new SshAlgorithm(ecdsaBrainpool512, KeyBlobDescriptor.CreateEccKey(ecdsaBrainpool512, KeySize.KeySize512), AlgorithmFactories.EcdsaFactory, check_fips_exclusion)
            },
            {
                "ecdh-sha2-secp256k1", new SshAlgorithm(ecdhSecp256k1, KeyBlobDescriptor.CreateEccKey(ecdhSecp256k1, KeySize.KeySize256), AlgorithmFactories.EcdhFactory, check_fips_exclusion)
            },
            {
                "ecdsa-sha2-secp256k1", new SshAlgorithm(ecdsaSecp256k1, KeyBlobDescriptor.CreateEccKey(ecdsaSecp256k1, KeySize.KeySize256), AlgorithmFactories.EcdsaFactory, check_fips_exclusion)
            },
            {
                "rsa" + KeySize.KeySize512.SizeInBits, new SshAlgorithm(new CngKeyDescriptor("rsa", ConstantTag.Zero, CngAlgorithm.Rsa, AsymmetricKeyAlgorithmId.RSA), KeyBlobDescriptor.CreateRsaKey(KeySize.KeySize512), AlgorithmFactories.RsaFactory)
            },
            {
                "rsa" + KeySize.KeySize1024.SizeInBits, new SshAlgorithm(new CngKeyDescriptor("rsa", ConstantTag.Zero, CngAlgorithm.Rsa, AsymmetricKeyAlgorithmId.RSA), KeyBlobDescriptor.CreateRsaKey(KeySize.KeySize1024), AlgorithmFactories.RsaFactory)
            },
            {
                "rsa" + KeySize.KeySize2048.SizeInBits, new SshAlgorithm(new CngKeyDescriptor("rsa", ConstantTag.Zero, CngAlgorithm.Rsa, AsymmetricKeyAlgorithmId.RSA), KeyBlobDescriptor.CreateRsaKey(KeySize.KeySize2048), AlgorithmFactories.RsaFactory)
            },
            {
                "rsa" + KeySize.KeySize4096.SizeInBits, new SshAlgorithm(new CngKeyDescriptor("rsa", ConstantTag.Zero, CngAlgorithm.Rsa, AsymmetricKeyAlgorithmId.RSA), KeyBlobDescriptor.CreateRsaKey(KeySize.KeySize4096), AlgorithmFactories.RsaFactory)
            },
            {
                "rsa" + KeySize.KeySize8192.SizeInBits, new SshAlgorithm(new CngKeyDescriptor("rsa", ConstantTag.Zero, CngAlgorithm.Rsa, AsymmetricKeyAlgorithmId.RSA), KeyBlobDescriptor.CreateRsaKey(KeySize.KeySize8192), AlgorithmFactories.RsaFactory)
            },
            {
                "rsa" + KeySize.KeySize16384.SizeInBits, new SshAlgorithm(new CngKeyDescriptor("rsa", ConstantTag.Zero, CngAlgorithm.Rsa, AsymmetricKeyAlgorithmId.RSA), KeyBlobDescriptor.CreateRsaKey(KeySize.KeySize16384), AlgorithmFactories.RsaFactory)
            },
            {
                "dsa" + KeySize.KeySize512.SizeInBits, new SshAlgorithm(new CngKeyDescriptor("dsa", ConstantTag.Zero, CngAlgorithm.Dsa, AsymmetricKeyAlgorithmId.DSA), KeyBlobDescriptor.CreateDsaKey(KeySize.KeySize512), AlgorithmFactories.DsaFactory)
            },
            {
                "dsa" + KeySize.KeySize1024.SizeInBits, new SshAlgorithm(new CngKeyDescriptor("dsa", ConstantTag.Zero, CngAlgorithm.Dsa, AsymmetricKeyAlgorithmId.DSA), KeyBlobDescriptor.CreateDsaKey(KeySize.KeySize1024), AlgorithmFactories.DsaFactory)
            }
        };

        // Copied into a ConcurrentDictionary so the resolvers can add entries from any thread.
        algorithms = new ConcurrentDictionary<string, SshAlgorithm>(table);
    }

    /// <summary>
    /// With UseFipsAlgorithmsOnly set, every entry using this check is excluded. Otherwise
    /// FipsPolicy.fgwr decides.
    /// </summary>
    private static bool check_fips_exclusion()
    {
        if (!CryptoHelper.UseFipsAlgorithmsOnly)
        {
            return FipsPolicy.fgwr();
        }

        return true;
    }

    /// <summary>
    /// Holds the two resolvers so the chain can reach them through instance methods. Both fields
    /// are assigned in init_resolvers before the chain is built.
    /// </summary>
    private sealed class SignatureLookupState
    {
        public Func<string, SshAlgorithm> RsaResolver;
        public Func<string, SshAlgorithm> DsaResolver;

        public Func<string, SshAlgorithm> ResolveRsa(string name)
        {
            if (!AlgorithmNamePredicates.IsRsaName.Invoke(name))
            {
                return null;
            }

            return RsaResolver;
        }

        public Func<string, SshAlgorithm> ResolveDsa(string name)
        {
            if (!AlgorithmNamePredicates.IsDsaName.Invoke(name))
            {
                return null;
            }

            return DsaResolver;
        }
    }

    /// <summary>
    /// Signature, Rsa and Ecdh select the three shared lists in cacheSlots.
    /// </summary>
    private enum CacheSlot
    {
        None = 0,
        Signature = 1,
        Rsa = 2,
        Ecdh = 3
    }
}
