/// <summary>
/// Describes one path convention (primary and alternate separators, a volume separator, case
/// sensitivity and a set of invalid characters) and applies it to check, root-test, combine and
/// normalize path strings. Combine does most of the work. It rejects invalid characters through
/// HasInvalidChars and uses IsPathRooted to decide which input supplies the root. It then splits
/// both inputs on either separator, resolves ".", ".." and empty entries, and joins the rest with
/// the primary separator. Every setting is assigned only in the constructor.
/// </summary>
internal class PathSyntax
{
    private readonly char[] invalidChars;

    private char directorySeparator;

    private char altDirectorySeparator;

    private char volumeSeparatorChar;

    private bool supportsVolumes;

    private bool caseSensitive;

    public PathSyntax(char directorySeparator, char altDirectorySeparator, char volumeSeparatorChar, bool supportsVolumes, bool caseSensitive, char[] invalidChars)
    {
        DirectorySeparator = directorySeparator;
        AltDirectorySeparator = altDirectorySeparator;
        VolumeSeparatorChar = volumeSeparatorChar;
        SupportsVolumes = supportsVolumes;
        CaseSensitive = caseSensitive;
        this.invalidChars = invalidChars;
    }

    public char DirectorySeparator
    {
        get
        {
            return directorySeparator;
        }
        private set
        {
            directorySeparator = value;
        }
    }

    public char AltDirectorySeparator
    {
        get
        {
            return altDirectorySeparator;
        }
        private set
        {
            altDirectorySeparator = value;
        }
    }

    public char VolumeSeparatorChar
    {
        get
        {
            return volumeSeparatorChar;
        }
        private set
        {
            volumeSeparatorChar = value;
        }
    }

    public bool SupportsVolumes
    {
        get
        {
            return supportsVolumes;
        }
        private set
        {
            supportsVolumes = value;
        }
    }

    public bool CaseSensitive
    {
        get
        {
            return caseSensitive;
        }
        private set
        {
            caseSensitive = value;
        }
    }

    /// <summary>
    /// Returns the stored array itself, not a copy, so a caller that edits it changes what
    /// HasInvalidChars and Combine reject.
    /// </summary>
    public char[] GetInvalidChars()
    {
        return invalidChars;
    }

    /// <summary>
    /// Throws ArgumentNullException on null; otherwise true when any character of path appears in
    /// the invalid set, anywhere in the string.
    /// </summary>
    public bool HasInvalidChars(string path)
    {
        string text = path;
        if ((object)text == null)
        {
            throw new System.ArgumentNullException(nameof(path));
        }

        if (text.IndexOfAny(invalidChars) >= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Null or empty paths are never rooted. A path counts as rooted when it starts with either
    /// separator, or when the volume separator occurs anywhere in it. The volume test is skipped if
    /// the volume character equals a directory separator, since otherwise any path containing a
    /// separator would count as rooted.
    /// </summary>
    public bool IsPathRooted(string path)
    {
        string text = path;
        if ((object)text == null)
        {
            return false;
        }

        if (text.Length == 0)
        {
            return false;
        }

        if (text[0] == DirectorySeparator || text[0] == AltDirectorySeparator)
        {
            return true;
        }

        if (VolumeSeparatorChar != DirectorySeparator && VolumeSeparatorChar != AltDirectorySeparator && text.IndexOf(VolumeSeparatorChar) >= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// If relativePath is rooted it replaces path entirely; otherwise a rooted path keeps its root
    /// and relativePath is appended. Example with "/" as separator: Combine("/a/b", "../c") gives
    /// root "", then "a", "b", "..", "c"; the ".." removes itself and "b", giving "/a/c".
    /// </summary>
    public string Combine(string path, string relativePath)
    {
        if ((object)path == null)
        {
            throw new System.ArgumentNullException(nameof(path));
        }

        if ((object)relativePath == null)
        {
            throw new System.ArgumentNullException(nameof(relativePath));
        }

        if (HasInvalidChars(path))
        {
            throw new VfsException(StatusCode.InvalidPath, "Path contains invalid characters.");
        }

        if (HasInvalidChars(relativePath))
        {
            throw new VfsException(StatusCode.InvalidPath, "Path contains invalid characters.");
        }

        char[] array = new char[2] { DirectorySeparator, AltDirectorySeparator };
        char[] separator = array;
        System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
        string item;
        bool rooted = false;
        // The root entry is the text before the first separator, e.g. "" for "/x", or "C:" for
        // "C:/x" with ":" as volume separator; a rooted relative path with no separator is
        // rejected. Its remainder becomes path and relativePath is cleared so it is not appended
        // twice.
        if (IsPathRooted(relativePath))
        {
            int num = relativePath.IndexOfAny(separator);
            if (num < 0)
            {
                throw new VfsException(StatusCode.InvalidPath, "Invalid relative path.");
            }

            item = relativePath.Substring(0, num);
            path = relativePath.Substring(num + 1);
            relativePath = null;
            list.Add(item);
            rooted = true;
        }
        else if (IsPathRooted(path))
        {
            int num2 = path.IndexOfAny(separator);
            if (num2 < 0)
            {
                throw new VfsException(StatusCode.InvalidPath);
            }

            item = path.Substring(0, num2);
            path = path.Substring(num2 + 1);
            list.Add(item);
            rooted = true;
        }

        // Split keeps the empty entries produced by doubled or trailing separators; the loop below
        // removes them.
        if (path.Length > 0)
        {
            list.AddRange(path.Split(separator));
        }

        if ((object)relativePath != null && relativePath.Length > 0)
        {
            list.AddRange(relativePath.Split(separator));
        }

        string text2;
        // Starts past the root entry so an empty root is kept. A ".." removes itself and the
        // previous entry, then i steps back two so the entry now at i is checked. A ".." with
        // nothing before it is simply dropped, so the result never climbs above the root or the
        // start.
        for (int i = rooted ? 1 : 0; i < list.Count; i++)
        {
            text2 = list[i];
            string text3 = text2;
            string text4 = text3;
            if ((object)text3 == null || !(text4 == "") && !(text4 == ".") && !(text4 == ".."))
            {
                continue;
            }

            if (text4 == ".." && i > (rooted ? 1 : 0))
            {
                list.RemoveRange(i - 1, 2);
                i -= 2;
            }
            else
            {
                list.RemoveAt(i);
                i--;
            }
        }

        // Everything cancelled out; e.g. Combine("a", "..") gives an empty string.
        if (list.Count == 0)
        {
            return "";
        }

        // Only the root remains, so an empty entry is added before it and the join still yields a
        // leading separator; e.g. Combine("/", "") gives [""], then "/".
        if (list.Count == 1 && rooted)
        {
            list.Insert(0, "");
        }

        return string.Join(DirectorySeparator.ToString(), list.ToArray());
    }

    /// <summary>
    /// Rewrites every alternate separator to the primary one; when both are the same character the
    /// path is returned unchanged.
    /// </summary>
    public string Normalize(string path)
    {
        if (AltDirectorySeparator != DirectorySeparator)
        {
            path = path.Replace(AltDirectorySeparator, DirectorySeparator);
        }

        return path;
    }
}
