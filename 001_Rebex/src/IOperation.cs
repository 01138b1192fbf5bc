/*
 * A unit of work that can be started, stopped or failed, with a Completion task, a label and child
 * operations.
 */
using System;
using System.Threading.Tasks;

internal interface IOperation
{
	System.Collections.Generic.IEnumerable<IOperation> Children { get; }

	string Label { get; set; }

	void Start();

	void Stop();

	void Fail(System.Exception exception);

	Task Completion { get; }
}
