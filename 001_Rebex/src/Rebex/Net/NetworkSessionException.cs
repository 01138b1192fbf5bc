using System;
using System.Runtime.Serialization;

namespace Rebex.Net
{
	/// <summary>
	/// Base of the exceptions a network session throws. The status and the protocol's own code and
	/// message are kept in the exception's Data, so they survive serialization.
	/// </summary>
	[Serializable]
	public class NetworkSessionException : Exception
	{
		private const string StatusKey = "Status";
		private const string ProtocolCodeKey = "ProtocolCode";
		private const string ProtocolMessageKey = "ProtocolMessage";

		protected NetworkSessionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public NetworkSessionException(string message) : base(message)
		{
		}

		public NetworkSessionException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public NetworkSessionExceptionStatus Status
		{
			get
			{
				object value = Data[StatusKey];
				if (value is NetworkSessionExceptionStatus)
					return (NetworkSessionExceptionStatus)value;
				return NetworkSessionExceptionStatus.UnclassifiableError;
			}
			protected set
			{
				Data[StatusKey] = value;
			}
		}

		public string ProtocolCode
		{
			get { return Data[ProtocolCodeKey] as string; }
			protected set { Data[ProtocolCodeKey] = value; }
		}

		public string ProtocolMessage
		{
			get { return Data[ProtocolMessageKey] as string; }
			protected set { Data[ProtocolMessageKey] = value; }
		}
	}
}
