/*
 * Contracts for the record-layer ciphers, per cipher suite. A session source reports each suite's
 * parameters (key size, AEAD size, nonce and tag length) and the list of supported suites. Four
 * source variants build streams: two take an EncryptionKey and build encrypting streams, two take
 * a SigningKey and build decrypting ones. Each create method has an overload with AeadSettings and
 * one without. Streams share the ICipherStream operations and add either handshake calls (auth
 * tag, record counter, IV) or MAC calls (read the tag, set the nonce, complete).
 */
using System;

internal interface ISessionSource : IDisposable
{
    DhKeySize GetKeyLength(CipherSuite2 cipherSuite);
    bool HasEncryptor(CipherSuite2 cipherSuite);
    /// <summary>
    /// Gives the suite's AEAD size as a PositiveSize, so callers can assume it is above zero.
    /// </summary>
    PositiveSize GetAeadInfo(CipherSuite2 cipherSuite);
    NonceLength GetNonceLength(CipherSuite2 cipherSuite);
    TagLength GetTagLength(CipherSuite2 cipherSuite);
    /// <summary>
    /// Returns the whole set of suites this source can serve, as one segment.
    /// </summary>
    ByteSegment<CipherSuite2> GetSupportedCipherSuites();
}

internal interface IRsaSessionSource : ISessionSource, IDisposable
{
    /// <summary>
    /// The overload without AeadSettings builds the same kind of stream, so callers pick it only by
    /// whether they have settings to pass.
    /// </summary>
    IClientMacStream CreateEncryptor(CipherSuite2 cipherSuite, EncryptionKey key, AeadSettings settings);
    IClientMacStream CreateEncryptor(CipherSuite2 cipherSuite, EncryptionKey key);
}

internal interface IEcdsaSessionSource : ISessionSource, IDisposable
{
    /// <summary>
    /// Works like the encrypting source above, but is keyed by a SigningKey and returns a server
    /// MAC stream.
    /// </summary>
    IServerMacStream CreateDecryptor(CipherSuite2 cipherSuite, SigningKey key, AeadSettings settings);
    IServerMacStream CreateDecryptor(CipherSuite2 cipherSuite, SigningKey key);
}

internal interface ICbcSessionSource : ISessionSource, IDisposable
{
    IClientStream CreateEncryptorSession(CipherSuite2 cipherSuite, EncryptionKey key, AeadSettings settings);
    IClientStream CreateEncryptorSession(CipherSuite2 cipherSuite, EncryptionKey key);
}

internal interface IGcmSessionSource : ISessionSource, IDisposable
{
    IServerStream CreateDecryptorSession(CipherSuite2 cipherSuite, SigningKey key, AeadSettings settings);
    IServerStream CreateDecryptorSession(CipherSuite2 cipherSuite, SigningKey key);
}

internal interface ICipherStream : IDisposable
{
    TagLength Cipher { get; }
    void Initialize(AeadAdditionalData2 additionalData);
    ByteWriter Flush();
    /// <summary>
    /// Writes into the output segment the caller supplies and returns an int, while Decrypt returns
    /// its own segment.
    /// </summary>
    int Encrypt(ByteSegment<byte> input, ByteSegment<byte> output);
    ByteSegment<byte> Decrypt(ByteSegment<byte> input);
}

internal interface IHandshakeStream : ICipherStream, IDisposable
{
    void SetAuthTag(AeadAuthTag tag);
    void UpdateCounter(IRecordCounter counter);
}

internal interface IClientStream : IHandshakeStream, ICipherStream, IDisposable
{
    /// <summary>
    /// Client and server streams share the name SetIv but take different argument types
    /// (InitializationVector here, CipherKey on the server), so one cannot stand in for the other.
    /// </summary>
    void SetIv(InitializationVector iv);
}

internal interface IServerStream : IHandshakeStream, ICipherStream, IDisposable
{
    void SetIv(CipherKey key);
}

internal interface IMacStream : ICipherStream, IDisposable
{
    AeadAuthTag GetAuthTag();
    /// <summary>
    /// The nonce comes from an IRecordState, so the record state has to exist before the stream is
    /// used.
    /// </summary>
    void SetNonce(IRecordState state);
}

internal interface IClientMacStream : IMacStream, ICipherStream, IDisposable
{
    void Complete(InitializationVector iv);
}

internal interface IServerMacStream : IMacStream, ICipherStream, IDisposable
{
    void Complete(CipherKey key);
}
