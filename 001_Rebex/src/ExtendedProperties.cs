using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Rebex.IO.FileSystem.Internal;

/// <summary>
/// A simple implementation of a thread-safe extended properties implementation.
/// </summary>
internal class ExtendedProperties : IEnumerable, IReadOnlyExtendedProperties
{
	/// <summary>
	/// Name of the extended property key that stores attributes of a node.
	/// </summary>
	public const string AttributesKey = "___Rebex.Vfs_Attributes___";

	/// <summary>
	/// Name of the extended property key that stores date and time information of a node.
	/// </summary>
	public const string DateTimeInfoKey = "___Rebex.Vfs____DateTimeInfo";

	/// <summary>
	/// Name of the extended property key that identifies whether the mounted node represents a root directory.
	/// </summary>
	public const string IsRootDirectoryKey = "___Rebex.Vfs___IsRootDirectory";

	/// <summary>
	/// Name of the extended property key that stores a mount context.
	/// </summary>
	public const string MountContextKey = "___Rebex.MountContext";

	private readonly ConcurrentDictionary<string, object> _propertiesDictionary;

	/// <summary>
	/// Initializes a new instance of the <see cref="ExtendedProperties"/> class.
	/// </summary>
	public ExtendedProperties()
	{
		_propertiesDictionary = new ConcurrentDictionary<string, object>();
	}

	/// <inheritdoc />
	public int Count => _propertiesDictionary.Count;

	/// <inheritdoc />
	public ICollection<string> Keys => _propertiesDictionary.Keys;

	/// <inheritdoc />
	public ICollection<object> Values => _propertiesDictionary.Values;

	/// <inheritdoc />
	public object this[string key]
	{
		get { return _propertiesDictionary[key]; }
		set { _propertiesDictionary[key] = value; }
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return ((IEnumerable)_propertiesDictionary).GetEnumerator();
	}

	/// <inheritdoc />
	public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
	{
		return _propertiesDictionary.GetEnumerator();
	}

	/// <inheritdoc />
	public void SetValue(string key, object value)
	{
		_ = _propertiesDictionary.AddOrUpdate(key, value, (existingKey, existingValue) => value);
	}

	/// <inheritdoc />
	public bool ContainsKey(string key)
	{
		return _propertiesDictionary.ContainsKey(key);
	}

	/// <inheritdoc />
	public bool Remove(string key)
	{
		return _propertiesDictionary.TryRemove(key, out _);
	}

	/// <inheritdoc />
	public Tuple<bool, object> TryGet(string key)
	{
		var found = _propertiesDictionary.TryGetValue(key, out var value);

		return Tuple.Create(found, value);
	}
}
