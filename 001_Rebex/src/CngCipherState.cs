/*
 * Holds the handle, mode, key, key size, optional IV and optional tag size that a CNG transform is
 * built from. The constructor accepts only the Authenticating and Authenticated modes and checks
 * the handle, key and key size, while the IV and tag size may be null.
 */
using System;
using System.Security.Cryptography;

internal class CngCipherState {
	private AlgorithmProvider algorithmHandle;
	private AuthState transformMode;
	private byte[] key;
	private int keySize;
	private Nullable<int> tagSize;
	private byte[] initializationVector;
	public CngCipherState(AlgorithmProvider algorithmHandle, AuthState transformMode, byte[] key, int keySize, byte[] iv, Nullable<int> tagSize) {
		switch (transformMode) {
		case AuthState.Authenticating:
		case AuthState.Authenticated:
			if (algorithmHandle == null)
				throw new ArgumentNullException("algorithmHandle");
			else if (key == null)
				throw new ArgumentNullException("key");
			else if (keySize <= 0)
				throw new ArgumentOutOfRangeException("keySize");
			AlgorithmHandle = algorithmHandle;
			TransformMode = transformMode;
			// Key and a non-null IV are stored as returned by ByteArrayHelper.Clone; a null IV
			// stays null.
			Key = ByteArrayHelper.Clone(key);
			KeySize = keySize;
			TagSize = tagSize;
			InitializationVector = iv == null ? null : ByteArrayHelper.Clone(iv);
			break;
		// Any other mode throws ArgumentException before any field is set.
		default:
			throw new ArgumentException("transformMode");
		}
	}
	public AlgorithmProvider AlgorithmHandle {
		get {
			return algorithmHandle;
		}
		private set {
			algorithmHandle = value;
		}
	}
	public AuthState TransformMode {
		get {
			return transformMode;
		}
		private set {
			transformMode = value;
		}
	}
	public byte[] Key {
		get {
			return key;
		}
		private set {
			key = value;
		}
	}
	public int KeySize {
		get {
			return keySize;
		}
		private set {
			keySize = value;
		}
	}
	public Nullable<int> TagSize {
		get {
			return tagSize;
		}
		// TagSize is the only property that can change after construction.
		set {
			tagSize = value;
		}
	}
	public byte[] InitializationVector {
		get {
			return initializationVector;
		}
		private set {
			initializationVector = value;
		}
	}
}
