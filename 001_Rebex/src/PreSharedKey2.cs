/*
 * Wraps non-empty pre-shared key bytes and converts implicitly to Secret or Ikm. A default
 * instance is invalid, and either conversion from it throws an invalid-state error.
 */
using System;

internal struct PreSharedKey2
{
	[Rebex.Utils.ReadOnlyField] ByteSegment<byte> value;
	[Rebex.Utils.ReadOnlyField] bool valid;
	public PreSharedKey2(ByteSegment<byte> pskValue)
	{
		// Assigns every field first, which a struct constructor needs before it may call the
		// property setters.
		this = default(PreSharedKey2);
		if (pskValue.IsEmpty)
			throw new System.ArgumentException("pskValue");
		PskValue = pskValue;
		IsValid = true;
	}
	public bool IsValid { get { return valid; } set { valid = value; } }
	public ByteSegment<byte> PskValue { get { return value; } private set { this.value = value; } }
	public static implicit operator Secret(PreSharedKey2 psk)
	{
		if (!psk.IsValid)
			TlsThrowHelper.ThrowInvalidState<PreSharedKey2>();
		return (new Secret(psk.PskValue));
	}
	public static implicit operator Ikm(PreSharedKey2 psk)
	{
		if (!psk.IsValid)
			TlsThrowHelper.ThrowInvalidState<PreSharedKey2>();
		return (new Ikm(psk.PskValue));
	}
}
