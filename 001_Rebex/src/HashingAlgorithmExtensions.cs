/*
 * Hash sizes of the TLS 1.3 key schedule, taken from a hash algorithm or its identifier.
 */
using System;
using Rebex.Security.Cryptography;

internal static class HashingAlgorithmExtensions
{
	/// <summary>
	/// Gets the hash size, in bytes, of the algorithm.
	/// </summary>
	public static NonNegativeValue GetHashInfo(HashingAlgorithm algorithm)
	{
		if (algorithm == null)
			throw new ArgumentNullException("algorithm");
		return HashingAlgorithmIdExtensions.ToHashInfo(algorithm.Algorithm);
	}
}

internal static class HashingAlgorithmIdExtensions
{
	/// <summary>
	/// Gets the hash size, in bytes, of the algorithm.
	/// </summary>
	public static NonNegativeValue ToHashInfo(HashingAlgorithmId algorithmId)
	{
		int? size = HashingAlgorithm.GetHashSize(algorithmId);
		if (size == null)
			throw new ArgumentOutOfRangeException("algorithmId");
		return new NonNegativeValue(size.Value);
	}

	/// <summary>
	/// Gets a zero-filled buffer as long as the algorithm's hash (a placeholder binder).
	/// </summary>
	public static ByteSegment<byte> GetCachedHashBuffer(HashingAlgorithmId algorithmId)
	{
		return (ByteSegment<byte>)new byte[ToHashInfo(algorithmId)];
	}
}
