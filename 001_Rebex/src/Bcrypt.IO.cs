/*
 * Collects NativeBuffer instances and lays their descriptors out back to back in one unmanaged
 * block, producing the buffer-list header that CNG calls take. BuildArray runs once: it asks each
 * buffer for its descriptor, copies them in list order and keeps the header, whose pBuffers stays
 * valid until Dispose. The array disposes every buffer it holds together with the block, but only
 * when a build has happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Wrapper for the BCrypt buffer array structure.
/// </summary>
[SecuritySafeCritical]
internal sealed class NativeBufferArray : IDisposable
{
    #region Fields

    private readonly List<NativeBuffer> buffers;
    private BCryptNative.BCRYPT_BUFFERS_NATIVE structure;
    private BCryptNative.CipherStateHandle dataPtr;
    private bool built;
    private bool disposed = false;
    #endregion
    #region Constructors

    public NativeBufferArray(IEnumerable<NativeBuffer> buffers)
    {
        if (buffers == null)
            throw new ArgumentNullException(nameof(buffers));

        // The sequence is copied into a new list, so later changes to the caller's collection are
        // not seen; the NativeBuffer objects themselves are shared.
        this.buffers = new List<NativeBuffer>(buffers);

        this.disposed = false;
    }

    public NativeBufferArray()
        : this(new NativeBuffer[0])
    {
    }

    #endregion
    #region Methods

    /// <summary>
    /// Returns struct version of the <see cref="NativeBufferArray"/> with heap-allocated field pointing to <see cref="NativeBuffer"/> array. [NOT THREAD SAFE]
    /// </summary>
    /// <returns></returns>
    public BCryptNative.BCRYPT_BUFFERS_NATIVE BuildArray()
    {
        if (this.disposed)
            throw new ObjectDisposedException(typeof(NativeBuffer).FullName);

        if (this.built)
            return this.structure;

        this.structure.ulVersion = 0u;

        // With no buffers nothing is allocated: the header reports zero entries and a null
        // pointer, and dataPtr stays null.
        if (this.buffers.Count == 0)
        {
            this.structure.cBuffers = 0;
            this.structure.pBuffers = IntPtr.Zero;
            this.built = true;
            return this.structure;
        }

        this.structure.cBuffers = this.buffers.Count;

        var elementSize = Marshal.SizeOf(typeof(BCryptNative.BCRYPT_BUFFER_NATIVE));

        // One block holds every descriptor in turn; with 3 buffers and an element size of 16
        // bytes, 48 bytes are allocated and the entries sit at offsets 0, 16 and 32.
        this.dataPtr = new BCryptNative.CipherStateHandle(Marshal.AllocHGlobal(elementSize * this.buffers.Count));

        var ptr = this.dataPtr.DangerousGetHandle();
        this.structure.pBuffers = ptr;

        this.buffers.ForEach(b =>
        {
            // fDeleteOld is false because the block is newly allocated and holds no earlier
            // structure.
            Marshal.StructureToPtr(b.BuildStruct(), ptr, false);
            ptr = new IntPtr(ptr.ToInt64() + elementSize);
        });

        this.built = true;

        return this.structure;
    }

    #endregion
    #region IDisposable Implementation
    /// <summary>
    /// Releases resources hold by the <see cref="NativeBufferArray"/> instance.
    /// </summary>
    [SecuritySafeCritical]
    public void Dispose()
    {
        if (this.disposed)
            return;

        // Without a build, this method leaves the buffers undisposed.
        if (this.built)
        {
            this.buffers.ForEach(b => b.Dispose());

            if (this.dataPtr != null)
                this.dataPtr.Dispose();
        }

        this.disposed = true;
    }
    #endregion
}
