using System;
using System.Collections.Generic;

namespace Rebex.Net
{
	/// <summary>
	/// HTTP header fields in the order they were added. Every change also goes through the protected
	/// hooks, which a subclass (WebHeaderAdapter) mirrors elsewhere.
	/// </summary>
	public class HttpHeaders
	{
		private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public int Count => fields.Count;

		/// <summary>
		/// The last value of the field, or null; setting replaces every value of the field.
		/// </summary>
		public string this[string name]
		{
			get
			{
				for (int i = fields.Count - 1; i >= 0; i--)
					if (string.Equals(fields[i].Key, name, StringComparison.OrdinalIgnoreCase))
						return fields[i].Value;
				return null;
			}
			set
			{
				fields.RemoveAll(field => string.Equals(field.Key, name, StringComparison.OrdinalIgnoreCase));
				fields.Add(new KeyValuePair<string, string>(name, value));
				SetHeader(name, value);
			}
		}

		public void Add(string name, string value)
		{
			fields.Add(new KeyValuePair<string, string>(name, value));
			AddHeader(name, value);
		}

		public void Clear()
		{
			fields.Clear();
			ClearHeaders();
		}

		protected virtual void AddHeader(string name, string value)
		{
		}

		protected virtual void SetHeader(string name, string value)
		{
		}

		protected virtual void ClearHeaders()
		{
		}
	}
}
