/*
 * Abstract base for ICryptoTransform implementations backed by a BCrypt key. It holds the
 * algorithm provider, the key handle, the native crypt function, the key bytes, the IV and the
 * direction, and every public member first checks that the object is not disposed. TransformBlock
 * and TransformFinalBlock validate their arguments and then hand off to the subclass Core methods.
 * PrepareOutputBuffer lets a subclass send output to a reusable scratch buffer when input and
 * output are the same array and their ranges overlap. Dispose releases the key handle and then the
 * provider, once.
 */
using System;
using System.Security;
using System.Security.Cryptography;

[SecuritySafeCritical]
internal abstract class BlockTransformBase : ICryptoTransform, IDisposable
{
	private readonly AlgorithmProvider algorithmProvider;

	private readonly BCryptNative.CryptFunction cryptFunction;

	private readonly byte[] keyData;

	private readonly int keyLength;

	/// <summary>
	/// AuthState.Authenticated marks a decryptor and AuthState.Authenticating an encryptor, as
	/// IsDecryptor and IsEncryptor read it.
	/// </summary>
	private readonly AuthState cipherDirection;

	private bool disposed;

	private int inputBlockSize;

	private byte[] initializationVector;

	private BCryptNative.KeyHandle keyHandle;

	private int outputBlockSize;

	/// <summary>
	/// Grows only when a larger size is requested and is reused across calls.
	/// </summary>
	private byte[] scratchBuffer;

	protected abstract int TransformBlockCore(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

	protected abstract byte[] TransformFinalBlockCore(byte[] inputBuffer, int inputOffset, int inputCount);

	public BCryptNative.CryptFunction CryptFunction
	{
		get
		{
			ThrowIfDisposed();
			return cryptFunction;
		}
	}

	public AlgorithmProvider AlgorithmProvider
	{
		get
		{
			ThrowIfDisposed();
			return algorithmProvider;
		}
	}

	public byte[] KeyData
	{
		get
		{
			ThrowIfDisposed();
			return keyData;
		}
	}

	public int KeyLength
	{
		get
		{
			ThrowIfDisposed();
			return keyLength;
		}
	}

	public byte[] InitializationVector
	{
		get
		{
			ThrowIfDisposed();
			return initializationVector;
		}
		set
		{
			ThrowIfDisposed();
			initializationVector = value;
		}
	}

	public BCryptNative.KeyHandle KeyHandle
	{
		get
		{
			ThrowIfDisposed();
			return keyHandle;
		}
	}

	public AuthState CipherDirection
	{
		get
		{
			ThrowIfDisposed();
			return cipherDirection;
		}
	}

	public int InputBlockSize
	{
		get
		{
			ThrowIfDisposed();
			return inputBlockSize;
		}
		private set
		{
			ThrowIfDisposed();
			inputBlockSize = value;
		}
	}

	public int OutputBlockSize
	{
		get
		{
			ThrowIfDisposed();
			return outputBlockSize;
		}
		private set
		{
			ThrowIfDisposed();
			outputBlockSize = value;
		}
	}

	public bool CanTransformMultipleBlocks
	{
		get
		{
			ThrowIfDisposed();
			return true;
		}
	}

	public bool CanReuseTransform
	{
		get
		{
			ThrowIfDisposed();
			return true;
		}
	}

	public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		ThrowIfDisposed();
		ArgumentValidation.ValidateInputSegment(inputBuffer, "inputBuffer", inputOffset, "inputOffset", inputCount, "inputCount");
		// No output count is passed, so the whole range from outputOffset to the end of the array
		// is validated, and a Core method may write anywhere in it.
		ArgumentValidation.ValidateBufferSegment(outputBuffer, outputOffset, outputBuffer.Length - outputOffset);
		return TransformBlockCore(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
	}

	public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		ThrowIfDisposed();
		ArgumentValidation.ValidateInputSegment(inputBuffer, "inputBuffer", inputOffset, "inputOffset", inputCount, "inputCount");
		return TransformFinalBlockCore(inputBuffer, inputOffset, inputCount);
	}

	public void Dispose()
	{
		if (!disposed)
		{
			// The flag is set only after Dispose(true) returns, so if a release throws, the object
			// is not marked disposed.
			Dispose(disposing: true);
			disposed = true;
		}
	}

	public bool IsDecryptor()
	{
		ThrowIfDisposed();
		return CipherDirection == AuthState.Authenticated;
	}

	public bool IsEncryptor()
	{
		ThrowIfDisposed();
		return CipherDirection == AuthState.Authenticating;
	}

	/// <summary>
	/// Subclasses override this to free their own native state first and then call the base, which
	/// frees the key handle before the provider.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (keyHandle != null)
			{
				keyHandle.Dispose();
			}
			if (algorithmProvider != null)
			{
				algorithmProvider.Dispose();
			}
		}
	}

	protected void ThrowIfDisposed()
	{
		if (disposed)
		{
			throw new ObjectDisposedException(GetType().FullName);
		}
	}

	protected Tuple<byte[], int> PrepareOutputBuffer(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		// Two different arrays cannot overlap, so output goes straight to the caller's buffer at
		// its offset.
		if (!object.ReferenceEquals(inputBuffer, outputBuffer))
		{
			return Tuple.Create(outputBuffer, outputOffset);
		}
		bool overlaps = BCryptHelper.RangesOverlap(inputOffset, inputCount, outputOffset);
		// When RangesOverlap reports an overlap, output goes to a scratch buffer of at least
		// inputCount bytes at offset 0, and the caller must copy it back afterwards.
		byte[] item = overlaps ? GetScratchBuffer(inputCount) : outputBuffer;
		int item2 = overlaps ? 0 : outputOffset;
		return Tuple.Create(item, item2);
	}

	private void SetBlockSizes(int? blockSize)
	{
		// An explicit size wins; otherwise the provider's "BlockLength" property is queried, and
		// both input and output block sizes get the same value.
		int size = blockSize.HasValue ? blockSize.GetValueOrDefault() : BCryptHelper.GetIntProperty("BlockLength", AlgorithmProvider);
		OutputBlockSize = size;
		InputBlockSize = size;
	}

	private void CreateKey()
	{
		// The handle from AllocateBuffer supplies only KeyObject and KeyObjectSize; those
		// arguments are read before the out parameter replaces keyHandle with the generated key.
		keyHandle = BCryptHelper.AllocateBuffer(AlgorithmProvider);
		BCryptNative.CheckStatus(BCryptNative.GenerateSymmetricKey(AlgorithmProvider, out keyHandle, keyHandle.KeyObject, keyHandle.KeyObjectSize, KeyData, KeyLength, 0u));
	}

	private byte[] GetScratchBuffer(int size)
	{
		// An existing buffer that is larger is returned unchanged, so callers must use only the
		// first size bytes; for example, a 64-byte buffer is reused for a 32-byte request.
		if (scratchBuffer == null || scratchBuffer.Length < size)
		{
			scratchBuffer = new byte[size];
		}
		return scratchBuffer;
	}
}
