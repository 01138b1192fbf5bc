/*
 * Method-only, non-inherited attribute that records one builder Type, readable through BuilderType
 * and set only by the constructor.
 */
using System;

#pragma warning disable 1591

[AttributeUsage(AttributeTargets.Method, Inherited = false)]
internal class BuilderAttribute : Attribute
{
	private Type _builderType;

	public Type BuilderType
	{
		get { return this._builderType; }
		private set { this._builderType = value; }
	}

	public BuilderAttribute(Type builderType)
	{
		this.BuilderType = builderType;
	}
}
