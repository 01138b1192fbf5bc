using System.Runtime.Serialization;

namespace Rebex
{
	// The constructor of the exception-based storage of Rebex/SafeSerializer.cs: its state travels
	// as the exception's safe serialization data, which OnSerializeObjectState supplies.
	internal partial class SafeSerializer
	{
		private partial class PseudoExceptionStorage
		{
			public PseudoExceptionStorage(SafeSerializer owner)
			{
				this._owner = owner;
				this._data = new SerializationData();
				this.SerializeObjectState += this.OnSerializeObjectState;
			}
		}
	}
}
