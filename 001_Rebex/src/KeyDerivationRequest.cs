/*
 * Carries the arguments for one KeyDerivationService call. The first constructor fills Info and
 * Length for label expansion in ComputeVerifyData and rejects a negative length. The second fills
 * OutputHash for ComputePrf and leaves Length at 0 and Info at its default. Fields are assigned
 * only in the constructors, so a request does not change after it is created.
 */
using System;
using Rebex.Security.Cryptography;
using Rebex.Utils;

internal class KeyDerivationRequest {
    public const int NoFlags = 0;
    [ReadOnlyField]
    private MessagesHash outputHash;
    [ReadOnlyField]
    private Secret key;
    [ReadOnlyField]
    private HkdfLabel salt;
    [ReadOnlyField]
    private HandshakeContext info;
    private int length;
    private HashingAlgorithm hashAlgorithm;

    public KeyDerivationRequest(Secret key, HkdfLabel salt, HandshakeContext info, int length, HashingAlgorithm hashAlgorithm) {
        // Zero is allowed; only negative lengths are refused, and this happens before any field is
        // set.
        if (length < 0) {
            throw new ArgumentOutOfRangeException("length");
        }
        this.key = key;
        this.salt = salt;
        this.info = info;
        Length = length;
        HashAlgorithm = hashAlgorithm;
    }

    /// <summary>
    /// There is no length check here, since this form carries no length.
    /// </summary>
    public KeyDerivationRequest(Secret key, HkdfLabel salt, MessagesHash outputHash, HashingAlgorithm hashAlgorithm) {
        this.key = key;
        this.salt = salt;
        this.outputHash = outputHash;
        HashAlgorithm = hashAlgorithm;
    }

    public Secret Key {
        get {
            return key;
        }
    }

    public HkdfLabel Salt {
        get {
            return salt;
        }
    }

    public HandshakeContext Info {
        get {
            return info;
        }
    }

    public int Length {
        get {
            return length;
        }
        private set {
            length = value;
        }
    }

    public HashingAlgorithm HashAlgorithm {
        get {
            return hashAlgorithm;
        }
        private set {
            hashAlgorithm = value;
        }
    }

    public MessagesHash OutputHash {
        get {
            return outputHash;
        }
    }
}
