/*
 * Builds a TlsException that wraps a cause and is marked as raised locally.
 */
using System;

namespace Rebex.Net
{
	public partial class TlsException
	{
		public TlsException(string message, Exception innerException)
			: base(message, innerException)
		{
			IsRemote = false;
		}
	}
}
