/*
 * Saves and restores an ISafeSerializable target as named values in a MemoryStream that travels
 * with this object. When the storage is serialized it calls WriteState, which has the target call
 * AddValue, writing each key and value with BinaryFormatter. Deserialize rewinds that stream,
 * loads every pair into a dictionary, and lets the target fetch them through GetValue. The
 * constructor picks the storage: an ISerializable wrapper or an Exception-based object using the
 * safe-serialization event.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Security;

namespace Rebex
{
	[Serializable]
	internal partial class SafeSerializer
	{
		/// <summary>
		/// Gives the serializer one stream to fill or read, and lets a deserialized storage be
		/// re-attached to its owner.
		/// </summary>
		interface IStorage
		{
			void SetOwner(SafeSerializer owner);
			MemoryStream Data { get; }
		}

		[Serializable]
		private class NullObject
		{
		}

		[Serializable]
		private class SimpleStorage: IStorage, ISerializable
		{
			private MemoryStream _data;

			[NonSerialized]
			private SafeSerializer _owner;

			public SimpleStorage(SafeSerializer owner)
			{
				this._owner = owner;
				this._data = new MemoryStream();
			}

			void IStorage.SetOwner(SafeSerializer owner)
			{
				this._owner = owner;
			}

			MemoryStream IStorage.Data
			{
				get { return this._data; }
			}

			/// <summary>
			/// Rebuilds the stream from the saved byte array; the owner stays unset until
			/// Deserialize calls SetOwner.
			/// </summary>
			protected SimpleStorage(SerializationInfo info, StreamingContext context)
			{
				byte[] data = (byte[])info.GetValue("data", typeof(byte[]));
				this._data = new System.IO.MemoryStream(data);
			}

			[SecurityCritical]
			void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
			{
				// Has the owner write the target's current values into _data before those bytes
				// are copied out.
				this._owner.WriteState();
				byte[] data = this._data.ToArray();

				// A fresh stream keeps the next serialization from appending to this pass's data.
				this._data = new MemoryStream();
				info.AddValue("data", data);
			}
		}

		[Serializable]
		private partial class PseudoExceptionStorage: Exception, IStorage
		{
			[NonSerialized]
			private SerializationData _data;
			[NonSerialized]
			private SafeSerializer _owner;

			/// <summary>
			/// On the safe-serialization event, it fills the current data from the target, hands
			/// that data to the runtime, and starts a new empty data object for the next pass.
			/// </summary>
			private void OnSerializeObjectState(object sender, System.Runtime.Serialization.SafeSerializationEventArgs e)
			{
				SafeSerializer owner = this._owner;

				owner.WriteState();
				e.AddSerializedState(this._data);
				this._data = new SerializationData();
			}

			public void SetOwner(SafeSerializer owner)
			{
				this._owner = owner;
			}

			public MemoryStream Data
			{
				get { return this._data._stream; }
			}

			[Serializable]
			private class SerializationData: ISafeSerializationData
			{
				public MemoryStream _stream;

				public SerializationData()
				{
					this._stream = new MemoryStream();
				}

				/// <summary>
				/// After deserialization, this puts the data object back into the rebuilt
				/// exception, so Data reads the saved stream.
				/// </summary>
				void ISafeSerializationData.CompleteDeserialization(object deserialized)
				{
					((PseudoExceptionStorage)deserialized)._data = this;
				}
			}
		}

		/// <summary>
		/// This is the only field not marked NonSerialized, so it alone carries the saved values.
		/// </summary>
		IStorage _storage;
		[NonSerialized]
		private ISafeSerializable _target;
		[NonSerialized]
		private MemoryStream _stream;
		[NonSerialized]
		private Dictionary<string, object> _values;
		[NonSerialized]
		private BinaryFormatter _formatter;

		private IStorage CreateStorage()
		{
			return new SimpleStorage(this);
		}

		public SafeSerializer(ISafeSerializable target)
		{
			this._target = target;

			if (ArgumentValidation.UseSystemDefaults)
				this._storage = this.CreateStorage();
			else
				this._storage = new PseudoExceptionStorage(this);

			this.Initialize();
		}

		/// <summary>
		/// _stream is set only while the target's Serialize runs, so AddValue works only from
		/// inside that call.
		/// </summary>
		private void WriteState()
		{
			MemoryStream stream = this._storage.Data;
			this._stream = stream;
			this.ClearValues();
			this._target.Serialize(this);
			this._stream = null;
		}

		public SafeSerializer Deserialize(ISafeSerializable target)
		{
			IStorage storage = this._storage;
			storage.SetOwner(this);
			this._target = target;
			this.Initialize();
			MemoryStream stream = storage.Data;
			stream.Position = 0;
			this.ReadValues(stream);
			this._target.Deserialize(this);
			// Emptying the stream and dictionary means the saved values are read once; the
			// returned object is a new serializer for the target.
			stream.SetLength(0);
			this.ClearValues();
			return new SafeSerializer(target);
		}

		private void Initialize()
		{
			this._values = new Dictionary<string, object>();
			this._formatter = new BinaryFormatter();
		}

		private void ClearValues()
		{
			this._values.Clear();
		}

		private void ReadValues(Stream stream)
		{
			// Each pair is read key first, then value, until the stream ends; a repeated key makes
			// Dictionary.Add throw.
			while (stream.Position < stream.Length)
			{
				string key = (string)this._formatter.Deserialize(stream);
				object value = this._formatter.Deserialize(stream);
				this._values.Add(key, value);
			}
		}

		public void AddValue(string key, object value)
		{
			if (this._values.ContainsKey(key))
				throw new InvalidOperationException("Key already exists.");

			if (value == null)
				value = new NullObject();

			// Only the key is recorded here, to catch duplicates; the value goes straight to the
			// stream.
			this._values.Add(key, null);
			this._formatter.Serialize(this._stream, key);
			this._formatter.Serialize(this._stream, value);
		}

		public T GetValue<T>(string key)
		{
			return (T)this.GetValueOfType(key, typeof(T));
		}

		public object GetValueOfType(string key, Type type)
		{
			object value = this._values[key];

			// A null entry comes from AddValue, not from the stream.
			if (value == null)
				throw new InvalidOperationException("Unexpected serialized data.");

			if (value is NullObject)
			{
				value = null;

				// For example, a NullObject read as int? yields null, but read as int throws.
				if (type.IsValueType && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)))
					throw new InvalidOperationException(String.Format("Value type {0} is unexpected for actual null value.", type.FullName));
			}
			else
			{
				// For example, a stored string read as object is accepted, while read as int it is
				// rejected.
				if (!type.IsAssignableFrom(value.GetType()))
					throw new InvalidOperationException(String.Format("Unexpected type {0}.", type.FullName));
			}

			return value;
		}
	}
}
