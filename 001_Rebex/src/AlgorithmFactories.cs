/*
 * Maps CNG algorithm names to factory delegates that build an algorithm object for a given
 * SshAlgorithm. Each factory property is a separate entry point. SshAlgorithm passes these
 * properties to its constructor and calls the stored delegate from CreateAlgorithm.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal static class AlgorithmFactories
{
    private static readonly Dictionary<string, Func<SshAlgorithm, AsymmetricAlgorithmBase>> factoriesByName;

    static AlgorithmFactories()
    {
        // Keys are CngAlgorithm full names. All ECDH curves share EcdhFactory, all ECDSA curves
        // share EcdsaFactory, and RSA and DSA have one entry each.
        var supported = new Dictionary<string, Func<SshAlgorithm, AsymmetricAlgorithmBase>>
        {
            { CngAlgorithm.Dsa.FullName, DsaFactory },
            { CngAlgorithm.EcdhBrainpoolP256r1.FullName, EcdhFactory },
            { CngAlgorithm.EcdhBrainpoolP384r1.FullName, EcdhFactory },
            { CngAlgorithm.EcdhBrainpoolP512r1.FullName, EcdhFactory },
            { CngAlgorithm.EcdsaBrainpoolP256r1.FullName, EcdsaFactory },
            { CngAlgorithm.EcdsaBrainpoolP384r1.FullName, EcdsaFactory },
            { CngAlgorithm.EcdsaBrainpoolP512r1.FullName, EcdsaFactory },
            { CngAlgorithm.EcdhP256.FullName, EcdhFactory },
            { CngAlgorithm.EcdhP384.FullName, EcdhFactory },
            { CngAlgorithm.EcdhP521.FullName, EcdhFactory },
            { CngAlgorithm.EcdsaP256.FullName, EcdsaFactory },
            { CngAlgorithm.EcdsaP384.FullName, EcdsaFactory },
            { CngAlgorithm.EcdsaP521.FullName, EcdsaFactory },
            { CngAlgorithm.EcdhSecP256k1.FullName, EcdhFactory },
            { CngAlgorithm.Rsa.FullName, RsaFactory }
        };

        factoriesByName = supported;
    }

    /// <summary>
    /// Each get returns a new lambda, and each call of that lambda constructs a new object around
    /// the SshAlgorithm it is given. A caller holding the delegate therefore gets a distinct
    /// instance per call.
    /// </summary>
    public static Func<SshAlgorithm, AsymmetricAlgorithmBase> RsaFactory
    {
        get
        {
            return (SshAlgorithm algorithm) => new RsaAlgorithm(algorithm);
        }
    }

    public static Func<SshAlgorithm, AsymmetricAlgorithmBase> DsaFactory
    {
        get
        {
            return (SshAlgorithm algorithm) => new RsaSignatureAlgorithm(algorithm);
        }
    }

    public static Func<SshAlgorithm, AsymmetricAlgorithmBase> EcdsaFactory
    {
        get
        {
            return (SshAlgorithm algorithm) => new DsaSignatureAlgorithm(algorithm);
        }
    }

    public static Func<SshAlgorithm, AsymmetricAlgorithmBase> EcdhFactory
    {
        get
        {
            return (SshAlgorithm algorithm) => new KeyDerivationAlgorithm(algorithm);
        }
    }
}
