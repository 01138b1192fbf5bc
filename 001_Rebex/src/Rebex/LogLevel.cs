/*
 * Log levels that rise in steps of ten with severity; Off is int.MaxValue, which is higher than
 * every other level.
 */
namespace Rebex
{
	public enum LogLevel
	{
		Verbose = 10,
		Debug = 20,
		Info = 30,
		Error = 40,
		Off = int.MaxValue
	}
}
