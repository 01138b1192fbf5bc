using System;

namespace Rebex.Utils
{
	/// <summary>
	/// Content that hands itself out as a sequence of array segments, one call of the action per
	/// segment, in order.
	/// </summary>
	internal interface IForEachSegment<T>
	{
		void ForEachSegment(Action<ArraySegment<T>> action);
	}
}
