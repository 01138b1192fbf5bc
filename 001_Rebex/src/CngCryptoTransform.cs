/*
 * Runs CNG block encryption or decryption through the base class's CryptFunction and KeyHandle.
 * Streaming blocks go into the caller's buffer, while the final block first asks the native call
 * for the output length, allocates an array of that size and then transforms into it.
 */
using System;
using System.Security;
using System.Security.Cryptography;

[SecuritySafeCritical]
internal class CngCryptoTransform : BlockTransformBase {
	public CngCryptoTransform(CngCipherState state)
	: base(state) {
	}
	protected override int TransformBlockCore(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
		return Transform(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
	}
	protected override byte[] TransformFinalBlockCore(byte[] inputBuffer, int inputOffset, int inputCount) {
		int outputBufferSize = GetOutputSize(inputBuffer, inputOffset, inputCount);
		byte[] output = new byte[outputBufferSize];
		Transform(inputBuffer, inputOffset, inputCount, output, 0);
		return output;
	}
	int GetOutputSize(byte[] input, int offset, int count) {
		BufferHandle c = new BufferHandle(input, offset, count);
		int size;
		try {
			// A zero output pointer and length make the call report only the needed byte count,
			// which sizes the final output array.
			uint uiStatus = CryptFunction(KeyHandle, c.Pin(), c.Length, new BCryptNative.CipherStateHandle(IntPtr.Zero), InitializationVector, GetIVLength(), IntPtr.Zero, 0, out size, 0);
			BCryptNative.CheckStatus(uiStatus);
		}
		finally {
			c.Free();
		}
		return size;
	}
	int Transform(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
		// When FipsPolicy.ShouldSkipTransform returns true for these buffers, nothing is written
		// and 0 bytes are reported.
		if (FipsPolicy.ShouldSkipTransform(input, output))
			return 0;
		// PrepareOutputBuffer may return an array other than output; the native call then writes
		// into it and the whole array is copied to output at outputOffset afterwards.
		Tuple<byte[], int> prepared = PrepareOutputBuffer(input, inputOffset, inputCount, output, outputOffset);
		var buffer = prepared.Item1;
		var bufferOffset = prepared.Item2;
		BufferHandle b = new BufferHandle(input, inputOffset, inputCount);
		BufferHandle d = new BufferHandle(buffer, bufferOffset);
		int count;
		try {
			// A zero cipher-state handle is passed, so InitializationVector is supplied anew on
			// every call.
			uint uiStatus = CryptFunction(KeyHandle, b.Pin(), b.Length, new BCryptNative.CipherStateHandle(IntPtr.Zero), InitializationVector, GetIVLength(), d.Pin(), d.Length, out count, 0);
			BCryptNative.CheckStatus(uiStatus);
			if (!object.ReferenceEquals(buffer, output))
				Array.Copy(buffer, 0, output, outputOffset, buffer.Length);
		}
		finally {
			// Both pins are released in finally, so a failing status still unpins the buffers.
			b.Free();
			d.Free();
		}
		return count;
	}
	int GetIVLength() {
		if (InitializationVector != null)
			return InitializationVector.Length;
		else
			return 0;
	}
}
