/*
 * Read-only keyed property bag: look up a value by string key, list the keys and values, test for
 * a key, and enumerate key-value pairs.
 */
using System.Collections.Generic;

namespace Rebex.IO.FileSystem.Internal
{
	internal interface IReadOnlyExtendedProperties
	{
		object this[string key] { get; }

		ICollection<string> Keys { get; }

		ICollection<object> Values { get; }

		bool ContainsKey(string key);

		IEnumerator<KeyValuePair<string, object>> GetEnumerator();
	}
}
