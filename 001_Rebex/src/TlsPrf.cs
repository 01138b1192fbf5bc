/*
 * Computes a Finished verify value. It first derives a finished key from the secret, using the
 * FinishedSecret label, an empty context, and the hash output length. It then takes an HMAC of the
 * transcript hash with that key.
 */
using Rebex.Security.Cryptography;

internal static class TlsPrf
{
    public static ByteSegment<byte> ComputeHmac(IHashProvider2 hashProvider, IPrfProvider prf, Secret secret, MessagesHash messagesHash, HashingAlgorithmId hashId)
    {
        using (HashingAlgorithm algorithm = hashProvider.GetAlgorithm(hashId))
        {
            // The requested length is the hash size from ToHashInfo. The first algorithm instance
            // is used only for this derivation.
            Secret finishedKey = prf.ComputeVerifyData(new KeyDerivationRequest(secret, Tls13Constants.FinishedSecret, new HandshakeContext(TlsConstants.EmptyBytes), (int) HashingAlgorithmIdExtensions.ToHashInfo(hashId), algorithm));
            // A separate instance is keyed for HMAC, and both instances are disposed when the
            // method returns.
            using (HashingAlgorithm algorithm2 = hashProvider.GetAlgorithm(hashId))
            {
                algorithm2.KeyMode = HashingAlgorithmKeyMode.HMAC;
                algorithm2.SetKey(finishedKey.Bytes.ToArray());
                return algorithm2.ComputeHash(messagesHash.Hash.ToArray());
            }
        }
    }
}
