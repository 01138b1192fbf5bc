using System;

/// <summary>
/// The name of a key exchange group's curve as the key generator knows it (e.g. "secp256r1").
/// </summary>
internal sealed class NameValue
{
	private readonly string name;

	public NameValue(string name)
	{
		if (name == null)
			throw new ArgumentNullException("name");
		this.name = name;
	}

	public static explicit operator string(NameValue value)
	{
		return value == null ? null : value.name;
	}

	public override string ToString()
	{
		return name;
	}
}
