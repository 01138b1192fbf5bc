/*
 * Performs AES-GCM with the BCrypt crypt function inherited from BlockTransformBase, keeping an
 * AesGcmNativeInfo that carries the IV, tag and additional data into each native call.
 * TransformBlock runs through a one-block chaining buffer. TransformFinalBlock completes the
 * native operation, stores the tag for an encryptor and marks the transform finalized. On the next
 * transform call after finalizing, the old native info is disposed and a new one is built, so the
 * object can be reused for another message. The setters and tag readers throw until a final block
 * has been processed.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using Rebex.Security.Cryptography;

[SecuritySafeCritical]
internal class GcmTransform : BlockTransformBase, IGcmEncryptor, IGcmDecryptor, IGcmTransform, ICryptoTransform, IDisposable
{
	private const string NotCompletedMessage = "Crypto transformation is not completed.";

	private const string UnexpectedTagSizeMessage = "Unexpected size of the AuthTag.";

	private readonly int tagSize;

	private byte[] authData;

	private AesGcmNativeInfo nativeInfo;

	private byte[] authTag;

	private readonly int maxTagSize;

	private byte[] chainingBuffer;

	/// <summary>
	/// Set by TransformFinalBlock even when it throws. It allows the setters and tag reads, and
	/// tells EnsureNativeInfo to rebuild the native state.
	/// </summary>
	private bool finalized;

	public int MaxTagSize
	{
		get
		{
			ThrowIfDisposed();
			return maxTagSize;
		}
	}

	public byte[] AuthTag
	{
		get
		{
			ThrowIfDisposed();
			EnsureCompleted();
			return authTag;
		}
		private set
		{
			authTag = value;
		}
	}

	public byte[] AuthData
	{
		get
		{
			ThrowIfDisposed();
			return authData;
		}
		private set
		{
			authData = value;
		}
	}

	public virtual void SetAuthTag(byte[] buffer, int offset, int count)
	{
		ThrowIfDisposed();
		EnsureCompleted();
		ArgumentValidation.ValidateBufferSegment(buffer, offset, count);
		byte[] tag = ByteArrayHelper.CopySegment(buffer, offset, count);
		// A tag is accepted only if its length is from 1 to MaxTagSize; with a MaxTagSize of 16, a
		// 12-byte tag passes and a 17-byte tag throws.
		if (!IsValidTag(tag))
		{
			throw new ArgumentException("Unexpected size of the AuthTag.", "buffer");
		}
		AuthTag = tag;
	}

	public virtual void SetIV(byte[] rgbIV)
	{
		ThrowIfDisposed();
		EnsureCompleted();
		if (rgbIV == null)
		{
			throw new ArgumentNullException("rgbIV");
		}
		// The new IV reaches the native layer only when EnsureNativeInfo rebuilds the native info
		// on the next transform call.
		InitializationVector = rgbIV;
	}

	public virtual void SetAuthData(byte[] data)
	{
		ThrowIfDisposed();
		EnsureCompleted();
		AuthData = data;
	}

	public virtual int TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		ThrowIfDisposed();
		if (outputBuffer == null)
		{
			throw new ArgumentNullException("outputBuffer");
		}
		ArgumentValidation.ValidateInputSegment(inputBuffer, "inputBuffer", inputOffset, "inputOffset", inputCount, "inputCount");
		ArgumentValidation.ValidateBufferSegment(outputBuffer, outputOffset, outputBuffer.Length - outputOffset);
		try
		{
			// This runs first so that a finalized transform gets fresh native info before
			// CompleteOperation is applied to it.
			EnsureNativeInfo();
			nativeInfo.CompleteOperation();
			int result = Transform(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			StoreAuthTag();
			return result;
		}
		finally
		{
			// Marking finalized in a finally block means that even a failed final call leads to a
			// rebuild of the native state next time.
			MarkFinalized();
		}
	}

	public virtual int CopyAuthTagTo(byte[] buffer, int offset)
	{
		ThrowIfDisposed();
		EnsureCompleted();
		if (buffer == null)
		{
			throw new ArgumentNullException("buffer");
		}
		if (offset < 0)
		{
			throw new ArgumentOutOfRangeException("offset");
		}
		int num = buffer.Length - offset;
		// Copies as many tag bytes as fit between offset and the end of the buffer, up to tagSize;
		// a 20-byte buffer with offset 8 has room for 12.
		int num2 = Math.Min(num, tagSize);
		Array.Copy(AuthTag, 0, buffer, offset, num2);
		return num2;
	}

	protected override int TransformBlockCore(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		// The chaining buffer is allocated once with InputBlockSize bytes. The final-block path
		// never creates it, so without an earlier TransformBlock the native call receives null
		// with length 0.
		EnsureChainingBuffer();
		return Transform(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
	}

	protected override byte[] TransformFinalBlockCore(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		// The output array has the same length as the input, and the byte count returned by the
		// native call is not used to trim it.
		byte[] array = new byte[inputCount];
		TransformFinalBlock(inputBuffer, inputOffset, inputCount, array, 0);
		return array;
	}

	protected bool IsFinalized()
	{
		return finalized;
	}

	protected void MarkFinalized()
	{
		finalized = true;
	}

	protected void ClearFinalized()
	{
		finalized = false;
	}

	protected bool CanProcess()
	{
		return !finalized;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && nativeInfo != null)
		{
			nativeInfo.Dispose();
		}
		// The native GCM state is disposed before the base releases the key handle and the
		// provider.
		base.Dispose(disposing);
	}

	private int Transform(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
	{
		// When input and output overlap in the same array, the result lands in the scratch buffer
		// and is copied back to output below.
		Tuple<byte[], int> tuple = PrepareOutputBuffer(input, inputOffset, inputCount, output, outputOffset);
		byte[] item = tuple.Item1;
		int item2 = tuple.Item2;
		BufferHandle inputHandle = new BufferHandle(input, inputOffset, inputCount);
		BufferHandle outputHandle = new BufferHandle(item, item2);
		try
		{
			int result = Crypt(ref inputHandle, ref outputHandle);
			if (!object.ReferenceEquals(item, output))
			{
				item.CopyTo(output, outputOffset);
			}
			return result;
		}
		finally
		{
			// Both buffer handles are freed even when Crypt throws.
			inputHandle.Free();
			outputHandle.Free();
		}
	}

	private void StoreAuthTag()
	{
		// Only an encryptor reads the computed tag back; a decryptor keeps the tag it was given
		// through SetAuthTag.
		if (!IsDecryptor())
		{
			AuthTag = nativeInfo.CopyOutBytes();
		}
	}

	private int Crypt(ref BufferHandle input, ref BufferHandle output)
	{
		EnsureNativeInfo();
		int resultLength;
		// The native info is cast to the cipher state handle, and the chaining buffer is passed
		// with length 0 when it is null.
		uint status = CryptFunction(KeyHandle, input.GetPointer(), input.Length, (BCryptNative.CipherStateHandle)nativeInfo, chainingBuffer, GetChainingBufferLength(), output.GetPointer(), output.Length, out resultLength, 0u);
		BCryptNative.CheckStatus(status);
		return resultLength;
	}

	private int GetChainingBufferLength()
	{
		if (chainingBuffer != null)
		{
			return chainingBuffer.Length;
		}
		return 0;
	}

	private void EnsureChainingBuffer()
	{
		if (chainingBuffer == null)
		{
			chainingBuffer = CreateChainingBuffer();
		}
	}

	private byte[] NormalizeAuthTag(byte[] tag)
	{
		if (IsDecryptor() || IsValidTag(tag))
		{
			return tag;
		}
		return new byte[tagSize];
	}

	private bool IsValidTag(byte[] tag)
	{
		if (tag != null)
		{
			return IsValidTagLength(tag.Length);
		}
		return false;
	}

	private bool IsValidTagLength(int length)
	{
		if (length > 0)
		{
			return length <= MaxTagSize;
		}
		return false;
	}

	private byte[] CreateChainingBuffer()
	{
		return new byte[InputBlockSize];
	}

	private void EnsureNativeInfo()
	{
		// After a finished message, the old native state is disposed and the flag is cleared, so
		// the new native info picks up the current IV, tag and additional data.
		if (IsFinalized())
		{
			if (nativeInfo != null)
			{
				nativeInfo.Dispose();
			}
			nativeInfo = null;
			ClearFinalized();
		}
		if (nativeInfo == null)
		{
			nativeInfo = new AesGcmNativeInfo(InitializationVector, authTag, MaxTagSize, AuthData);
		}
	}

	private void EnsureCompleted()
	{
		// Throws while a message is still in progress or before any final block has run, because
		// finalized starts out false.
		if (CanProcess())
		{
			throw new InvalidOperationException("Crypto transformation is not completed.");
		}
	}
}
