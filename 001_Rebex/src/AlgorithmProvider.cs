/*
 * Opens a BCrypt algorithm provider handle for a CngAlgorithm and, when the algorithm carries a
 * curve, sets the curve name on that handle. An implicit conversion lets the object be passed
 * wherever BCryptNative expects the handle. Dispose releases the handle on the first call; later
 * calls do nothing.
 */
using System;
using System.Security;
using System.Text;
using Rebex.Security.Cryptography;

[SecuritySafeCritical]
internal sealed class AlgorithmProvider : IDisposable
{
	private readonly BCryptNative.AlgorithmHandle algorithmHandle;

	private readonly CngAlgorithm algorithm;

	private bool disposed;

	public AlgorithmProvider(CngAlgorithm algorithm)
		: this(algorithm, 0u)
	{
	}

	public AlgorithmProvider(CngAlgorithm algorithm, uint flags)
	{
		this.algorithm = algorithm;
		// The status goes through CheckStatus before SetCurve runs, so the curve is set only on a
		// handle that was opened.
		BCryptNative.CheckStatus(BCryptNative.OpenAlgorithmProvider(out algorithmHandle, algorithm.Name, null, flags));
		SetCurve();
		disposed = false;
	}

	public void Dispose()
	{
		if (!disposed)
		{
			ReleaseHandle(disposing: true);
			disposed = true;
		}
	}

	public static implicit operator BCryptNative.AlgorithmHandle(AlgorithmProvider algorithm)
	{
		return algorithm.algorithmHandle;
	}

	private void SetCurve()
	{
		if (algorithm.HasCurve())
		{
			// The curve name is encoded as UTF-16 with its terminator included, so the byte count
			// is twice the character count.
			byte[] bytes = Encoding.Unicode.GetBytes(algorithm.NullTerminatedCurve);
			BCryptNative.CheckStatus(BCryptNative.SetProperty(algorithmHandle, "ECCCurveName", bytes, bytes.Length, 0u));
		}
	}

	private void ReleaseHandle(bool disposing)
	{
		if (disposing)
		{
			algorithmHandle.Dispose();
		}
	}
}
