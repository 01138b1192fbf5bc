/*
 * Holds shared text messages, a node-name format and integer state codes 0 to 7 for dataflow
 * nodes, plus one counter, shared across the process, that hands out node ids.
 */
using System.Threading;

internal abstract class DataflowNodeBase
{
	public const string CriticalErrorFormat = "Critical dataflow error - {0}. Next node {1} is completed.";

	public const int DataflowStateCodeZero = 0;

	public const int Starting = 1;

	public const int DataflowStateCodeTwo = 2;

	public const int DataflowStateCodeThree = 3;

	public const int DataflowStateCodeFour = 4;

	public const int Disposed = 5;

	public const int DataflowStateCodeSix = 6;

	public const int DataflowStateCodeSeven = 7;

	public const string CannotStartNodeMessage = "Could not start node. ";

	public const string CannotStopNodeMessage = "Could not stop node. Ensure that node was started. ";

	public const string CannotAddItemMessage = "Could not add item. Node does not running.";

	public const string NodeNameFmt = "Node:{0} - Id: #{1}";

	private static int uniqueCounter;

	/// <summary>
	/// Interlocked.Increment keeps ids unique even when nodes are created on several threads at
	/// once; the first id is 1, and after int.MaxValue the counter wraps to int.MinValue.
	/// </summary>
	protected static int NextId()
	{
		return Interlocked.Increment(ref uniqueCounter);
	}
}
