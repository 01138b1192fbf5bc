/*
 * One AES-GCM message at a time: SetIV and SetAuthData (in either order) before the message,
 * TransformFinalBlock for its whole text; an encryptor then hands out the tag, a decryptor checks
 * the tag given beforehand by SetAuthTag and throws on a mismatch.
 */
using System;

namespace Rebex.Security.Cryptography
{
	internal interface IGcmTransform : IDisposable
	{
		void SetIV(byte[] iv);
		void SetAuthData(byte[] data);
		int TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
	}

	internal interface IGcmEncryptor : IGcmTransform
	{
		int CopyAuthTagTo(byte[] buffer, int offset);
	}

	internal interface IGcmDecryptor : IGcmTransform
	{
		void SetAuthTag(byte[] buffer, int offset, int count);
	}
}
