/*
 * Checks that transfer-setting enum values are among the members each method lists, and otherwise
 * throws the exception built by ArgumentErrors.poje from the parameter name, the value and an
 * "Invalid enum value." message. Each method stands alone and returns normally only for a listed
 * member. CoalesceEnum instead swaps a zero-valued enum for a fallback.
 */
using System;

using Rebex;
using Rebex.IO;

internal static class EnumValidation
{
	/// <summary>
	/// The struct constraint also admits non-enum structs, so the run-time IsEnum check is what
	/// rejects them. For an enum, default(TEnum) is the member with value zero, so a zero input
	/// returns defaultValue, and any other value, named or not, comes back unchanged.
	/// </summary>
	public static TEnum CoalesceEnum<TEnum>(TEnum value, TEnum defaultValue) where TEnum : struct
	{
		bool isEnum = typeof(TEnum).IsEnum;
		if (!isEnum)
		{
			throw new ArgumentException("Not an enum.", "value");
		}
		TEnum empty = default(TEnum);
		if (value.Equals(empty))
		{
			return defaultValue;
		}
		return value;
	}

	public static void ValidateTimeComparisonGranularity(TimeComparisonGranularity value, string paramName)
	{
		TimeComparisonGranularity granularity = value;
		switch (granularity)
		{
			case TimeComparisonGranularity.None:
			case TimeComparisonGranularity.Seconds:
			case TimeComparisonGranularity.TwoSeconds:
			case TimeComparisonGranularity.Days:
				return;
		}
		// Reached for any value outside the listed cases, such as an integer cast to the enum that
		// names no member.
		throw ArgumentErrors.ArgumentOutOfRange(paramName, value, "Invalid enum value.");
	}

	public static void ValidateTraversalMode(TraversalMode value, string paramName)
	{
		TraversalMode mode = value;
		switch (mode)
		{
			case TraversalMode.Recursive:
			case TraversalMode.NonRecursive:
			case TraversalMode.MatchFilesShallow:
			case TraversalMode.MatchFilesDeep:
				return;
		}
		throw ArgumentErrors.ArgumentOutOfRange(paramName, value, "Invalid enum value.");
	}

	public static void ValidateTransferMethod(TransferMethod value, string paramName)
	{
		TransferMethod method = value;
		switch (method)
		{
			case TransferMethod.Copy:
			case TransferMethod.Move:
				return;
		}
		throw ArgumentErrors.ArgumentOutOfRange(paramName, value, "Invalid enum value.");
	}

	public static void ValidateActionOnExistingFiles(ActionOnExistingFiles value, string paramName)
	{
		ActionOnExistingFiles action = value;
		switch (action)
		{
			case ActionOnExistingFiles.ThrowException:
			case ActionOnExistingFiles.SkipAll:
			case ActionOnExistingFiles.OverwriteAll:
			case ActionOnExistingFiles.OverwriteOlder:
			case ActionOnExistingFiles.OverwriteDifferentSize:
			case ActionOnExistingFiles.ResumeIfPossible:
			case ActionOnExistingFiles.Rename:
			case ActionOnExistingFiles.OverwriteDifferentChecksum:
				return;
		}
		throw ArgumentErrors.ArgumentOutOfRange(paramName, value, "Invalid enum value.");
	}

	public static void ValidateLinkProcessingMode(LinkProcessingMode value, string paramName)
	{
		LinkProcessingMode mode = value;
		switch (mode)
		{
			case LinkProcessingMode.FollowLinks:
			case LinkProcessingMode.SkipLinks:
			case LinkProcessingMode.ThrowExceptionOnLinks:
				return;
		}
		throw ArgumentErrors.ArgumentOutOfRange(paramName, value, "Invalid enum value.");
	}

	public static void ValidateLinkType(LinkType value, string paramName)
	{
		LinkType linkType = value;
		switch (linkType)
		{
			case LinkType.Symbolic:
			case LinkType.Hard:
				return;
		}
		throw ArgumentErrors.ArgumentOutOfRange(paramName, value, "Invalid enum value.");
	}

	public static void ValidateMoveMode(MoveMode value, string paramName)
	{
		MoveMode mode = value;
		switch (mode)
		{
			case MoveMode.All:
			case MoveMode.FilesOnly:
				return;
		}
		throw ArgumentErrors.ArgumentOutOfRange(paramName, value, "Invalid enum value.");
	}

	public static void ValidateItemDateTimes(ItemDateTimes value, string paramName)
	{
		// Only the lowest three bits may be set because -8 masks every higher bit: 5 (binary 101)
		// passes, 8 or 12 fails, and 0 passes.
		bool valid = (value & (ItemDateTimes)(-8)) == 0;
		if (!valid)
		{
			throw ArgumentErrors.ArgumentOutOfRange(paramName, value, "Invalid enum value.");
		}
	}
}
