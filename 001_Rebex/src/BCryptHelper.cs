/*
 * Shared helpers for the CNG wrappers: reading integer and struct properties from handles, mapping
 * cipher modes to chaining-mode names, converting between bits and bytes, choosing a DSA hash kind
 * from a digest size, checking buffer overlap and allocating key object memory. Struct properties
 * are copied through a temporary unmanaged buffer sized by Marshal.SizeOf.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using AuthTagLengths = BCryptNative.AuthTagLengths;
using DsaHashAlgorithm = BCryptNative.DsaHashAlgorithm;
using KeyLengths = BCryptNative.KeyLengths;
using CipherStateHandle = BCryptNative.CipherStateHandle;
using KeyHandle = BCryptNative.KeyHandle;

[SecuritySafeCritical]
internal static class BCryptHelper
{
    public const int Sha1DigestLength = 20;
    public const int Sha256DigestLength = 32;
    public const int Sha512DigestLength = 64;

    /// <summary>
    /// Encoded as UTF-16 because CNG string property values are wide-character strings.
    /// </summary>
    public static readonly byte[] chainingModeGcmBytes = Encoding.Unicode.GetBytes("ChainingModeGCM");
    private static readonly Dictionary<CipherMode, string> chainingModeNames = new Dictionary<CipherMode, string>() {
        {CipherMode.CBC, "ChainingModeCBC"},
        {CipherMode.ECB, "ChainingModeECB"}
    };

    public static int ToBits(int byteCount)
    {
        return byteCount * 8;
    }

    /// <summary>
    /// Only CBC and ECB are mapped; any other mode makes the dictionary indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public static string GetChainingModeName(CipherMode mode)
    {
        return chainingModeNames[mode];
    }

    public static int GetIntProperty(string propertyName, SafeHandle objHandle)
    {
        if (objHandle == null)
            throw new ArgumentNullException("objHandle");

        byte[] buffer = new byte[4];
        int resultLength = 0;

        uint status = BCryptNative.GetProperty(objHandle, propertyName, buffer, buffer.Length, ref resultLength, 0);
        BCryptNative.ThrowOnError(status);

        // BitConverter reads the four bytes in the machine's byte order.
        int value = BitConverter.ToInt32(buffer, 0);

        return value;
    }

    public static AuthTagLengths GetAuthTagLength(AlgorithmProvider algorithm)
    {
        return GetStructProperty<AuthTagLengths>("AuthTagLength", algorithm);
    }

    public static KeySizes[] GetKeySizes(AlgorithmProvider algorithm)
    {
        var lengths = GetStructProperty<KeyLengths>(BCryptNative.KeyLengthsProperty, algorithm);

        return new KeySizes[] { ToKeySizes(lengths) };
    }

    public static KeySizes ToKeySizes(KeyLengths lengths)
    {
        return new KeySizes(lengths.MinLength, lengths.MaxLength, lengths.Increment);
    }

    /// <summary>
    /// Maps a digest length in bytes to a hash kind: 20 gives Sha1, 32 gives Sha256 and 64 gives
    /// Sha512. Anything else throws.
    /// </summary>
    public static DsaHashAlgorithm GetHashKind(int hashSize)
    {
        switch (hashSize)
        {
            case 20:
                return DsaHashAlgorithm.Sha1;
            case 32:
                return DsaHashAlgorithm.Sha256;
            case Sha512DigestLength:
                return DsaHashAlgorithm.Sha512;
            default:
                throw new ArgumentOutOfRangeException("hashSize");
        }
    }

    /// <summary>
    /// Integer division truncates, so 12 bits give 1 byte.
    /// </summary>
    public static int ToByteCount(int bitCount)
    {
        return bitCount / 8;
    }

    /// <summary>
    /// Both ranges share one length. Equal offsets count as not overlapping, so an exact in-place
    /// range passes. For example, offsets 0 and 8 with length 16 give ends of 16 and 24; neither
    /// start reaches the other's end, so the result is true. Offsets 0 and 16 give false.
    /// </summary>
    public static bool RangesOverlap(int firstOffset, int length, int secondOffset)
    {
        if (firstOffset == secondOffset)
            return false;

        int firstEnd = firstOffset + length;
        int secondEnd = secondOffset + length;
        if (firstOffset >= secondEnd || secondOffset >= firstEnd)
            return false;

        return true;
    }

    public static KeyHandle AllocateBuffer(AlgorithmProvider algorithm)
    {
        // When a key object is neither required nor supported, an empty handle is returned and no
        // memory is allocated. Otherwise the provider's ObjectLength decides the size.
        if (!ArgumentValidation.IsKeyObjectRequired)
        {
            if (!ArgumentValidation.IsKeyObjectSupported)
                return new KeyHandle();
        }

        var size = GetIntProperty(BCryptNative.ObjectLengthProperty, algorithm);
        IntPtr buffer = Marshal.AllocHGlobal(size);

        return new KeyHandle(buffer, size);
    }

    private static T GetStructProperty<T>(string propertyName, SafeHandle algHandle)
    {
        if (algHandle == null)
            throw new ArgumentNullException("algHandle");

        if (algHandle.IsInvalid)
            throw new ArgumentException("algHandle");

        var type = typeof(T);
        int size = Marshal.SizeOf(type);

        using (CipherStateHandle buffer = new CipherStateHandle(Marshal.AllocHGlobal(size)))
        {
            int resultLength = 0;

            // The property is written straight into the unmanaged buffer and then marshalled into
            // a managed T. The buffer is freed when the using block ends.
            uint status = BCryptNative.GetPropertyToPointer(algHandle, propertyName, buffer.DangerousGetHandle(), size, ref resultLength, 0);
            BCryptNative.ThrowOnError(status);

            var value = (T)Marshal.PtrToStructure(buffer.DangerousGetHandle(), type);

            return value;
        }
    }
}
