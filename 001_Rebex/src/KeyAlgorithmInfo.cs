/*
 * Holds a mutable description of a key: its algorithm id, its curve name and an optional size in
 * bits. The curve starts as an empty string and the size as null, so a new instance reports no
 * curve and no size.
 */
using Rebex.Security.Cryptography;
using System;

internal class KeyAlgorithmInfo
{
	private AsymmetricKeyAlgorithmId algorithmId;

	private string curve;

	private int? keySizeInBits;

	public AsymmetricKeyAlgorithmId AlgorithmId
	{
		get
		{
			return algorithmId;
		}
		set
		{
			algorithmId = value;
		}
	}

	public string Curve
	{
		get
		{
			return curve;
		}
		set
		{
			curve = value;
		}
	}

	public int? KeySizeInBits
	{
		get
		{
			return keySizeInBits;
		}
		set
		{
			keySizeInBits = value;
		}
	}

	public bool HasCurve => !string.IsNullOrEmpty(Curve);

	public KeyAlgorithmInfo()
	{
		Curve = string.Empty;
		KeySizeInBits = null;
	}

	/// <summary>
	/// A missing or non-positive size counts as no size. With Curve "" and size 0 the result is
	/// true, but a size of 256 or any non-empty curve gives false.
	/// </summary>
	public bool HasNeitherCurveNorSize()
	{
		if (!string.IsNullOrEmpty(Curve))
		{
			return false;
		}
		int? size = KeySizeInBits;
		if (!size.HasValue)
		{
			return true;
		}
		return size.GetValueOrDefault() <= 0;
	}

	public override string ToString()
	{
		return String.Format("AlgorithmId: {0}, Curve: {1}, KeySizeInBits: {2}", (object)AlgorithmId, (object)Curve, (object)KeySizeInBits);
	}
}
