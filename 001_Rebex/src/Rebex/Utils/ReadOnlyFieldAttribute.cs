/*
 * Marker attribute with no members, allowed only on fields.
 */
using System;

namespace Rebex.Utils
{
	[AttributeUsage(AttributeTargets.Field)]
	public class ReadOnlyFieldAttribute : Attribute
	{
	}
}
