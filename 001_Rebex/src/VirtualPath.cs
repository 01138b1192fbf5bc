/*
 * Represents a validated absolute virtual path and derives names, extensions, parents and
 * sub-paths from it. The constructor validates the input in its trailing-slash form and keeps that
 * form as the private normalized path. It keeps the caller's text as OriginalPath, which ToString
 * and the string conversion return. Equality, hashing and prefix tests all compare the normalized
 * form ignoring case. Most operations build a new path string with PathUtilities and turn it back
 * into a VirtualPath through the implicit conversion, which runs the constructor and its
 * validation again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebex.IO.FileSystem;
using Rebex.IO.FileSystem.Internal;

internal sealed class VirtualPath : IEquatable<VirtualPath>, IEnumerable<string>
{
    public const char ForwardSlash = '/';

    public const char VolumeSeparator = ':';

    public const char ExtensionSeparator = '.';

    public const string InvalidPathPrefix = "Invalid Path - ";

    /// <summary>
    /// Supplies Segments; the constructor sets it to EnumerateSegments wrapped by
    /// AsyncHelper.Memoize.
    /// </summary>
    private readonly Func<IEnumerable<string>> segmentsProvider;

    private readonly bool isRoot;

    private readonly string originalPath;

    private readonly string directory;

    private readonly NodePath nodePath;

    private bool isEmpty;

    private string normalizedPath;

    public VirtualPath(string stringPath)
    {
        if (stringPath == null)
        {
            throw new ArgumentNullException(nameof(stringPath));
        }

        // The provider is set up before the empty check so an empty path also has one; for that
        // path EnumerateSegments yields nothing.
        segmentsProvider = new Func<IEnumerable<string>>(EnumerateSegments);
        Func<IEnumerable<string>> func = segmentsProvider;
        segmentsProvider = AsyncHelper.Memoize<IEnumerable<string>>(func);
        // For the empty path, originalPath, isRoot and nodePath keep their defaults, so
        // OriginalPath, ToString and ToNodePath return null and IsRoot is false.
        if (stringPath.Equals(string.Empty))
        {
            IsEmpty = true;
            NormalizedPath = string.Empty;
            directory = string.Empty;
            return;
        }

        // Validation, root detection and the normalized form all use the trailing-slash version of
        // the input, not the raw text.
        string text = PathUtilities.EnsureTrailingSlash(stringPath);
        if (!PathUtilities.IsValidAbsolutePath(text))
        {
            throw new NodePathException($"{InvalidPathPrefix}{stringPath}.");
        }

        originalPath = stringPath;
        isRoot = PathUtilities.IsVolumeRoot(text);
        NormalizedPath = text;
        // ComputeDirectory reads originalPath, which must already be set. Directory then follows
        // the input's style: it is trimmed when the input has no trailing slash and is not a root,
        // and otherwise ends with a slash.
        directory = ComputeDirectory();
        directory = ((!PathUtilities.HasTrailingSlash(originalPath) && !isRoot) ? PathUtilities.TrimTrailingSlash(directory) : PathUtilities.EnsureTrailingSlash(directory));
        // A root keeps the trailing-slash form as its original text.
        if (isRoot)
        {
            originalPath = text;
        }

        // Built last so the NodePath constructor sees every other field already set.
        nodePath = new NodePath(this);
    }

    public string FileName
    {
        get
        {
            if (IsEmpty)
            {
                return string.Empty;
            }

            if (IsRoot)
            {
                return "/";
            }

            // A name equal to the marker string below, compared ignoring case, is reported as
            // empty.
            string text = PathUtilities.GetEntryName(NormalizedPath);
            if (!text.Equals("*______EOF______*",StringComparison.OrdinalIgnoreCase))
            {
                return text;
            }

            return string.Empty;
        }
    }

    public string BaseName
    {
        get
        {
            if (IsEmpty)
            {
                return string.Empty;
            }

            if (IsRoot)
            {
                return "/";
            }

            string text = PathUtilities.GetNameWithoutExtension(NormalizedPath);
            if (!text.Equals("*______EOF______*",StringComparison.OrdinalIgnoreCase))
            {
                return text;
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Appends the volume separator to VolumeName, adds a trailing slash and parses the result into
    /// a new path; an empty path gives Empty.
    /// </summary>
    public VirtualPath VolumeRoot => (!IsEmpty) ? ((VirtualPath)PathUtilities.EnsureTrailingSlash(VolumeName + ':')) : Empty;

    public bool HasExtension => !string.IsNullOrEmpty(Extension);

    public IEnumerable<string> Segments => segmentsProvider();

    public VirtualPath Parent
    {
        get
        {
            // Roots and the empty path give Empty; otherwise the parent string is parsed again and
            // throws NodePathException if it fails validation.
            if (!IsEmpty && !PathUtilities.IsVolumeRoot(NormalizedPath))
            {
                string parent = PathUtilities.GetParentDirectory(NormalizedPath);
                return (VirtualPath)parent;
            }

            return Empty;
        }
    }

    public string Extension => (!IsEmpty) ? PathUtilities.GetExtension(NormalizedPath) : string.Empty;

    public static IEqualityComparer<VirtualPath> EqualityComparer => DefaultComparer;

    public bool IsEmpty
    {
        get
        {
            return isEmpty;
        }
        private set
        {
            isEmpty = value;
        }
    }

    private string NormalizedPath
    {
        get
        {
            return normalizedPath;
        }
        set
        {
            normalizedPath = value;
        }
    }

    public string VolumeName => (!IsEmpty) ? PathUtilities.GetVolumeName(NormalizedPath) : string.Empty;

    public bool IsRoot => isRoot;

    public string Directory => directory;

    public string OriginalPath => originalPath;

    /// <summary>
    /// Enumerates Segments up to index on every call; an index outside the segments makes ElementAt
    /// throw ArgumentOutOfRangeException.
    /// </summary>
    public string this[int index] => Segments.ElementAt(index);

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<string> GetEnumerator()
    {
        return Segments.GetEnumerator();
    }

    /// <summary>
    /// The null comparison goes through the != operator and object.Equals, which returns early for
    /// null, so it does not recurse. Paths are equal when their normalized forms match ignoring
    /// case, so any two empty paths are equal.
    /// </summary>
    public bool Equals(VirtualPath other)
    {
        if (other != (VirtualPath)null)
        {
            return other.NormalizedPath.Equals(NormalizedPath,StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }

    public int SegmentCount()
    {
        return IsEmpty ? 0 : Segments.Count();
    }

    /// <summary>
    /// Returns the path made of the first subPathIndex + 1 segments. Example: with 3 segments the
    /// valid indexes are 0 to 2; index 2 returns this path and index 0 combines only the first
    /// segment. An empty path accepts only 0, which returns itself.
    /// </summary>
    public VirtualPath GetSubPath(int subPathIndex)
    {
        if (IsEmpty && subPathIndex == 0)
        {
            return this;
        }

        int num = SegmentCount() - 1;
        if (subPathIndex < 0 || subPathIndex > num)
        {
            throw new ArgumentOutOfRangeException(nameof(subPathIndex));
        }

        if (subPathIndex == num)
        {
            return this;
        }

        int count = subPathIndex + 1;
        return (VirtualPath)PathUtilities.CombinePaths(Segments.Take(count).ToArray());
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj.GetType() == GetType())
        {
            return Equals((VirtualPath)obj);
        }

        return false;
    }

    /// <summary>
    /// Hashes ignoring case, matching Equals, so paths that differ only in letter case share a
    /// hash.
    /// </summary>
    public override int GetHashCode()
    {
        return StringComparer.OrdinalIgnoreCase.GetHashCode(NormalizedPath);
    }

    /// <summary>
    /// An empty path ignores pathPart and returns itself, even for null. Otherwise a null or empty
    /// part throws ArgumentException, and the combined result is parsed again.
    /// </summary>
    public VirtualPath Append(string pathPart)
    {
        if (IsEmpty)
        {
            return this;
        }

        if (string.IsNullOrEmpty(pathPart))
        {
            throw new ArgumentException(nameof(pathPart));
        }

        string[] array = new string[2] { NormalizedPath, pathPart };
        return (VirtualPath)PathUtilities.CombinePaths(array);
    }

    public VirtualPath WithExtension(string extension)
    {
        if (IsEmpty)
        {
            return this;
        }

        if (isRoot)
        {
            throw new NodePathException("Could not add extension to the root path.");
        }

        if (string.IsNullOrEmpty(extension))
        {
            throw new ArgumentException(nameof(extension));
        }

        // Example: "/dir/file" with "txt" gives "/dir/file.txt". A name ending in a dot, such as
        // "file.", loses that dot first, so the result has a single dot.
        string text = extension;
        if (text[0] != '.')
        {
            text = '.' + text;
        }

        string text2 = PathUtilities.TrimTrailingSlash(NormalizedPath);
        if (text2.Last() == '.')
        {
            text2 = text2.Substring(0, text2.Length - 1);
        }

        return text2 + text;
    }

    /// <summary>
    /// Strips the current extension, then adds the new one; on a root it throws like WithExtension,
    /// and on Empty it returns Empty.
    /// </summary>
    public VirtualPath ChangeExtension(string extension)
    {
        return WithoutExtension().WithExtension(extension);
    }

    /// <summary>
    /// Rebuilds the path from the parent directory and the name without its extension; paths with
    /// no extension, and volume roots, return themselves.
    /// </summary>
    public VirtualPath WithoutExtension()
    {
        if (!HasExtension)
        {
            return this;
        }

        if (PathUtilities.IsVolumeRoot(NormalizedPath))
        {
            return this;
        }

        string[] array = new string[1] { PathUtilities.EnsureTrailingSlash(PathUtilities.GetParentDirectory(NormalizedPath)) + PathUtilities.GetNameWithoutExtension(NormalizedPath) };
        return (VirtualPath)PathUtilities.CombinePaths(array);
    }

    /// <summary>
    /// Takes originalPath with the volume root stripped and prefixes "/"; an empty path gives an
    /// empty string.
    /// </summary>
    public string ComputeDirectory()
    {
        return IsEmpty ? string.Empty : ('/' + PathUtilities.StripVolumeRoot(originalPath));
    }

    /// <summary>
    /// A plain character-prefix test on the normalized strings, ignoring case, not a
    /// segment-by-segment match. An empty otherPath matches only an empty path, and an empty path
    /// matches no non-empty one.
    /// </summary>
    public bool StartsWithPath(VirtualPath otherPath)
    {
        if (otherPath == (VirtualPath)null)
        {
            throw new ArgumentNullException(nameof(otherPath));
        }

        if (otherPath.IsEmpty)
        {
            return IsEmpty;
        }

        if (IsEmpty)
        {
            return false;
        }

        return NormalizedPath.StartsWith(otherPath.NormalizedPath, StringComparison.OrdinalIgnoreCase);
    }

    public static bool operator ==(VirtualPath left, VirtualPath right)
    {
        return object.Equals(left, right);
    }

    public static bool operator !=(VirtualPath left, VirtualPath right)
    {
        return !object.Equals(left, right);
    }

    public override string ToString()
    {
        return OriginalPath;
    }

    /// <summary>
    /// Returns OriginalPath, which is null for an empty path.
    /// </summary>
    public static explicit operator string(VirtualPath path)
    {
        return path.OriginalPath;
    }

    /// <summary>
    /// Every conversion from string runs the constructor, so null throws ArgumentNullException and
    /// an invalid path throws NodePathException.
    /// </summary>
    public static implicit operator VirtualPath(string path)
    {
        return new VirtualPath(path);
    }

    public static readonly char[] InvalidChars = PathUtilities.InvalidNameChars;


    public static VirtualPath Create(params string[] pathParts)
    {
        return (VirtualPath)PathUtilities.CombinePaths(pathParts);
    }

    /// <summary>
    /// The original text of basePath becomes the first part before combining.
    /// </summary>
    public static VirtualPath CombineWith(VirtualPath basePath, params string[] pathParts)
    {
        return (VirtualPath)PathUtilities.CombinePaths(ArrayUtils.Prepend<string>(pathParts, basePath.OriginalPath).ToArray());
    }

    /// <summary>
    /// Like CombineWith, but starts from a raw root string and combines with CombineRooted.
    /// </summary>
    public static VirtualPath CombineParts(string rootPath, params string[] pathParts)
    {
        return (VirtualPath)PathUtilities.CombineRooted(ArrayUtils.Prepend<string>(pathParts, rootPath).ToArray());
    }

    public NodePath ToNodePath()
    {
        return nodePath;
    }

    public static bool IsNullOrEmpty(VirtualPath path)
    {
        if (path != (VirtualPath)null)
        {
            return path.IsEmpty;
        }

        return true;
    }

    /// <summary>
    /// Yields nothing for the empty path. If splitting gives no segments, the normalized path
    /// itself is the single segment; otherwise the split segments are followed by the entry name
    /// from GetEntryName.
    /// </summary>
    private IEnumerable<string> EnumerateSegments()
    {
        if (!IsEmpty)
        {
            string[] array = PathUtilities.SplitPathSegments(NormalizedPath).ToArray();
            if (!array.Any())
            {
                yield return NormalizedPath;
                yield break;
            }

            IEnumerable<string> enumerable = ((IEnumerable<string>)array).Concat<string>((IEnumerable<string>)new string[1] { PathUtilities.GetEntryName(NormalizedPath) });
            using (IEnumerator<string> enumerator = enumerable.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string current = enumerator.Current;
                    yield return current;
                }
            }
        }
    }

    private static readonly IEqualityComparer<VirtualPath> DefaultComparer = new VirtualPath.PathEqualityComparer();

    /// <summary>
    /// Built through the regular constructor, so it equals any other path made from an empty
    /// string.
    /// </summary>
    public static VirtualPath Empty = new VirtualPath(string.Empty);

    private sealed class PathEqualityComparer : IEqualityComparer<VirtualPath>
    {
        public bool Equals(VirtualPath firstPath, VirtualPath secondPath)
        {
            if (ReferenceEquals(firstPath, secondPath))
            {
                return true;
            }

            if (ReferenceEquals(firstPath, null))
            {
                return false;
            }

            if (ReferenceEquals(secondPath, null))
            {
                return false;
            }

            if (firstPath.GetType() != secondPath.GetType())
            {
                return false;
            }

            // After the reference, null and type checks, applies the same rule as Equals:
            // normalized forms compared ignoring case.
            return string.Equals(firstPath.NormalizedPath, secondPath.NormalizedPath,StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null normalized form hashes to 0; otherwise the case-insensitive hash agrees with
        /// Equals.
        /// </summary>
        public int GetHashCode(VirtualPath obj)
        {
            string text = obj.NormalizedPath;
            if (text == null)
            {
                return 0;
            }

            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.NormalizedPath);
        }
    }
}
