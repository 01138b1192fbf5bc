/*
 * Wraps the early-data extension as a small value type. Parse reads an Extension's bytes as a
 * two-byte length, then reads a four-byte maximum size only when that length is non-zero.
 * ToGeneric turns a value back into a TypedExtension whose write action emits the same layout. The
 * implicit and explicit operators just route to those two methods, and IsPresent separates
 * constructed values from default ones.
 */
using System;
using Rebex.Net.Tls13.HandshakeProtocol.Extensions;
using Rebex.Utils;

internal struct EarlyDataExtension : IEquatable<EarlyDataExtension>
{
	[ReadOnlyField] private bool isPresent;
	[ReadOnlyField] private uint? maxEarlyDataSize;

	public EarlyDataExtension(uint? maxEarlyDataSize)
	{
		// Resets every field before the assignments, which a struct constructor needs; the value
		// is marked present whether or not a size is given.
		this = new EarlyDataExtension();
		if (maxEarlyDataSize == null)
		{
			this.maxEarlyDataSize = null;
		}
		else
		{
			this.maxEarlyDataSize = maxEarlyDataSize;
		}
		isPresent = true;
	}

	// E.4.3. 'maximum_early_data_size' is an uint32 that indicates the maximum
	// amount of 0-RTT data that is allowed to be sent using the
	// ticket.
	// https://tools.ietf.org/html/draft-ietf-tls-tls13-19#appendix-E.4.3
	public bool IsPresent { get { return isPresent; } }
	public uint? MaxEarlyDataSize { get { return maxEarlyDataSize; } }

	public static implicit operator Extension(EarlyDataExtension earlyDataIndication)
	{
		return earlyDataIndication.ToGeneric();
	}

	public static explicit operator EarlyDataExtension(Extension extension)
	{
		return Parse(extension);
	}

	public static EarlyDataExtension Parse(Extension extension)
	{
		if (extension.Type != ExtensionType.EarlyData)
		{
			throw new InvalidCastException();
		}
		IBinaryReader bigEndianReader = new ByteWriter(extension.Data);

		var length = bigEndianReader.ReadUInt16();
		
		
		

		// Any non-zero length reads exactly four bytes, e.g. 00 04 00 00 40 00 yields length 4 and
		// a size of 16384; a zero length leaves the size null.
		uint? maxEarlyDataSize = (length != 0)? (uint?)(bigEndianReader.ReadUInt32()) : (uint?)null;

		// Leftover bytes after the size make the data invalid.
		if (ReaderExtensions.IsAtEnd(bigEndianReader))
		{
			return new EarlyDataExtension(maxEarlyDataSize);
		}
		throw new DecodeErrorException("Invalid raw (byte[]) data for extension.");
	}

	public Extension ToGeneric()
	{
		// A default instance has IsPresent false and is rejected here.
		if (!IsPresent)
		{
			TlsThrowHelper.ThrowInvalidState<EarlyDataExtension>();
		}

		var maxSize = MaxEarlyDataSize;
		var ExtensionLength = (ushort)((maxSize == null) ? 0 : 4);
		Action<ByteWriter> ExtAction = (workingStream =>
		{
			workingStream.WriteUInt16(ExtensionLength);
			if (maxSize != null)
			{
				workingStream.WriteUInt32(maxSize.Value);
			}
		});

		// Uses the constructor without a context, so the resulting Extension's Context is
		// ServerHello.
		return new TypedExtension<EarlyDataExtension>(
			ExtensionType.EarlyData,
			this,
			ExtAction,				
			ExtensionLength);
	}


	public bool Equals(EarlyDataExtension other)
	{
		return IsPresent == other.IsPresent && MaxEarlyDataSize == other.MaxEarlyDataSize;
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
		{
			return false;
		}
		return obj is EarlyDataExtension && Equals((EarlyDataExtension) obj);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			return (IsPresent.GetHashCode()*397)
			       ^ MaxEarlyDataSize.GetHashCode();
		}
	}
}
