/*
 * Exposes an ILogWriter through a read-only property.
 */
namespace Rebex
{
	public interface ILogWriterProvider
	{
		ILogWriter LogWriter { get; }
	}
}
