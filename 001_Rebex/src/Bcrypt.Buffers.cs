/*
 * Holds one typed parameter value and marshals it on request into a native buffer descriptor for
 * CNG key-derivation calls. BuildStruct picks an encoding from the buffer type. Strings become
 * UTF-16 with a terminator, byte arrays are copied as they are, and the TLS protocol value becomes
 * a four-byte integer. The resulting pointer and length go into the stored descriptor. Only the
 * first BuildStruct call allocates; later calls return the same descriptor, so the memory lives
 * until Dispose, which frees it only if a build happened.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

/// <summary>
/// Wrapper for manageble native BCRYPT buffers.
/// </summary>
[SecuritySafeCritical]
internal sealed class NativeBuffer : IDisposable
{
    #region Fields

    /// <summary>
    /// Descriptor returned by BuildStruct; its pvBuffer points into valuePtr, so it is only
    /// meaningful while this object is not disposed.
    /// </summary>
    private BCryptNative.BCRYPT_BUFFER_NATIVE inner;
    /// <summary>
    /// Set once BuildStruct has allocated valuePtr; it stops a second allocation and tells Dispose
    /// whether there is memory to free.
    /// </summary>
    private bool built;
    private bool disposed = false;
    private BCryptNative.CipherStateHandle valuePtr;
    /// <summary>
    /// Byte count handed to native code as cbBuffer, including the two-byte terminator for strings.
    /// </summary>
    private int valueLength;
    private readonly BCryptNative.BCRYPT_BUFFER_TYPE type;
    /// <summary>
    /// Its runtime type must match what BuildStruct expects for the buffer type: anything with
    /// ToString for the string types, byte[] for secrets, keys and labels, and a boxed int for the
    /// protocol.
    /// </summary>
    private readonly object value;

    #endregion
    #region Constructors
    public NativeBuffer(BCryptNative.BCRYPT_BUFFER_TYPE type, object value) 
    {
        this.type = type;
        this.value = value;
        this.built = false;
        this.valuePtr = null;
        this.valueLength = 0;
        this.disposed = false;
    }

    #endregion
    #region Properties

    public BCryptNative.BCRYPT_BUFFER_TYPE BufferType
    {
        get { this.VerifyObjectState(); return this.type; }
    }

    public object BufferValue
    {
        get { this.VerifyObjectState(); return this.value; }
    }

    #endregion
    #region Methods
    #region Public Methods

    /// <summary>
    /// Gets the unmanaged version of the structure member. [NOT THREAD SAFE]
    /// </summary>
    internal BCryptNative.BCRYPT_BUFFER_NATIVE BuildStruct()
    {
        this.VerifyObjectState();

        // Returning the stored descriptor stops repeated calls, from the implicit conversion or
        // NativeBufferArray.BuildArray, from allocating again.
        if (this.built)
            return this.inner;

        this.inner.BufferType = this.BufferType;

        // marshal buffer value by its type
        switch (this.BufferType)
        {
            case BCryptNative.BCRYPT_BUFFER_TYPE.KDF_HASH_ALGORITHM:
            case BCryptNative.BCRYPT_BUFFER_TYPE.KDF_GENERIC_PARAMETER:
                this.WriteString(this.BufferValue.ToString());
                break;

            case BCryptNative.BCRYPT_BUFFER_TYPE.KDF_SECRET_PREPEND:
            case BCryptNative.BCRYPT_BUFFER_TYPE.KDF_SECRET_APPEND:
            case BCryptNative.BCRYPT_BUFFER_TYPE.KDF_HMAC_KEY:
            case BCryptNative.BCRYPT_BUFFER_TYPE.KDF_TLS_PRF_LABEL:
            case BCryptNative.BCRYPT_BUFFER_TYPE.KDF_TLS_PRF_SEED:
                // The as cast yields null for a value that is not a byte[], and WriteBytes then
                // throws NullReferenceException on value.Length.
                this.WriteBytes(this.BufferValue as byte[]);
                break;

            case BCryptNative.BCRYPT_BUFFER_TYPE.KDF_TLS_PRF_PROTOCOL:
                // Unboxing needs exactly a boxed int; any other numeric type throws
                // InvalidCastException.
                this.WriteInt((int)this.BufferValue);
                break;

            default:
                // An unknown buffer type is rejected before any allocation, so built stays false
                // and Dispose has nothing to free.
                throw new ArgumentOutOfRangeException();
        }

        // Read after the switch because each Write helper replaces valuePtr with its own new
        // block.
        this.inner.pvBuffer = this.valuePtr.DangerousGetHandle();
        this.inner.cbBuffer = this.valueLength;
        this.built = true;

        return this.inner;
    }
    #endregion
    #region Private Methods

    /// <summary>
    /// Verifies that the object wasn't disposed.
    /// </summary>
    /// <exception cref="ObjectDisposedException"/>
    private void VerifyObjectState()
    {
        if (this.disposed)
            throw new ObjectDisposedException(typeof(NativeBuffer).FullName);
    }

    private void WriteInt(int value)
    {
        // BitConverter yields four bytes in the machine's byte order.
        this.WriteBytes(BitConverter.GetBytes(value));
    }

    private void WriteBytes(byte[] value)
    {
        this.valuePtr = new BCryptNative.CipherStateHandle(Marshal.AllocHGlobal(value.Length));

        Marshal.Copy(value, 0, this.valuePtr.DangerousGetHandle(), value.Length);

        this.valueLength = value.Length;
    }

    private void WriteString(string value)
    {
        this.valuePtr = new BCryptNative.CipherStateHandle(EnvironmentCompat.StringToHGlobalUnicode(value));
        // Two bytes are added for the UTF-16 null terminator: "SHA256" has 6 characters, giving 12
        // bytes plus 2, so cbBuffer is 14.
        this.valueLength = Encoding.Unicode.GetByteCount(value) + 2;
    }

    #endregion

    #endregion
    #region Conversion Operators
    /// <summary>
    ///   Invokes <see cref="NativeBuffer.BuildStruct()"/> method.
    /// </summary>
    public static implicit operator BCryptNative.BCRYPT_BUFFER_NATIVE(NativeBuffer managedBuffer)
    {
        return managedBuffer.BuildStruct();
    }

    #endregion
    #region IDisposable Implementation
    /// <summary>
    /// Releases resources hold by the <see cref="NativeBuffer"/> instance.
    /// </summary>
    public void Dispose()
    {
        // Repeated Dispose calls are ignored.
        if (this.disposed)
            return;

        if (this.built)
            this.valuePtr.Dispose();

        this.disposed = true;
    }
    #endregion
}
