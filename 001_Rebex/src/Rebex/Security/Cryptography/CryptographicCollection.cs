/*
 * Keeps items in a List<T> and routes every public IList<T> write through an internal virtual hook
 * (AddItem, InsertItem, SetItem, RemoveItem, RemoveItemAt, ClearItems) that derived classes can
 * override. Each write hook first runs ValidateItem, which by default rejects null, then checks
 * the one-way read-only flag set by MarkReadOnly, and only then changes the list. Reads such as
 * Contains, IndexOf, CopyTo, the indexer getter and enumeration go straight to the list with no
 * checks. Entries hands internal code the same list, so writes through it skip both checks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;

using Rebex.Security.Cryptography.Asn1;

namespace Rebex.Security.Cryptography
{
	/// <summary>Abstract object representing generic cryptographic collection.</summary>
	/// <conditional value="!target_monodroid" />
	public abstract class CryptographicCollection<T> : CryptographicCollection, IList<T>, ICollection<T>
	{
		// Fields.
		private readonly List<T> items;
		/// <summary>
		/// Only MarkReadOnly changes this flag, and it only sets it to true, so a collection never
		/// becomes writable again.
		/// </summary>
		private bool isReadOnly;

		internal CryptographicCollection(Asn1Type type)
			: base(type, new List<T>())
		{
			// The cast works only while meog holds a List<T>, such as the one passed to the base
			// constructor above.
			items = (List<T>)meog;
		}

		/// <summary>
		/// Gives the live list, not a copy, so decoders can append children even after
		/// MarkReadOnly.
		/// </summary>
		internal IList<T> Entries
		{
			get { return items; }
		}

		internal void MarkReadOnly()
		{
			isReadOnly = true;
		}

		internal void EnsureWritable()
		{
			if (isReadOnly)
				throw new CryptographicException("Collection is read-only.");
		}

		/// <summary>
		/// Item validation comes before the read-only check in every write hook, so a null item on
		/// a read-only collection raises ArgumentNullException rather than CryptographicException.
		/// </summary>
		internal virtual void ValidateItem(T item, string paramName)
		{
			if (item == null)
				throw new ArgumentNullException(paramName);
		}


		/// <include file='CryptographicCollection.doc.xml' path='/doc/cryptographiccollection/readonly/*'/>
		public bool IsReadOnly
		{
			get { return isReadOnly; }
		}

		/// <include file='CryptographicCollection.doc.xml' path='/doc/cryptographiccollection/add/*'/>
		public void Add(T item)
		{
			AddItem(item);
		}

		internal virtual void AddItem(T item)
		{
			ValidateItem(item, "item");

			EnsureWritable();

			items.Add(item);
		}

		/// <include file='CryptographicCollection.doc.xml' path='/doc/cryptographiccollection/clear/*'/>
		public void Clear()
		{
			ClearItems();
		}

		internal virtual void ClearItems()
		{
			EnsureWritable();

			items.Clear();
		}

		/// <include file='CryptographicCollection.doc.xml' path='/doc/cryptographiccollection/contains/*'/>
		public bool Contains(T item)
		{
			// Matching uses the default equality comparer of T, not raw certificate bytes.
			return items.Contains(item);
		}

		/// <include file='CryptographicCollection.doc.xml' path='/doc/cryptographiccollection/indexof/*'/>
		public int IndexOf(T item)
		{
			return items.IndexOf(item);
		}

		/// <include file='CryptographicCollection.doc.xml' path='/doc/cryptographiccollection/copyto/*'/>
		public void CopyTo(T[] array, int index)
		{
			items.CopyTo(array, index);
		}

		/// <include file='CryptographicCollection.doc.xml' path='/doc/cryptographiccollection/remove/*'/>
		public bool Remove(T item)
		{
			return RemoveItem(item);
		}

		internal virtual bool RemoveItem(T item)
		{
			EnsureWritable();

			return items.Remove(item);
		}

		/// <include file='CryptographicCollection.doc.xml' path='/doc/cryptographiccollection/removeat/*'/>
		public void RemoveAt(int index)
		{
			RemoveItemAt(index);
		}

		internal virtual void RemoveItemAt(int index)
		{
			EnsureWritable();

			// An index outside the list raises ArgumentOutOfRangeException from List<T>, after the
			// read-only check has passed.
			items.RemoveAt(index);
		}

		/// <include file='CryptographicCollection.doc.xml' path='/doc/cryptographiccollection/insert/*'/>
		public void Insert(int index, T item)
		{
			InsertItem(index, item);
		}

		internal virtual void InsertItem(int index, T item)
		{
			ValidateItem(item, "item");

			EnsureWritable();

			items.Insert(index, item);
		}

		/// <include file='CryptographicCollection.doc.xml' path='/doc/cryptographiccollection/item/*'/>
		public T this[int index]
		{
			get
			{
				return items[index];
			}
			set
			{
				SetItem(index, value);
			}
		}

		internal virtual void SetItem(int index, T value)
		{
			// The setter reports a null as parameter "value", while Add and Insert report "item".
			ValidateItem(value, "value");

			EnsureWritable();

			items[index] = value;
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <include file='CryptographicCollection.doc.xml' path='/doc/cryptographiccollection/getenumerator/*'/>
		public new IEnumerator<T> GetEnumerator()
		{
			// Changing the list while this enumerator is in use makes the next step throw
			// InvalidOperationException.
			return items.GetEnumerator();
		}
	}
}
