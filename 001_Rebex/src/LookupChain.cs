using System;
using System.Collections.Generic;

/// <summary>
/// An ordered list of lookups: each takes a name and gives a function for it, or null when the
/// name is not its own. The chain asks them in order and uses the first function it gets.
/// </summary>
internal class LookupChain<T>
{
	private readonly Func<string, Func<string, T>>[] lookups;

	public LookupChain(IEnumerable<Func<string, Func<string, T>>> lookups)
	{
		if (lookups == null)
			throw new ArgumentNullException("lookups");
		this.lookups = new List<Func<string, Func<string, T>>>(lookups).ToArray();
	}

	/// <summary>
	/// The function the first lookup that knows <paramref name="name"/> gives; when none does,
	/// a function that returns the default value (null).
	/// </summary>
	public Func<string, T> rhck(string name)
	{
		foreach (Func<string, Func<string, T>> lookup in lookups)
		{
			Func<string, T> found = lookup(name);
			if (found != null)
				return found;
		}
		return key => default(T);
	}
}
