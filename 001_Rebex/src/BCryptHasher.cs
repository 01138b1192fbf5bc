/*
 * Computes a one-shot digest through CNG for the algorithm given to the constructor. Each
 * ComputeHash call opens its own provider and allocates the hash object memory that the provider
 * reports. It then hashes the whole input, asks the hash for its digest length and finishes into a
 * buffer of that size. No native state is kept between calls, so Dispose has nothing to release.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using CipherStateHandle = BCryptNative.CipherStateHandle;
using HashHandle = BCryptNative.HashHandle;

[SecuritySafeCritical]
internal class BCryptHasher : IDisposable
{
    private readonly CngAlgorithm algorithm;

    public BCryptHasher(CngAlgorithm alg)
    {
        if (alg == null)
            throw new ArgumentNullException(nameof(alg));

        algorithm = alg;
    }

    public void Dispose()
    {
    }

    public byte[] ComputeHash(byte[] inputData)
    {
        if (inputData == null)
            throw new ArgumentNullException(nameof(inputData));

        using (var provider = new AlgorithmProvider(algorithm))
        {
            var objectLength = BCryptHelper.GetIntProperty(BCryptNative.ObjectLengthProperty, provider);

            // The hash object buffer is sized from the provider's ObjectLength property and must
            // outlive the hash handle, which is why the hash handle's using block is nested inside
            // this one.
            using (var hashObject = new CipherStateHandle(Marshal.AllocHGlobal(objectLength)))
            {
                var createStatus = BCryptNative.CreateHash(provider, out var hash, hashObject, objectLength, null, 0, 0);
                BCryptNative.ThrowOnError(createStatus);

                using (HashHandle hashHandle = hash)
                {
                    var hashStatus = BCryptNative.HashData(hash, inputData, inputData.Length, 0);
                    BCryptNative.ThrowOnError(hashStatus);

                    var lengthBuffer = new byte[4];
                    var resultLength = 0;

                    var propertyStatus = BCryptNative.GetProperty(hash, "HashDigestLength", lengthBuffer, lengthBuffer.Length, ref resultLength, 0);
                    BCryptNative.ThrowOnError(propertyStatus);

                    // The property is read as a four-byte integer, for example 32 for SHA-256, and
                    // the digest array gets exactly that length.
                    var digestLength = BitConverter.ToInt32(lengthBuffer, 0);
                    var digest = new byte[digestLength];

                    var finishStatus = BCryptNative.FinishHash(hash, digest, digestLength, 0);
                    BCryptNative.ThrowOnError(finishStatus);

                    var result = digest;

                    return result;
                }
            }
        }
    }
}
