/*
 * Native interop helpers for Windows SSPI authentication. NativeStrings owns one block of
 * unmanaged memory from AllocHGlobal and reads and writes values at byte offsets in it. SspiHandle
 * reuses that block for a two-word handle, which the security-context and credential subclasses
 * release through SspiAuthentication before the block is freed. SecBufferList lays out a buffer
 * descriptor and its entry array in one block, and keeps each data buffer alive in a managed array
 * while the list exists. AuthIdentity carries user, domain and password for marshaling, and
 * SspiException reports failures with a numeric code.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Rebex.Security.Authentication;

/// <summary>
/// The struct has sequential layout, so it marshals field by field. Each string goes out as a
/// UTF-16 pointer followed by its length.
/// </summary>
internal struct AuthIdentity
{
	[MarshalAs(UnmanagedType.LPWStr)]
	internal string User;

	internal int UserLength;

	[MarshalAs(UnmanagedType.LPWStr)]
	internal string Domain;

	internal int DomainLength;

	[MarshalAs(UnmanagedType.LPWStr)]
	internal string Password;

	internal int PasswordLength;

	internal int Flags;

	internal AuthIdentity(string user, string password, string domain)
	{
		User = user;
		// Lengths count characters, not bytes, and a null string gives 0.
		UserLength = user != null ? user.Length : 0;
		Password = password;
		PasswordLength = password != null ? password.Length : 0;
		Domain = domain;
		DomainLength = domain != null ? domain.Length : 0;
		Flags = 2;
	}
}

internal class NativeStrings : IDisposable
{
	private int size;

	private nint buffer;

	/// <summary>
	/// Only the constructor sets this, and it sets it to true, so every instance frees its block on
	/// Dispose.
	/// </summary>
	private bool ownsMemory;

	public int Size => size;

	[SecuritySafeCritical]
	public NativeStrings(int size)
	{
		ownsMemory = true;
		this.size = size;
		// AllocHGlobal does not zero the memory, so callers set every field they rely on, as
		// SspiHandle and SecBufferList do.
		buffer = Marshal.AllocHGlobal(size);
	}

	[SecuritySafeCritical]
	public nint GetPointer()
	{
		return buffer;
	}

	/// <summary>
	/// Offsets are in bytes from the start of the block, and these accessors do not check them
	/// against size.
	/// </summary>
	[SecuritySafeCritical]
	public void SetByte(int ofs, byte value)
	{
		Marshal.WriteByte(buffer, ofs, value);
	}

	[SecuritySafeCritical]
	public byte GetByte(int ofs)
	{
		return Marshal.ReadByte(buffer, ofs);
	}

	/// <summary>
	/// The static "At" variants work on any native address, not only on this instance's block.
	/// </summary>
	[SecuritySafeCritical]
	internal static void SetInt64At(nint buff, int ofs, long value)
	{
		Marshal.WriteInt64(buff, ofs, value);
	}

	[SecuritySafeCritical]
	internal static long GetInt64At(nint buff, int ofs)
	{
		return Marshal.ReadInt64(buff, ofs);
	}

	[SecuritySafeCritical]
	public void SetInt64(int ofs, long value)
	{
		Marshal.WriteInt64(buffer, ofs, value);
	}

	[SecuritySafeCritical]
	public long GetInt64(int ofs)
	{
		return Marshal.ReadInt64(buffer, ofs);
	}

	[SecuritySafeCritical]
	public void SetInt32(int ofs, int value)
	{
		Marshal.WriteInt32(buffer, ofs, value);
	}

	[SecuritySafeCritical]
	public int GetInt32(int ofs)
	{
		return Marshal.ReadInt32(buffer, ofs);
	}

	[SecuritySafeCritical]
	public void SetInt16(int ofs, short value)
	{
		Marshal.WriteInt16(buffer, ofs, value);
	}

	[SecuritySafeCritical]
	public short GetInt16(int ofs)
	{
		return Marshal.ReadInt16(buffer, ofs);
	}

	[SecuritySafeCritical]
	internal static void SetIntPtrAt(nint buff, int ofs, nint value)
	{
		Marshal.WriteIntPtr(buff, ofs, value);
	}

	[SecuritySafeCritical]
	internal static nint GetIntPtrAt(nint buff, int ofs)
	{
		return Marshal.ReadIntPtr(buff, ofs);
	}

	[SecuritySafeCritical]
	public void SetIntPtr(int ofs, nint value)
	{
		Marshal.WriteIntPtr(buffer, ofs, value);
	}

	[SecuritySafeCritical]
	public nint GetIntPtr(int ofs)
	{
		return Marshal.ReadIntPtr(buffer, ofs);
	}

	[SecuritySafeCritical]
	internal byte[] GetPrefixedBytes(int ofs)
	{
		// This reads a 32-bit length at ofs and a data pointer one pointer width later, which
		// leaves four bytes between them on 64-bit.
		int num = Marshal.ReadInt32(buffer, ofs);
		if (num <= 0)
		{
			// A zero length returns an empty array without reading the pointer.
			return new byte[num];
		}
		byte[] array = new byte[num];
		nint source = GetIntPtr(ofs + IntPtr.Size);
		Marshal.Copy(source, array, 0, num);
		return array;
	}

	[SecuritySafeCritical]
	public static string PtrToAnsiString(nint buff)
	{
		return Marshal.PtrToStringAnsi(buff);
	}

	[SecuritySafeCritical]
	public static string PtrToAnsiStringLength(nint buff, int len)
	{
		return Marshal.PtrToStringAnsi(buff, len);
	}

	[SecuritySafeCritical]
	internal void CopyFromArray(byte[] data, int arrofs, int count, int ofs)
	{
		// The address arithmetic goes through Int64, so adding the offset works on both 32-bit and
		// 64-bit processes.
		nint ptr = new IntPtr(((IntPtr)buffer).ToInt64() + ofs);
		Marshal.Copy(data, arrofs, ptr, count);
	}

	[SecuritySafeCritical]
	internal void CopyToArray(int ofs, int count, byte[] buff, int buffofs)
	{
		nint ptr = new IntPtr(((IntPtr)buffer).ToInt64() + ofs);
		Marshal.Copy(ptr, buff, buffofs, count);
	}

	public static NativeStrings FromBytes(byte[] data)
	{
		NativeStrings nativeBuffer = new NativeStrings(data.Length);
		nativeBuffer.CopyFromArray(data, 0, data.Length, 0);
		return nativeBuffer;
	}

	public static NativeStrings FromUnicodeString(string str)
	{
		// Stores the UTF-16LE bytes followed by two zero bytes as a terminator. For example, "ab"
		// gives 4 bytes and a 6-byte block.
		byte[] unicodeBytes = Encoding.Unicode.GetBytes(str);
		NativeStrings nativeBuffer = new NativeStrings(unicodeBytes.Length + 2);
		nativeBuffer.CopyFromArray(unicodeBytes, 0, unicodeBytes.Length, 0);
		nativeBuffer.SetInt16(unicodeBytes.Length, 0);
		return nativeBuffer;
	}

	[SecuritySafeCritical]
	public byte[] ToBytes()
	{
		byte[] array = new byte[size];
		Marshal.Copy(buffer, array, 0, size);
		return array;
	}

	public byte[] GetRange(int offset, int length)
	{
		// offset must lie inside the block and offset + length must not pass its end. For example,
		// size 10, offset 8 and length 3 throws, and a zero-size block rejects every call.
		if (offset < 0 || offset >= size)
		{
			throw new ArgumentOutOfRangeException("offset");
		}
		if (offset + length > size)
		{
			throw new ArgumentOutOfRangeException("len");
		}
		byte[] array = new byte[length];
		CopyToArray(offset, length, array, 0);
		return array;
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	[SecuritySafeCritical]
	protected virtual void Dispose(bool disposing)
	{
		// Because buffer is zeroed afterwards, a second Dispose, or the finalizer after Dispose,
		// does nothing.
		if (!(buffer != IntPtr.Zero))
		{
			return;
		}
		if (ownsMemory)
		{
			Marshal.FreeHGlobal(buffer);
		}
		buffer = IntPtr.Zero;
	}

	~NativeStrings()
	{
		Dispose(disposing: false);
	}
}

internal abstract class SspiHandle : NativeStrings
{
	/// <summary>
	/// Two pointer-width words hold the native handle. They are zeroed at once so an unused handle
	/// reads as empty.
	/// </summary>
	public SspiHandle()
		: base(IntPtr.Size * 2)
	{
		ClearHandles();
	}

	public bool IsEmpty
	{
		get
		{
			nint lower = GetIntPtr(0);
			nint upper = GetIntPtr(IntPtr.Size);
			if (lower == IntPtr.Zero)
			{
				return upper == IntPtr.Zero;
			}
			return false;
		}
	}

	public void ClearHandles()
	{
		SetIntPtr(0, IntPtr.Zero);
		SetIntPtr(IntPtr.Size, IntPtr.Zero);
	}
}

internal class SecurityContextHandle : SspiHandle
{
	[SecuritySafeCritical]
	protected override void Dispose(bool disposing)
	{
		// The SSPI handle is deleted while the block still exists, because base.Dispose frees the
		// memory GetPointer refers to. Clearing the handle afterwards keeps a repeated call from
		// releasing it twice.
		if (GetPointer() != IntPtr.Zero && !IsEmpty)
		{
			SspiAuthentication.DeleteSecurityContext(GetPointer());
			ClearHandles();
		}
		base.Dispose(disposing);
	}

	public SecurityContextHandle()
	{
	}
}

internal class CredentialHandle : SspiHandle
{
	[SecuritySafeCritical]
	protected override void Dispose(bool disposing)
	{
		// Uses the same order as the context handle: release the credentials, clear the handle,
		// then free the block.
		if (GetPointer() != IntPtr.Zero && !IsEmpty)
		{
			SspiAuthentication.FreeCredentialsHandle(GetPointer());
			ClearHandles();
		}
		base.Dispose(disposing);
	}

	public CredentialHandle()
	{
	}
}

/// <summary>
/// Mirrors one native buffer entry: byte size, buffer type and data pointer, in that order. The
/// constructor leaves size at 0.
/// </summary>
internal struct SecBuffer
{
	private int size;

	private int bufferType;

	private nint buffer;

	public SecBuffer(nint buffer, int bufferType)
	{
		size = 0;
		this.bufferType = bufferType;
		this.buffer = buffer;
	}
}

internal class SecBufferList
{
	/// <summary>
	/// One native block holding a descriptor header followed by count entries, each _objSize bytes
	/// long.
	/// </summary>
	private readonly NativeStrings _buffer;

	/// <summary>
	/// Keeps the native copy of each assigned buffer, so its memory stays allocated while its
	/// pointer sits in the entry.
	/// </summary>
	private readonly NativeStrings[] _buffers;

	private int _objSize;

	private SecBufferList()
	{
		_buffer = null;
		_buffers = new NativeStrings[0];
	}

	/// <summary>
	/// Has no native block, so GetPointer returns zero and every index throws because _buffers is
	/// empty.
	/// </summary>
	public static SecBufferList Empty => new SecBufferList();

	public SecBufferList(int count)
	{
		if (count < 1)
		{
			throw new ArgumentOutOfRangeException("count");
		}
		// The header and each entry are two 32-bit ints plus a pointer: 16 bytes on 64-bit and 12
		// on 32-bit. For example, count 2 on 64-bit gives 48 bytes, with entries at offsets 16 and
		// 32.
		_objSize = 8 + IntPtr.Size;
		_buffer = new NativeStrings(_objSize + count * _objSize);
		// The header holds a version field of 0, the entry count, and then a pointer to the first
		// entry, which sits right after the header.
		_buffer.SetInt32(0, 0);
		_buffer.SetInt32(4, count);
		IntPtr num = _buffer.GetPointer();
		_buffer.SetIntPtr(8, new IntPtr(num.ToInt64() + _objSize));
		_buffers = new NativeStrings[count];
		// Every entry starts with size 0, type 0 and a null pointer.
		for (int i = 0; i < count; i++)
		{
			int num2 = _objSize + _objSize * i;
			_buffer.SetInt32(num2, 0);
			_buffer.SetInt32(num2 + 4, 0);
			_buffer.SetIntPtr(num2 + 8, IntPtr.Zero);
		}
	}

	public nint GetPointer()
	{
		if (_buffer == null)
		{
			return IntPtr.Zero;
		}
		return _buffer.GetPointer();
	}

	public void SetBuffer(int index, int bufferType, byte[] data)
	{
		if (index < 0 || index >= _buffers.Length)
		{
			throw new ArgumentOutOfRangeException("index");
		}
		nint num;
		int num2;
		// The data is copied into its own native block. Null leaves the entry with size 0 and a
		// null pointer.
		if (data != null)
		{
			num2 = data.Length;
			NativeStrings nativeBuffer = NativeStrings.FromBytes(data);
			_buffers[index] = nativeBuffer;
			num = nativeBuffer.GetPointer();
		}
		else
		{
			num2 = 0;
			_buffers[index] = null;
			num = IntPtr.Zero;
		}
		int num3 = _objSize + _objSize * index;
		_buffer.SetInt32(num3, num2);
		_buffer.SetInt32(num3 + 4, bufferType);
		_buffer.SetIntPtr(num3 + 8, num);
	}

	[SecuritySafeCritical]
	public byte[] GetBuffer(int index)
	{
		if (index < 0 || index >= _buffers.Length)
		{
			throw new ArgumentOutOfRangeException("index");
		}
		int num = _objSize + _objSize * index;
		// Size and pointer are read back from the entry, so values a native call changed are seen.
		// A null pointer gives null rather than an empty array.
		int num2 = _buffer.GetInt32(num);
		nint source = _buffer.GetIntPtr(num + 8);
		if (source == IntPtr.Zero)
		{
			return null;
		}
		byte[] array = new byte[num2];
		Marshal.Copy(source, array, 0, num2);
		return array;
	}
}

namespace Rebex.Security.Authentication
{
	/// <summary>
	/// Carries the message and the numeric status code, which ExternalException exposes as
	/// ErrorCode.
	/// </summary>
	public class SspiException : ExternalException
	{
		internal SspiException(string message, int code)
			: base(message, code)
		{
		}
	}
}
