/*
 * Null-checked wrappers that turn a MethodInfo into a delegate, either unbound or bound to a given
 * target, and look up a type's public constructor that takes no parameters.
 */
using System;
using System.Reflection;

internal static class ReflectionExtensions
{
	public static Delegate ToDelegate(this MethodInfo methodInfo, Type delegateType)
	{
		ArgumentValidation.NotNull(methodInfo, "methodInfo");
		ArgumentValidation.NotNull(delegateType, "delegateType");
		return Delegate.CreateDelegate(delegateType, methodInfo);
	}

	public static Delegate ToBoundDelegate(this MethodInfo methodInfo, Type delegateType, object target)
	{
		ArgumentValidation.NotNull(methodInfo, "methodInfo");
		ArgumentValidation.NotNull(delegateType, "delegateType");
		return Delegate.CreateDelegate(delegateType, target, methodInfo);
	}

	public static ConstructorInfo GetParameterlessConstructor(this Type type)
	{
		ArgumentValidation.NotNull(type, "type");
		// GetConstructor returns null when the type has no such public constructor.
		return type.GetConstructor(new Type[0]);
	}
}
