/*
 * Builds the CNG PSS padding description for signing: the hash algorithm name as a UTF-16 string
 * in unmanaged memory, plus the salt length. GetStruct produces the structure through
 * GetInfoStruct. GetPointer goes further and copies that structure into its own unmanaged block
 * through GetDerivedPtr; both go through delegates wrapped by AsyncHelper.Memoize. The implicit
 * conversions expose the structure, the raw pointer or the handle that owns the block. Every
 * pointer handed out refers to memory this object frees in Dispose, so none may be used after it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Rebex.Security.Certificates;

/// <summary>
/// Wrapper for the BCrypt PSS padding structure.
/// </summary>
[SecuritySafeCritical]
internal class SignatureNativeInfo : IDisposable
{
    #region Fields

    public SignatureHashAlgorithm HashAlgorithm
    {
        get { this.VerifyObjectState(); return this.hashAlgorithm; }
    }

    /// <summary>
    /// Salt length in bytes, copied into cbSalt; unlike HashAlgorithm it can still be read after
    /// Dispose.
    /// </summary>
    public int Length
    {
        get { return this.length; }
    }

    private readonly SignatureHashAlgorithm hashAlgorithm;
    private readonly int length;
    /// <summary>
    /// GetInfoStruct wrapped by AsyncHelper.Memoize; GetStruct and GetDerivedPtr call through this
    /// delegate, not GetInfoStruct directly.
    /// </summary>
    private readonly Func<BCryptNative.BCRYPT_PSS_PADDING_INFO_NATIVE> createDerivedPtr;
    private readonly Func<IntPtr> getInfoPtrFunc;

    private bool disposed = false;
    private BCryptNative.CipherStateHandle algorithmIdPtr;
    /// <summary>
    /// Block holding the marshalled PSS structure; the handle conversion returns it.
    /// </summary>
    private BCryptNative.CipherStateHandle derivedPtr;

    #endregion
    #region Constructors
    public SignatureNativeInfo(SignatureHashAlgorithm hashAlgorithm, int length)
    {
        this.hashAlgorithm = hashAlgorithm;
        this.length = length;

        this.createDerivedPtr = this.GetInfoStruct;
        this.createDerivedPtr = AsyncHelper.Memoize(this.createDerivedPtr);
        this.getInfoPtrFunc = this.GetDerivedPtr;
        this.getInfoPtrFunc = AsyncHelper.Memoize(this.getInfoPtrFunc);
        this.disposed = false;
    }
    #endregion
    #region Methods
    #region Public Methods

    public BCryptNative.BCRYPT_PSS_PADDING_INFO_NATIVE GetStruct()
    {
        this.VerifyObjectState();

        return this.createDerivedPtr();
    }

    public IntPtr GetPointer()
    {
        this.VerifyObjectState();

        return this.getInfoPtrFunc();
    }
    #endregion
    #region Private Methods

    /// <summary>
    /// Creates the unmanaged structure where all pointers the structure contains are properly set. [NOT THREAD SAFE]
    /// </summary>
    private IntPtr GetDerivedPtr()
    {
        // The structure comes from the delegate, so its pszAlgId is the string AllocateAlgorithmId
        // placed in algorithmIdPtr.
        var info = this.createDerivedPtr();

        // Marshal.SizeOf on the instance gives the unmanaged size of the structure, which can
        // differ from its managed size.
        this.derivedPtr = new BCryptNative.CipherStateHandle(Marshal.AllocHGlobal(Marshal.SizeOf(info)));

        // fDeleteOld is false because the block is newly allocated.
        Marshal.StructureToPtr(info, this.derivedPtr.DangerousGetHandle(), false);

        return this.derivedPtr.DangerousGetHandle();
    }

    /// <summary>
    /// Verifies that we have working object instance.
    /// </summary>
    /// <exception cref="ObjectDisposedException"/>
    private void VerifyObjectState()
    {
        if (this.disposed == true)
            throw new ObjectDisposedException(GetType().FullName);
    }

    private void AllocateAlgorithmId()
    {
        // The ToString text of the hash algorithm becomes the identifier string that pszAlgId
        // points at.
        this.algorithmIdPtr = new BCryptNative.CipherStateHandle(EnvironmentCompat.StringToHGlobalUnicode(this.HashAlgorithm.ToString()));
    }
    #endregion

    #endregion
    #region Conversion Operators

    public static implicit operator BCryptNative.BCRYPT_PSS_PADDING_INFO_NATIVE(SignatureNativeInfo managedInfo)
    {
        if (managedInfo == null)
            throw new ArgumentNullException(nameof(managedInfo));

        return managedInfo.GetStruct();
    }

    public static implicit operator IntPtr(SignatureNativeInfo managedInfo)
    {
        if (managedInfo == null)
            throw new ArgumentNullException(nameof(managedInfo));

        return managedInfo.GetPointer();
    }

    public static implicit operator BCryptNative.CipherStateHandle(SignatureNativeInfo managedInfo)
    {
        if (managedInfo == null)
            throw new ArgumentNullException(nameof(managedInfo));

        // GetPointer is called only so that derivedPtr exists; the returned handle stays owned by
        // this object, which disposes it in Dispose.
        managedInfo.GetPointer();
        return managedInfo.derivedPtr;
    }
    #endregion
    #region IDisposable Implementation

    /// <summary>
    /// Releases the resources hold by the <see cref="SignatureNativeInfo"/> instance.
    /// </summary>
    [SecuritySafeCritical]
    public void Dispose()
    {
        // Repeated calls are ignored; a handle is still null if nothing was ever built, hence the
        // checks.
        if(this.disposed == true)
            return;

        if (this.algorithmIdPtr != null)
            this.algorithmIdPtr.Dispose();

        if (this.derivedPtr != null)
            this.derivedPtr.Dispose();

        this.disposed = true;
    }
    #endregion
    #region Derived Structure

    /// <summary>
    /// Retrieves the <see cref="BCryptNative.BCRYPT_PSS_PADDING_INFO_NATIVE"/> structure for unmanaged functions to use.
    /// </summary>
    /// <returns></returns>
    private BCryptNative.BCRYPT_PSS_PADDING_INFO_NATIVE GetInfoStruct()
    {
        this.AllocateAlgorithmId();

        BCryptNative.BCRYPT_PSS_PADDING_INFO_NATIVE ret = default(BCryptNative.BCRYPT_PSS_PADDING_INFO_NATIVE);

        ret.pszAlgId = this.algorithmIdPtr.DangerousGetHandle();
        // cbSalt takes Length unchanged, so a length of 32 asks for a 32-byte salt.
        ret.cbSalt = this.Length;

        return ret;
    }
    #endregion
}
