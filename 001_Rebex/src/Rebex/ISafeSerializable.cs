/*
 * Writes and reads state through a SafeSerializer; the IDeserializationCallback base adds a hook
 * that runs after deserialization.
 */
using System.Runtime.Serialization;

namespace Rebex
{
	internal interface ISafeSerializable : IDeserializationCallback
	{
		void Serialize(SafeSerializer info);

		void Deserialize(SafeSerializer info);
	}
}
