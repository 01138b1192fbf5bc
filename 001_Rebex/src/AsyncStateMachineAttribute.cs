/*
 * Marks a method with a builder type, which the base attribute stores from the constructor
 * argument.
 */
using System;

#pragma warning disable 1591

[AttributeUsage(AttributeTargets.Method, Inherited = false)]
internal sealed class AsyncStateMachineAttribute : BuilderAttribute
{
	public AsyncStateMachineAttribute(Type builderType)
		: base(builderType)
	{
	}
}
