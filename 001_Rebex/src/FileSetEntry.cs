/*
 * Pairs a wrapped item with the filter that selected it and with a base path string, which
 * UpdateItem may fill from a link and later methods rewrite or inspect.
 */
using System;
using Rebex.IO;

internal class FileSetEntry
{
	private const char EndMarker = '\uFFFF';

	private ItemFilter filter;

	private ItemWrapper item;

	private string relativePath;

	private string basePath;

	public bool Flag1;

	public bool Flag2;

	public bool Flag3;

	public int Counter;

	public ItemWrapper Item => item;

	public ItemFilter Filter => filter;

	public string ItemPath => item.Path;

	public string RelativePath
	{
		get
		{
			return relativePath;
		}
		set
		{
			relativePath = value;
		}
	}

	public string BasePath => basePath;

	public FileSetEntry(ItemWrapper item, ItemFilter filter, string basePath)
	{
		this.item = item;
		this.filter = filter;
		this.basePath = basePath;
	}

	public bool MatchesPath(char[] separators, FileSetMatchMode mode)
	{
		return filter.IsMatch(item.Path, separators, mode);
	}

	public void UpdateItem(ItemWrapper newItem)
	{
		item = newItem;
		// basePath is set only once, from the first link item.
		if (newItem.IsLink && basePath == null)
		{
			basePath = newItem.Path;
		}
	}

	public void NormalizeTrailingEndMarker(char[] separators)
	{
		// basePath must be set; trailing separators are removed and one end marker is appended, so
		// repeated calls change nothing.
		basePath = basePath.TrimEnd(separators);
		if (basePath.Length == 0 || basePath[basePath.Length - 1] != EndMarker)
		{
			basePath += EndMarker;
		}
	}

	public bool HasRepeatedSuffix(char[] separators)
	{
		// Needs a tail repeated three times: "/a/b/a/b/a/b" gives the suffix "/b" and two chunks
		// "/b/a", so it returns true; "/a/b/a/b" has no third chunk and returns false.
		int num = StringFormatter.LastIndexOfAnyChar(basePath, separators);
		if (num > 0)
		{
			string suffix = basePath.Substring(num);
			string head = basePath.Substring(0, num);
			int num2 = head.LastIndexOf(suffix, StringComparison.Ordinal);
			if (num2 <= 0)
			{
				return false;
			}
			string lastPart = head.Substring(num2);
			string rest = head.Substring(0, num2);
			int num3 = rest.LastIndexOf(suffix, StringComparison.Ordinal);
			if (num3 < 0)
			{
				return false;
			}
			string previousPart = rest.Substring(num3);
			return lastPart == previousPart;
		}
		return false;
	}

	public override string ToString()
	{
		return item.Path;
	}
}
