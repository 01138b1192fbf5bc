/// <summary>
/// Creates asymmetric keys for a BCrypt algorithm.
/// </summary>
internal class AsymmetricKeyAdapter : IKeyFactory
{
    /// <summary>
    /// The resolved algorithm definition. Each key method calls CreateAlgorithm on it and returns
    /// that algorithm object as the key.
    /// </summary>
    private readonly SshAlgorithm algorithm;

    /// <summary>
    /// Initializes a new instance of the <see cref="AsymmetricKeyAdapter"/> type.
    /// </summary>
    private AsymmetricKeyAdapter([NotNull] SshAlgorithm algorithm)
    {
        this.algorithm = algorithm;
    }

    /// <summary>
    /// Constructs the <see cref="AsymmetricKeyAdapter"/> object.
    /// </summary>
    [CanBeNull]
    [PublicAPI]
    public static IKeyFactory Create([NotNull] string algorithmName)
    {
        // Both checks must pass: the name must be supported and SshAlgorithm.Lookup must find a
        // definition. Either failure returns null instead of throwing.
        if (!AsymmetricAlgorithmBase.IsSupportedAlgorithm(algorithmName))
            return null;

        var definition = SshAlgorithm.Lookup(algorithmName);
        return definition == null ? null : new AsymmetricKeyAdapter(definition);
    }

    /// <summary>
    /// The private and public import paths differ only in the import call. Each returns the
    /// algorithm object itself as the key.
    /// </summary>
    IAsymmetricKey IKeyFactory.CreateKeyFromPrivate(Rebex.Security.Cryptography.Pkcs.PrivateKeyInfo privateKeyInfo)
    {
        var parameters = this.algorithm.CreateAlgorithm();
        parameters.ImportPrivateKeyInfo(privateKeyInfo);
        return parameters;
    }

    IAsymmetricKey IKeyFactory.CreateKeyFromPublic(Rebex.Security.Cryptography.Pkcs.PublicKeyInfo publicKeyInfo)
    {
        var parameters = this.algorithm.CreateAlgorithm();
        parameters.ImportPublicKey(publicKeyInfo);
        return parameters;
    }

    /// <summary>
    /// The result of GetPublicKey is discarded, and the new algorithm object is returned as the
    /// key.
    /// </summary>
    IAsymmetricKey IKeyFactory.CreateKey()
    {
        var parameters = this.algorithm.CreateAlgorithm();
        parameters.GetPublicKey();
        return parameters;
    }
}
