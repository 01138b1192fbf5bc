/*
 * Fixes the chaining mode to CBC, using AES by default or a descriptor supplied by the caller.
 */
using System.Security.Cryptography;
using Rebex.Security.Cryptography.Cng;

internal class CbcSymmetricAlgorithm : CngSymmetricAlgorithm
{
	internal CbcSymmetricAlgorithm()
		: base(CngAlgorithm.Aes, CipherMode.CBC)
	{
	}

	internal CbcSymmetricAlgorithm(CipherAlgorithmInfo algorithmDescriptor)
		: base(algorithmDescriptor)
	{
	}
}
