/*
 * Converts batch operation steps into traversal, delete and transfer progress states, and
 * normalizes and inspects path strings. NormalizePath does the path work, and IsDotSegmentPath
 * calls it only for its two out flags and discards the rewritten path.
 */
using System;
using Rebex.IO;

internal static class PathUtility
{
	public static TraversingState ToTraversingState(ErrorCode step)
	{
		switch (step)
		{
		// Code00 maps to the enum's zero value, and any step not listed throws ArgumentException.
		case ErrorCode.Code00:
			return default(TraversingState);
		case ErrorCode.Code01:
			return TraversingState.HierarchyRetrieving;
		case ErrorCode.Code02:
			return TraversingState.HierarchyRetrieved;
		case ErrorCode.Code16:
			return TraversingState.DirectoryRetrieving;
		case ErrorCode.Code17:
			return TraversingState.DirectoryRetrieved;
		default:
			throw new ArgumentException("Invalid BatchOperationStep to convert.", "step");
		}
	}

	public static DeleteProgressState ToDeleteProgressState(ErrorCode step)
	{
		switch (step)
		{
		// Code04, Code09 and Code20 also appear in the transfer mapping, each with its own state
		// there.
		case ErrorCode.Code00:
			return default(DeleteProgressState);
		case ErrorCode.Code04:
			return DeleteProgressState.FileDeleting;
		case ErrorCode.Code09:
			return DeleteProgressState.DirectoryProcessing;
		case ErrorCode.Code14:
			return DeleteProgressState.FileDeleted;
		case ErrorCode.Code15:
			return DeleteProgressState.DirectoryDeleted;
		case ErrorCode.Code20:
			return DeleteProgressState.DeleteCompleted;
		default:
			throw new ArgumentException("Invalid BatchOperationStep to convert.", "step");
		}
	}

	public static TransferProgressState ToTransferProgressState(ErrorCode step)
	{
		switch (step)
		{
		case ErrorCode.Code00:
			return default(TransferProgressState);
		case ErrorCode.Code04:
			return TransferProgressState.FileTransferring;
		case ErrorCode.Code06:
			return TransferProgressState.FileTransferred;
		case ErrorCode.Code09:
			return TransferProgressState.DirectoryProcessing;
		case ErrorCode.Code13:
			return TransferProgressState.DataBlockProcessed;
		case ErrorCode.Code20:
			return TransferProgressState.TransferCompleted;
		default:
			throw new ArgumentException("Invalid BatchOperationStep to convert.", "step");
		}
	}

	public static string ReplaceUntilStable(string value, string oldValue, string newValue)
	{
		// Repeats until a pass keeps the same length: collapsing "//" to "/" turns "a///b" into
		// "a//b", then "a/b", where it stops and returns the input of that last pass.
		string text = value.Replace(oldValue, newValue);
		while (text.Length != value.Length)
		{
			value = text;
			text = value.Replace(oldValue, newValue);
		}
		return value;
	}

	public static bool StartsWithAnyChar(string value, params char[] chars)
	{
		if (value.Length == 0)
		{
			return false;
		}
		return ContainsCharAt(value, 0, chars);
	}

	public static bool EndsWithAnyChar(string value, params char[] chars)
	{
		if (value.Length == 0)
		{
			return false;
		}
		return ContainsCharAt(value, value.Length - 1, chars);
	}

	public static bool ContainsCharAt(string value, int index, params char[] chars)
	{
		return Array.IndexOf(chars, value[index]) >= 0;
	}

	public static string NormalizePath(string path, char[] separators, bool skipDriveResolution, out bool endsWithSeparator, out bool endsWithDotSegment)
	{
		// Every separator is turned into the first one, so later checks only need to test for c.
		char c = separators[0];
		for (int i = 1; i < separators.Length; i++)
		{
			path = path.Replace(separators[i], c);
		}
		// A drive prefix on its own is resolved whole, and one followed directly by a name is
		// joined onto the resolved drive; one followed by c is left as it is.
		if (!skipDriveResolution && path.Length > 1 && char.IsLetter(path[0]) && path[1] == ArgumentValidation.DriveSeparator)
		{
			if (path.Length == 2)
			{
				path = PathResolver.ResolveDrivePath(path);
			}
			else if (path[2] != c)
			{
				path = System.IO.Path.Combine(PathResolver.ResolveDrivePath(path.Substring(0, 2)), path.Remove(0, 2));
			}
		}
		// path must be non-empty here; only the trimmed copy is examined, and the returned path
		// keeps its end separators.
		endsWithSeparator = path[path.Length - 1] == c;
		string text = path.Trim(c);
		switch (text.Length)
		{
		case 0:
			endsWithDotSegment = false;
			break;
		case 1:
			endsWithDotSegment = text[0] == '.';
			break;
		case 2:
			endsWithDotSegment = text.Equals("..", StringComparison.Ordinal);
			break;
		default:
			// After trimming, "a/b/.." and "a/b/../" both count, but "a/b.." does not, because the
			// dots must follow a separator.
			endsWithDotSegment = text.EndsWith(c.ToString() + ".", StringComparison.Ordinal) || text.EndsWith(c.ToString() + "..", StringComparison.Ordinal);
			break;
		}
		return path;
	}

	public static bool IsDotSegmentPath(string path, char[] separators)
	{
		bool endsWithSeparator;
		bool endsWithDotSegment;
		NormalizePath(path, separators, skipDriveResolution: false, out endsWithSeparator, out endsWithDotSegment);
		if (endsWithSeparator)
		{
			return true;
		}
		return endsWithDotSegment;
	}

	public static bool HasSeparatorBeforeLast(string path, char[] separators)
	{
		// True only when a wildcard occurs before the last separator, e.g. a wildcard at 1 and the
		// last separator at 3; no wildcard gives false.
		int num = path.IndexOfAny(ArgumentValidation.WildcardChars);
		int num2 = StringFormatter.LastIndexOfAnyChar(path, separators);
		if (num >= 0)
		{
			return num < num2;
		}
		return false;
	}
}
