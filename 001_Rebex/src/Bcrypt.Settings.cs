/*
 * Marshals managed settings into the CNG structures for OAEP padding and for the AES-GCM
 * authenticated cipher mode. HashNativeInfo places the hash algorithm name and an optional label
 * in unmanaged memory and fills an OAEP padding structure. AesGcmNativeInfo does the same for
 * nonce, tag, associated data and an optional MAC context buffer, then fills the
 * authenticated-mode structure. Both build their structure through a delegate wrapped by
 * AsyncHelper.Memoize and copy it into a block of their own when a pointer is asked for.
 * AesGcmNativeInfo also sets a chain flag while a MAC context is in use, which CompleteOperation
 * later clears in that block.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Rebex.Security.Cryptography;

/// <summary>
/// Wrapper for misc. algorithm settings structures.
/// </summary>
[SecuritySafeCritical]
internal sealed class HashNativeInfo : IDisposable
{
    #region Fields

    private readonly HashingAlgorithmId algorithm;
    /// <summary>
    /// OAEP label bytes, stored by reference: changes the caller makes to the array before the
    /// structure is built reach native memory.
    /// </summary>
    private readonly byte[] extraData;
    /// <summary>
    /// BuildStructNative wrapped by AsyncHelper.Memoize; GetStruct and GetInfoPtr both call through
    /// it.
    /// </summary>
    private readonly Func<BCryptNative.BCRYPT_OAEP_PADDING_INFO_NATIVE> pointerFactory;
    private readonly Func<IntPtr> getInfoPtrFunc;
    private bool disposed;

    private BCryptNative.CipherStateHandle algorithmIdBufferPtr;
    /// <summary>
    /// Wraps the copied label, or IntPtr.Zero when the label is empty.
    /// </summary>
    private BCryptNative.CipherStateHandle keyPtr;
    /// <summary>
    /// Block holding the marshalled OAEP structure, created by GetInfoPtr.
    /// </summary>
    private BCryptNative.CipherStateHandle unmanagedStructure;

    #endregion
    #region Constructors

    public HashNativeInfo(HashingAlgorithmId algorithm, byte[] extraData)
    {
        this.algorithm = algorithm;
        // A null label becomes an empty array, which later gives a null pbLabel and a cbLabel of
        // 0.
        this.extraData = extraData ?? new byte[0];
        this.pointerFactory = this.BuildStructNative;
        this.pointerFactory = AsyncHelper.Memoize(this.pointerFactory);
        this.getInfoPtrFunc = this.GetInfoPtr;
        this.getInfoPtrFunc = AsyncHelper.Memoize(this.getInfoPtrFunc);
        this.disposed = false;
    }

    private IntPtr GetInfoPtr()
    {
        // The structure comes from pointerFactory, so its pszAlgId and pbLabel already point at
        // blocks owned by this object.
        var ptr = pointerFactory();

        this.unmanagedStructure = new BCryptNative.CipherStateHandle(Marshal.AllocHGlobal(Marshal.SizeOf(ptr)));
        // fDeleteOld is false because the block is newly allocated.
        Marshal.StructureToPtr(ptr, unmanagedStructure.DangerousGetHandle(), false);

        return this.unmanagedStructure.DangerousGetHandle();
    }

    public HashNativeInfo(HashingAlgorithmId algorithm)
        : this(algorithm, new byte[0])
    {
    }

    #endregion
    #region Properties

    public HashingAlgorithmId Algorithm
    {
        get { 
            VerifyObjectState(); 
            return algorithm; 
        }
    }

    public byte[] ExtraData
    {
        get { 
            VerifyObjectState(); 
            return extraData; 
        }
    }
    #endregion
    #region Methods

    /// <summary>
    /// Verifies that we have working object instance.
    /// </summary>
    /// <exception cref="ObjectDisposedException"/>
    private void VerifyObjectState()
    {
        if (disposed == true)
            throw new ObjectDisposedException(GetType().FullName);
    }

    private void AllocateAlgorithmId()
    {
        this.algorithmIdBufferPtr = new BCryptNative.CipherStateHandle(EnvironmentCompat.StringToHGlobalUnicode(this.Algorithm.ToString()));
    }

    private void AllocateExtraData()
    {
        // An empty label is passed as a null pointer instead of a zero-byte allocation; the zero
        // handle is still created so BuildStructNative can read keyPtr without a null check.
        if (this.ExtraData.Length == 0)
        {
            this.keyPtr = new BCryptNative.CipherStateHandle(IntPtr.Zero);
            return;
        }

        this.keyPtr = new BCryptNative.CipherStateHandle(Marshal.AllocHGlobal(this.ExtraData.Length));

        // The bytes are copied, so native code sees the label as it was at build time.
        Marshal.Copy(this.ExtraData, 0, this.keyPtr.DangerousGetHandle(), this.ExtraData.Length);
    }
    #endregion
    #region IDisposable Members

    /// <summary>
    /// Releases the resources hold by the <see cref="HashNativeInfo"/> instance.
    /// </summary>
    [SecuritySafeCritical]
    public void Dispose()
    {
        if(this.disposed == true)
            return;

        // Each handle is null if its allocation never ran, hence the checks.
        if(this.algorithmIdBufferPtr != null)
            this.algorithmIdBufferPtr.Dispose();

        if (this.keyPtr != null)
            this.keyPtr.Dispose();

        if (this.unmanagedStructure != null)
            this.unmanagedStructure.Dispose();

        this.disposed = true;
    }
    #endregion
    #region Conversion Operators

    public BCryptNative.BCRYPT_OAEP_PADDING_INFO_NATIVE GetStruct()
    {
        VerifyObjectState();

        return pointerFactory();
    }

    private BCryptNative.BCRYPT_OAEP_PADDING_INFO_NATIVE BuildStructNative()
    {
        // Allocation happens here, so the name string and label copy exist only once the structure
        // is first requested.
        this.AllocateAlgorithmId();
        this.AllocateExtraData();

        BCryptNative.BCRYPT_OAEP_PADDING_INFO_NATIVE ret = default(BCryptNative.BCRYPT_OAEP_PADDING_INFO_NATIVE);

        ret.pszAlgId = this.algorithmIdBufferPtr.DangerousGetHandle();
        ret.pbLabel = this.keyPtr.DangerousGetHandle();
        // cbLabel follows the managed length: a 5-byte label gives pbLabel pointing at a 5-byte
        // copy and cbLabel 5, and no label gives zero for both.
        ret.cbLabel = this.ExtraData.Length;

        return ret;
    }

    /// <summary>
    /// Returns pointer to the unmanaged version of the <see cref="HashNativeInfo"/>. If the extra data is available, the struct will point to it as well. [NOT THREAD SAFE]
    /// </summary>
    /// <returns>Pointer to the structure with fields initialized by <see cref="HashNativeInfo"/>.</returns>
    /// <seealso cref="HashNativeInfo"/>
    public IntPtr GetPointer()
    {
        VerifyObjectState();

        return getInfoPtrFunc();
    }

    public static implicit operator BCryptNative.BCRYPT_OAEP_PADDING_INFO_NATIVE(HashNativeInfo managedInfo)
    {
        if (managedInfo == null)
            throw new ArgumentNullException(nameof(managedInfo));
 
        return managedInfo.GetStruct();
    }

    /// <summary>
    /// Gets the unmanaged structure pointer.
    /// </summary>
    /// <param name="managedInfo">Structure wrapper instance to get a pointer for.</param>
    public static implicit operator IntPtr(HashNativeInfo managedInfo)
    {
        if (managedInfo == null)
            throw new ArgumentNullException(nameof(managedInfo));
 
        return managedInfo.GetPointer();
    }

    public static implicit operator BCryptNative.CipherStateHandle(HashNativeInfo managedInfo)
    {
        if (managedInfo == null)
            throw new ArgumentNullException(nameof(managedInfo));

        // GetPointer is called only so that unmanagedStructure exists; the handle stays owned by
        // this object and is disposed in Dispose.
        managedInfo.GetPointer();
        return managedInfo.unmanagedStructure;
    }

    #endregion
}

/// <summary>
/// Holds the AES-GCM inputs and owns the unmanaged copies that the authenticated cipher mode
/// structure points at.
/// </summary>
[SecuritySafeCritical]
internal sealed class AesGcmNativeInfo : IDisposable
{
    #region Fields

    /// <summary>
    /// dwFlags bit that requests chained calls; it is set while a MAC context is in use and cleared
    /// by CompleteOperation.
    /// </summary>
    private const int AuthModeChainCallsFlag = 1;
    /// <summary>
    /// Value written into dwInfoVersion.
    /// </summary>
    private const int CipherModeInfoVersion = 1;

    /// <summary>
    /// Size in bytes of the MAC context buffer; zero turns off both the buffer and the chain flag.
    /// It can still be read after Dispose.
    /// </summary>
    public int MaxAuthTagSize 
    { 
        get { return this.tagSize; } 
        private set { this.tagSize = value;} 
    }

    /// <summary>
    /// The tag array as passed in; native code works on the copy behind authTagPtr, which
    /// CopyOutBytes reads back.
    /// </summary>
    public byte[] AuthTag 
    {
        get { this.VerifyObjectState(); return this.authTag; }
    }

    public byte[] AssociatedData
    {
        get { this.VerifyObjectState(); return this.associatedData; }
    }

    public byte[] Nonce
    {
        get { this.VerifyObjectState(); return this.nonce; }
    }

    private BCryptNative.CipherStateHandle noncePtr;
    private BCryptNative.CipherStateHandle associatedDataPtr;
    /// <summary>
    /// Null when no MAC context is used; GetMacContextPtr and GetMacContextSize turn that into a
    /// null pointer and a size of zero.
    /// </summary>
    private BCryptNative.CipherStateHandle macContextPtr;
    private BCryptNative.CipherStateHandle authTagPtr;
    /// <summary>
    /// Unmanaged block holding the marshalled structure, created only by CreateInfoPtr.
    /// </summary>
    private BCryptNative.CipherStateHandle managedStructure;
    private bool disposed;

    private readonly Func<BCryptNative.BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO> pointerFactory;
    private readonly Func<IntPtr> getInfoPtrFunc;

    private readonly byte[] authTag;
    private readonly byte[] associatedData;
    private readonly byte[] nonce;

    /// <summary>
    /// Set by CompleteOperation; from then on UsesMacContext reports false.
    /// </summary>
    private bool finished = false;
    private int tagSize;
    #endregion
    #region Constructors

    /// <summary>
    /// Defaults: a zero 12-byte nonce, a zeroed 16-byte tag buffer, no MAC context and no
    /// associated data.
    /// </summary>
    public AesGcmNativeInfo()
        : this(null)
    {
    }

    public AesGcmNativeInfo(byte[] nonce)
        : this(nonce, new byte[16], 0)
    {
    }

    public AesGcmNativeInfo(byte[] nonce, byte[] authTag, int maxAuthTagSize)
        : this(nonce, authTag, maxAuthTagSize, null)
    {
    }

    public AesGcmNativeInfo(byte[] nonce, byte[] authTag, int maxAuthTagSize, byte[] associatedData)
    {
        // The nonce must be exactly 12 bytes; null is allowed and becomes 12 zero bytes.
        if (nonce != null && nonce.Length != 12)
            throw new ArgumentException("AesGcmBcryptAlgorithm  - Nonce (IV) should have size 12 bytes.");

        if (maxAuthTagSize < 0)
            throw new ArgumentOutOfRangeException(nameof(maxAuthTagSize));

        if (authTag == null)
            throw new ArgumentNullException(nameof(authTag));

        // An empty tag is rejected, so the tag copy always gets a real allocation and cbTag is
        // never zero.
        if (authTag.Length == 0)
            throw new ArgumentException(nameof(authTag));

        this.nonce = nonce ?? new byte[12];
        this.authTag = authTag;
        // Missing associated data becomes an empty array, which yields a null pbAuthData and a
        // cbAuthData of 0.
        this.associatedData = associatedData ?? new byte[0];

        this.pointerFactory = this.GetInfoStruc;
        this.pointerFactory = AsyncHelper.Memoize(this.pointerFactory);
        this.getInfoPtrFunc = this.CreateInfoPtr;
        this.getInfoPtrFunc = AsyncHelper.Memoize(this.getInfoPtrFunc);
        this.disposed = false;
        this.MaxAuthTagSize = maxAuthTagSize;
        this.finished = false;
    }
    #endregion
    #region Methods

    public byte[] CopyOutBytes()
    {
        this.VerifyObjectState();

        // With no native block, because no pointer was ever requested, there is nothing to read
        // and an empty array comes back.
        if (!this.IsStructAllocated())
            return new byte[0];

        // The structure is read back from native memory, so the copied bytes are whatever native
        // code left in the tag buffer at pbTag.
        var token = this.GetUnmanagedStructure();

        return this.GetKeyBytes(token);
    }

    /// <remarks>
    /// Not thread safe.
    /// </remarks>
    public void CompleteOperation()
    {
        // Only the first call has any effect.
        if (this.finished == true)
            return;

        // finished is set before the structure is read, so a structure first built during this
        // call has neither a MAC context nor the chain flag.
        this.finished = true;

        // GetStructure throws ObjectDisposedException after Dispose.
        var info = this.GetStructure();

        // Nothing to change when no native block exists or the flag was never set.
        if (!this.IsStructAllocated() || (info.dwFlags & AuthModeChainCallsFlag) == 0)
            return;

        var token = this.GetUnmanagedStructure();

        // Only bit 1 is cleared: flags 1 become 0, and flags 3 become 2.
        token.dwFlags = token.dwFlags & ~AuthModeChainCallsFlag;

        // The update overwrites the same block, so a pointer obtained earlier from
        // GetNativePointer now carries the cleared flag.
        this.SetInfoStruc(token);
    }

    private byte[] GetKeyBytes(BCryptNative.BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO token)
    {
        // The length comes from cbTag in native memory, which equals the tag length given at
        // construction.
        var buff = new byte[token.cbTag];

        Marshal.Copy(token.pbTag, buff, 0, token.cbTag);

        return buff;
    }

    private bool IsStructAllocated()
    {
        return this.managedStructure != null && !this.managedStructure.IsInvalid;
    }

    public IntPtr GetNativePointer()
    {
        this.VerifyObjectState();

        return this.getInfoPtrFunc();
    }

    public BCryptNative.BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO GetStructure()
    {
        this.VerifyObjectState();

        return this.pointerFactory();
    }

    private void VerifyObjectState()
    {
        if (this.disposed == true)
            throw new ObjectDisposedException(GetType().FullName);
    }

    private IntPtr CreateInfoPtr()
    {
        var info = this.pointerFactory();

        // The block is sized with the unmanaged size of the structure, then filled by
        // SetInfoStruc.
        this.managedStructure = new BCryptNative.CipherStateHandle(Marshal.AllocHGlobal(Marshal.SizeOf(info)));

        return this.SetInfoStruc(info);
    }

    private IntPtr SetInfoStruc(BCryptNative.BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO info)
    {
        // fDeleteOld is false; the block holds plain pointers and values, and the pointed-to
        // buffers are freed separately in Dispose.
        Marshal.StructureToPtr(info, this.managedStructure.DangerousGetHandle(), false);

        return this.managedStructure.DangerousGetHandle();
    }

    private BCryptNative.BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO GetUnmanagedStructure()
    {
        return (BCryptNative.BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO)Marshal.PtrToStructure(this.managedStructure.DangerousGetHandle(), typeof(BCryptNative.BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO));
    }

    /// <summary>
    /// A MAC context is used only while the operation is not finished and MaxAuthTagSize is
    /// positive.
    /// </summary>
    private bool UsesMacContext()
    {
        if (this.finished)
            return false;

        return this.MaxAuthTagSize > 0;
    }

    private void AllocateMacContext()
    {
        if (!this.UsesMacContext())
        {
            this.macContextPtr = null;
            return;
        }

        // A zeroed buffer of MaxAuthTagSize bytes; a size of 16 gives a 16-byte pbMacContext and a
        // cbMacContext of 16.
        var macContext = new byte[this.MaxAuthTagSize];

        this.CreateNativeHGlobalPtr(macContext, out this.macContextPtr);
    }

    private void AllocateAssociatedData()
    {
        this.CreateNativeHGlobalPtr(this.AssociatedData, out this.associatedDataPtr);
    }

    private void AllocateAuthTag()
    {
        this.CreateNativeHGlobalPtr(this.AuthTag, out this.authTagPtr);
    }

    private void AllocateNonce()
    {
        this.CreateNativeHGlobalPtr(this.Nonce, out this.noncePtr);
    }

    private void CreateNativeHGlobalPtr(byte[] data, out BCryptNative.CipherStateHandle handle)
    {
        // An empty array gets a zero handle instead of an allocation; given the constructor's
        // checks, only associated data can be empty here.
        if (data.Length == 0)
        {
            handle = new BCryptNative.CipherStateHandle(IntPtr.Zero);
            return;
        }

        handle = new BCryptNative.CipherStateHandle(Marshal.AllocHGlobal(data.Length));

        // The data is copied, so later changes to the managed arrays do not reach native memory.
        Marshal.Copy(data, 0, handle.DangerousGetHandle(), data.Length);
    }
    #endregion
    #region Conversion Operators

    public static implicit operator IntPtr(AesGcmNativeInfo managedInfo)
    {
        if (managedInfo == null)
            throw new ArgumentNullException(nameof(managedInfo));

        return managedInfo.GetNativePointer();
    }
    public static implicit operator BCryptNative.CipherStateHandle(AesGcmNativeInfo managedInfo)
    {
        if (managedInfo == null)
            throw new ArgumentNullException(nameof(managedInfo));

        // GetNativePointer is called only so that managedStructure exists; the handle stays owned
        // by this object.
        managedInfo.GetNativePointer();
        return managedInfo.managedStructure;
    }

    private BCryptNative.BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO GetInfoStruc()
    {
        // marshal arrays to pointer
        this.AllocateNonce();
        this.AllocateAuthTag();
        this.AllocateAssociatedData();
        // The MAC context choice depends on finished at the moment the structure is built.
        this.AllocateMacContext();

        BCryptNative.BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO ret = default(BCryptNative.BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO);

        // cbSize uses the unmanaged size of the structure.
        ret.cbSize = Marshal.SizeOf(typeof(BCryptNative.BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO));
        ret.dwInfoVersion = CipherModeInfoVersion;

        ret.pbNonce = noncePtr.DangerousGetHandle();
        ret.cbNonce = this.Nonce.Length;

        ret.pbAuthData = associatedDataPtr.DangerousGetHandle();
        ret.cbAuthData = this.AssociatedData.Length;

        ret.pbTag = authTagPtr.DangerousGetHandle();
        ret.cbTag = this.AuthTag.Length;

        ret.pbMacContext = this.GetMacContextPtr();
        ret.cbMacContext = this.GetMacContextSize();

        // Both counters start at zero in the structure handed to native code.
        ret.cbAAD = 0;
        ret.cbData = 0L;

        // The chain flag is set exactly when a MAC context was allocated in this build.
        ret.dwFlags = this.GetIsFinishFlag();

        return ret;
    }

    private int GetMacContextSize()
    {
        // The size follows whether a buffer was allocated, not the current value of finished.
        return this.macContextPtr != null ? this.MaxAuthTagSize : 0;
    }

    private IntPtr GetMacContextPtr()
    {
        return this.macContextPtr != null ? this.macContextPtr.DangerousGetHandle() : IntPtr.Zero;
    }

    private int GetIsFinishFlag()
    {
        return this.UsesMacContext() ? AuthModeChainCallsFlag : 0;
    }
    #endregion
    #region IDisposable Members

    /// <summary>
    /// Releases resources hold by the <see cref="AesGcmNativeInfo"/> instance.
    /// </summary>
    [SecuritySafeCritical]
    public void Dispose()
    {
        // Repeated calls are ignored; each handle is null if its allocation never ran.
        if (this.disposed)
            return;

        if (this.noncePtr != null)
            this.noncePtr.Dispose();

        if (this.associatedDataPtr != null)
            this.associatedDataPtr.Dispose();

        if (this.authTagPtr != null)
            this.authTagPtr.Dispose();

        if (this.macContextPtr != null)
            this.macContextPtr.Dispose();

        if (this.managedStructure != null)
            this.managedStructure.Dispose();

        this.disposed = true;
    }
    #endregion
}
