/*
 * Fixes the chaining mode to ECB, using AES by default, and always passes a null IV to the
 * transform because ECB does not chain blocks.
 */
using System.Security.Cryptography;
using Rebex.Security.Cryptography.Cng;

internal class EcbSymmetricAlgorithm : CngSymmetricAlgorithm
{
	internal EcbSymmetricAlgorithm()
		: base(CngAlgorithm.Aes, CipherMode.ECB)
	{
	}

	internal EcbSymmetricAlgorithm(CipherAlgorithmInfo algorithmDescriptor)
		: base(algorithmDescriptor)
	{
	}

	internal override ICryptoTransform CreateTransform(AuthState state, byte[] key, byte[] iv)
	{
		return base.CreateTransform(state, key, null);
	}
}
