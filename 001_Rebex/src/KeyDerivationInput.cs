/*
 * Read-only holder for the inputs read by KeyDerivationService.ComputeMasterSecret: the secret,
 * Info, output length and hash algorithm. Values are set once in the constructor with no checks.
 * That method later switches the Hash object to HMAC mode and keys it in place.
 */
using Rebex.Security.Cryptography;

internal class KeyDerivationInput {
    private PreBaseSecret secret;
    private Ikm info;
    private NonNegativeValue length;
    private HashingAlgorithm hash;

    public KeyDerivationInput(PreBaseSecret secret, Ikm info, NonNegativeValue length, HashingAlgorithm hash) {
        Secret = secret;
        Info = info;
        Length = length;
        Hash = hash;
    }

    public PreBaseSecret Secret {
        get {
            return secret;
        }
        private set {
            secret = value;
        }
    }

    public Ikm Info {
        get {
            return info;
        }
        private set {
            info = value;
        }
    }

    public NonNegativeValue Length {
        get {
            return length;
        }
        private set {
            length = value;
        }
    }

    public HashingAlgorithm Hash {
        get {
            return hash;
        }
        private set {
            hash = value;
        }
    }
}
