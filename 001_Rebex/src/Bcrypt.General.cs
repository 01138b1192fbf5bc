using System;
using System.Runtime.InteropServices;
using System.Security;
using Rebex.Security.Certificates;

/// <summary>
/// Wrapper for the BCrypt PKCS #1 padding structure.
/// </summary>
[SecuritySafeCritical]
internal class SignatureHashNativeInfo : IDisposable
{
    #region Fields

    public SignatureHashAlgorithm HashAlgorithm
    {
        get { this.VerifyObjectState(); return this.hashAlgorithm; }
    }

    private readonly SignatureHashAlgorithm hashAlgorithm;

    private readonly Func<BCryptNative.BCRYPT_PKCS1_PADDING_INFO_NATIVE> createDerivedPtr;

    private readonly Func<IntPtr> getInfoPtrFunc;
    private bool disposed;
    private BCryptNative.CipherStateHandle algorithmIdPtr;
    private BCryptNative.CipherStateHandle algorithmDataPtr;

    #endregion
    #region Constructors

    public SignatureHashNativeInfo(SignatureHashAlgorithm hashAlgorithm)
    {
        this.hashAlgorithm = hashAlgorithm;

        this.createDerivedPtr = this.GetInfoStruct;
        this.createDerivedPtr = AsyncHelper.Memoize(this.createDerivedPtr);
        this.getInfoPtrFunc = this.GetDerivedPtr;
        this.getInfoPtrFunc = AsyncHelper.Memoize(this.getInfoPtrFunc);
        this.disposed = false;
    }
    #endregion
    #region Methods
    #region Public Methods

    public BCryptNative.BCRYPT_PKCS1_PADDING_INFO_NATIVE GetStruct()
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
        var info = this.createDerivedPtr();

        this.algorithmDataPtr = new BCryptNative.CipherStateHandle(Marshal.AllocHGlobal(Marshal.SizeOf(info)));

        Marshal.StructureToPtr(info, this.algorithmDataPtr.DangerousGetHandle(), false);

        return this.algorithmDataPtr.DangerousGetHandle();
    }

    /// <summary>
    /// Verifies that we have working object instance.
    /// </summary>
    /// <exception cref="ObjectDisposedException"/>
    private void VerifyObjectState()
    {
        if (this.disposed)
            throw new ObjectDisposedException(GetType().FullName);
    }

    private void AllocateAlgorithmId()
    {
        // marshal pointer to algorithm id string
        this.algorithmIdPtr = new BCryptNative.CipherStateHandle(EnvironmentCompat.StringToHGlobalUnicode(this.HashAlgorithm.ToString()));
    }
    #endregion

    #endregion
    #region Derived Structure

    /// <summary>
    /// Gets an unmanaged structure instance containing members initialized from datas of an managed structure instance.
    /// </summary>
    /// <returns></returns>
    private BCryptNative.BCRYPT_PKCS1_PADDING_INFO_NATIVE GetInfoStruct()
    {
        this.AllocateAlgorithmId();

        BCryptNative.BCRYPT_PKCS1_PADDING_INFO_NATIVE ret = default(BCryptNative.BCRYPT_PKCS1_PADDING_INFO_NATIVE);

        ret.pszAlgId = this.algorithmIdPtr.DangerousGetHandle();

        return ret;
    }
    #endregion
    #region Conversion Operators

    /// <summary>
    /// Gets the inner unmanaged structure instance directly.
    /// </summary>
    /// <param name="managedInfo"> The structure wrapper instance containing the unmanaged structure to access.</param>
    public static implicit operator BCryptNative.BCRYPT_PKCS1_PADDING_INFO_NATIVE(SignatureHashNativeInfo managedInfo)
    {
        if (managedInfo == null)
            throw new ArgumentNullException(nameof(managedInfo));

        return managedInfo.GetStruct();
    }

    /// <summary>
    /// Invokes <see cref="SignatureHashNativeInfo.GetPointer"/> method.
    /// </summary>
    public static implicit operator IntPtr(SignatureHashNativeInfo managedInfo)
    {
        if (managedInfo == null)
            throw new ArgumentNullException(nameof(managedInfo));

        return managedInfo.GetPointer();
    }

    /// <summary>
    /// Invokes <see cref="SignatureHashNativeInfo.GetPointer"/> method and gets the handle of the unmanaged structure.
    /// </summary>
    /// <param name="managedInfo">Structure wrapper instance to get a pointer for.</param>
    public static implicit operator BCryptNative.CipherStateHandle(SignatureHashNativeInfo managedInfo)
    {
        if (managedInfo == null)
            throw new ArgumentNullException(nameof(managedInfo));

        managedInfo.GetPointer();
        return managedInfo.algorithmDataPtr;
    }
    #endregion

    #region IDisposable Members

    /// <summary>
    /// Releases the resources hold by the <see cref="SignatureHashNativeInfo"/> instance.
    /// </summary>
    [SecuritySafeCritical]
    public void Dispose()
    {
        if (this.disposed)
            return;

        if(this.algorithmIdPtr != null)
            this.algorithmIdPtr.Dispose();

        if (this.algorithmDataPtr != null)
            this.algorithmDataPtr.Dispose();

        this.disposed = true;
    }
    #endregion
}
