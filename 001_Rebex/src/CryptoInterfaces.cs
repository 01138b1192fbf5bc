/*
 * Contracts for the cryptographic steps of the handshake: key exchange, running transcript hashes,
 * key derivation, PRF computation, key scheduling, and signing and MAC operations. A key exchange
 * for a named group produces an IKeyDerivation that turns input bytes into Secrets. A hash context
 * yields MessagesHash digests, and these feed the scheduler, the signature verifier and the MAC
 * verifier.
 */
using System;
using Rebex.Security.Cryptography;

internal interface IKeyExchange : IDisposable
{
    /// <summary>
    /// Check IsSupported for the group first, because ComputeSecret takes the group without
    /// reporting whether it can serve it.
    /// </summary>
    IKeyDerivation ComputeSecret(NamedGroup group, AsymmetricKeyAlgorithm algorithm);
    bool IsSupported(NamedGroup group);
}

internal interface IHashContext : IDisposable
{
    MessagesHash Digest { get; }
    HashingAlgorithmId Algorithm { get; }
    NonNegativeValue State { get; }
    /// <summary>
    /// Update returns a MessagesHash, so callers can take a digest at each step.
    /// </summary>
    MessagesHash Update(ByteSegment<byte> data);
    MessagesHash EmptyDigest { get; }
    /// <summary>
    /// Clone lets a caller take a digest of the transcript so far while the original context goes
    /// on taking data.
    /// </summary>
    IHashContext Clone();
}

internal interface IHashProvider2 : IDisposable
{
    IHashContext CreateHash(CipherSuite2 cipherSuite);
    IHashContext CreateHash(HashingAlgorithmId algorithmId);
    bool IsAvailable(CipherSuite2 cipherSuite);
    HashingAlgorithm GetAlgorithm(HashingAlgorithmId algorithmId);
    HashingAlgorithmId GetAlgorithmId(CipherSuite2 cipherSuite);
}

internal interface IKeyDerivation : IDisposable
{
    Secret DeriveKey(ByteSegment<byte> input, KeyDerivationParameters parameters);
}

internal interface IPrivateKeyProvider : IDisposable
{
    AsymmetricKeyHolder GetKey(NamedGroup group);
}

internal interface IRandomSource : IDisposable
{
    ByteSegment<byte> GenerateBytes(int count);
}

internal interface IPrfProvider : IDisposable
{
    Secret ComputePrf(KeyDerivationRequest request);
    Secret ComputeVerifyData(KeyDerivationRequest request);
    PseudoRandomKey ComputeMasterSecret(KeyDerivationInput input);
}

internal interface IKeyScheduler : IDisposable
{
    /// <summary>
    /// Each method takes and returns a CipherSuiteDescriptor, so the schedule moves forward by
    /// passing each result to the next call.
    /// </summary>
    CipherSuiteDescriptor Schedule(VerificationMode mode, Ikm ikm, IHashContext hash);
    CipherSuiteDescriptor CreateFinishedSchedule(CipherSuiteDescriptor schedule, IHashContext hash);
    CipherSuiteDescriptor DeriveMasterSchedule(CipherSuiteDescriptor schedule, IHashContext hash);
    CipherSuiteDescriptor CreateHandshakeSchedule(CipherSuiteDescriptor schedule, IHashContext hash, Maybe<AsymmetricKeyHolder> key, Nullable<NamedGroup> group, CipherSuite2 cipherSuite);
    CipherSuiteDescriptor DropHandshakeSecrets(CipherSuiteDescriptor schedule);
    CipherSuiteDescriptor CreateFinalSchedule(CipherSuiteDescriptor schedule);
}

internal interface ISignatureVerifier : IDisposable
{
    /// <summary>
    /// Verify and Sign take the same secret, hash and algorithm arguments; VerifyMac and ComputeMac
    /// below follow the same pattern.
    /// </summary>
    bool Verify(Secret secret, MessagesHash hash, ByteSegment<byte> signature, HashingAlgorithmId algorithmId);
    ByteSegment<byte> Sign(Secret secret, MessagesHash hash, HashingAlgorithmId algorithmId);
}

internal interface IMacVerifier : IDisposable
{
    bool VerifyMac(Secret secret, MessagesHash hash, ByteSegment<byte> mac, HashingAlgorithmId algorithmId);
    ByteSegment<byte> ComputeMac(Secret secret, MessagesHash hash, HashingAlgorithmId algorithmId);
}

internal interface ISignatureCreator : IDisposable
{
    PskBinder CreateSignature(Secret secret, ByteSegment<byte> data, HashingAlgorithmId algorithmId);
}
