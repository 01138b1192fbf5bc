#pragma warning disable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;


	#region PathUtilities

	static class PathUtilities {
		#pragma warning disable IDE1006 // Стили именования
		public const string CurrentDirectory = "."; // current directory
		public const string ParentDirectory = ".."; // parent directory
		public const string VolumeSeparator = ":";
		public const string InvalidPathMessage = "Invalid path";
		public const char AlternativeDirectorySeparator = '\\'; // an alternative directory separator
		public const string EndOfFileMarker = "*______EOF______*";
		public const string WildcardMask = "*";
		const int NotFoundIndex = -1;
		const int SkippedTrailingChars = 2;
		public const string AbsolutePathPattern = @"^[^\/\\:\n\r\*\?]+:\/(?:[^\/\\:\n\r\*\?]\/?)*$";
		public const string RelativePathPattern = @"^\/?(?:[^\/\\:\n\r\*\?]\/?)*$";
		const string RegexEnd = "$";
		const string RegexStart = "^";
		const int SingleCharLength = 1;
		const int FirstCharOffset = 1;
		public static readonly char[] InvalidNameChars = { '/', ':', '\\' };
		public static readonly string RootSeparator = $":{'/'}";
		static readonly string EscapedQuestionMark = Regex.Escape("?");
		static readonly string EscapedAsterisk = Regex.Escape("*");

		static readonly Regex AbsolutePathRegex = new Regex(AbsolutePathPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
		static readonly Regex RelativePathRegex = new Regex(RelativePathPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
		public static bool IsValidRelativePath(string path) => RelativePathRegex.IsMatch(path);

		public static bool IsValidAbsolutePath(string path) => AbsolutePathRegex.IsMatch(path);


		/// <summary>
		/// Splits the path by directories (including the root directory).
		/// </summary>
		public static IEnumerable<string> SplitPathSegments(string absolutePath) {
			if (absolutePath == null) {
				throw new ArgumentNullException(nameof(absolutePath));
			}
			string[] strings = absolutePath.EnsureTrailingSlash().Split('/');
			for (int i = 0; i < strings.Length - 2; i++) {
				yield return strings[i];
			}
		}

		/// <summary>
		/// Gets the extension of the virtual path.
		/// </summary>
		public static string ToPlainString(VirtualPath path) => GetExtension((string)path);


		/// <summary>
		/// Converts the path to a relative one relative to the root directory.
		/// ToRelative("/path/to/dir/") --&gt; "path/to/dir/"
		/// </summary>
		public static string StripVolumeRoot(this string absolutePath) {
			if (absolutePath == null) {
				throw new ArgumentNullException(nameof(absolutePath));
			}

			if (absolutePath == String.Empty) {
				return absolutePath;
			}

			bool isDirectory = absolutePath.HasTrailingSlash();
			string path = absolutePath.EnsureTrailingSlash();

			int slashIndex = path.IndexOf(RootSeparator, StringComparison.OrdinalIgnoreCase);
			if (slashIndex == -1) {
				return absolutePath;
			}
			string relativeUri = path.Substring(slashIndex + RootSeparator.Length);

			return (isDirectory)
				? relativeUri
				: relativeUri.TrimTrailingSlash();
		}


		/// <summary>
		/// Removes the trailing volume separators (':') from the string
		/// </summary>
		public static string TrimVolumeSeparator(this string name) {
			if (String.IsNullOrEmpty(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			return name.TrimEnd(':');
		}


		/// <summary>
		/// Returns the parent directory of the path. If there's no parent directory, returns the end-of-file marker.
		/// </summary>
		public static string GetParentDirectory(this string absolutePath) {
			if (absolutePath == null) {
				throw new ArgumentNullException(nameof(absolutePath));
			}

			if (IsRootPath(absolutePath)) {
				return absolutePath;
			}

			string sPath = EndsWithSlash(absolutePath)
				? absolutePath.Substring(0, absolutePath.Length - 2)
				: absolutePath;

			int lastSlashIndex = sPath.LastIndexOf('/');
			if (lastSlashIndex == -1) {
				return EndOfFileMarker;
			}

			string parentPath = sPath.Substring(0, lastSlashIndex);

			return ValidateEntryName(parentPath);
		}


		/// <summary>
		/// Returns the name of the entry that the path points to.
		/// </summary>
		public static string GetEntryName(this string absolutePath) {
			if (absolutePath == null) {
				throw new ArgumentNullException(nameof(absolutePath));
			}

			string path = absolutePath[absolutePath.Length - 1] == '/' ? absolutePath.Substring(0, absolutePath.Length - 1) : absolutePath;

			int lastSlashIndex = path.LastIndexOf('/');
			if (lastSlashIndex == -1) {
				return EndOfFileMarker;
			}

			string directoryName = path.Substring(lastSlashIndex + 1);

			return ValidateEntryName(directoryName);
		}


		public static string GetVolumeName(this string absolutePath) {
			if (absolutePath == null) {
				throw new ArgumentNullException(nameof(absolutePath));
			}

			int separatorIndex = absolutePath.IndexOf(':');
			if (separatorIndex == -1) {
				return EndOfFileMarker;
			}

			string mysqlFormat = absolutePath.Substring(0, separatorIndex);

			return (StringFormatter.IsNullOrBlank(mysqlFormat))
				? EndOfFileMarker
				: mysqlFormat;
		}

		public static string CombinePaths(params string[] paths) {
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < paths.Length; i++) {
				string s = paths[i];

				if (!String.IsNullOrEmpty(s)) {
					sb.Append(s);
					if (!s.HasTrailingSlash()) {
						if (!paths.IsLastIndex(i)) {
							sb.Append('/');
						}
					}
				}
			}

			return sb.ToString();
		}


		public static string CombineRooted(params string[] parts) {
			StringBuilder sb = new StringBuilder();
			bool first = false;

			for (int i = 0; i < parts.Length; i++) {
				string s = parts[i];
				if (!first) {
					sb.Append(s);
					sb.Append(':');
					sb.Append('/');
					first = true;
					continue;
				}

				string path = s;
				if (path.StartsWithSlash()) {
					path = path.Substring(1);
				}

				sb.Append(path);
				if (parts.NeedsSeparator(path, s, i)) {
					sb.Append('/');
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Determines if the path part isn't empty, the original path doesn't end with '/' and this path part isn't the last one.
		/// </summary>
		static bool NeedsSeparator(this string[] pathParts, string pathPart, string originalPath, int index) {
			return (!String.IsNullOrEmpty(pathPart))
			&& (!originalPath.Last().Equals('/'))
			&& (!pathParts.IsLastIndex(index));
		}

		/// <summary>
		/// Determines whether this pathPart starts with '/'.
		/// </summary>
		static bool StartsWithSlash(this string pathPart) {
			return (!String.IsNullOrEmpty(pathPart))
			&& pathPart[0].Equals('/');
		}


		/// <summary>
		/// Returns all items if mask is empty or equal to '*', otherwise the items whose names match the mask.
		/// </summary>

		public static IEnumerable<T> WhereNameMatches<T>(this IEnumerable<T> source, Func<T, string> nameSelector, string mask) {
			if (source == null) {
				throw new ArgumentNullException(nameof(source));
			}

			if ((nameSelector) == null) {
				throw new ArgumentNullException(nameof(nameSelector));
			}

			if ((mask) == null) {
				throw new ArgumentNullException(nameof(mask));
			}

			if (mask == "*" || mask.Equals(String.Empty)) {
				return source;
			}

			return source.FilterByName(nameSelector, mask);
		}


		/// <summary>
		/// Returns all names if mask is empty string or equal to '*', otherwise the names that match the mask.
		/// </summary>
		public static IEnumerable<string> FilterNodeNames(this IEnumerable<string> nodeNames, string mask) {
			if (nodeNames == null) {
				throw new ArgumentNullException(nameof(nodeNames));
			}

			if ((mask) == null) {
				throw new ArgumentNullException(nameof(mask));
			}

			if (mask == "*" || mask.Equals(String.Empty)) {
				return nodeNames;
			}

			return nodeNames.MatchNames(mask);
		}

		/// <summary>
		/// Returns true if name doesn't contain any invalid characters: '/', ':', '\'
		/// </summary>
		public static bool IsSafeNodeName(string name, string volumeName = null) {
			if (String.IsNullOrEmpty(name)) {
				return false;
			}

			if (((volumeName) != null)) {
				if (name.Equals(volumeName + ':', StringComparison.OrdinalIgnoreCase)) {
					return true;
				}
			}

			int invalidCharIndex = name.IndexOfAny(InvalidNameChars);

			return invalidCharIndex == -1;
		}


		/// <summary>
		/// Adds a '/' after the specified path if it's not there.
		/// </summary>
		public static string EnsureTrailingSlash(this string path) {
			if (String.IsNullOrEmpty(path)) {
				throw new ArgumentException(nameof(path));
			}

			string result = path;

			if (!path.HasTrailingSlash()) {
				result = path + '/';
			}

			return result;
		}


		/// <summary>
		/// Adds a '/' if the path doesn't start with it.
		/// </summary>
		public static string EnsureLeadingSlash(this string path) {
			if (String.IsNullOrEmpty(path)) {
				throw new ArgumentException(nameof(path));
			}

			string result = path;

			if (path[0] != '/') {
				result = '/' + result;
			}

			return result;
		}


		/// <summary>
		/// Determines whether the path ends with '/'.
		/// </summary>
		public static bool HasTrailingSlash(this string path) => (String.IsNullOrEmpty(path))
			? false
			: path[path.Length - 1] == '/';

		/// <summary>
		/// Resolves the path against the root path unless it already contains a volume.
		/// </summary>
		public static VirtualPath ResolveAgainstRoot(this string path, VirtualPath rootPath) {
			if (path == null) {
				throw new ArgumentNullException(nameof(path));
			}

			if (rootPath == null) {
				throw new ArgumentNullException(nameof(rootPath));
			}

			return (path == String.Empty || ((path.Length == 1) && (path.First() == '/')))
				? (VirtualPath)rootPath.OriginalPath
				: (VirtualPath)(path.HasVolumeSeparator() ? path : rootPath.Append(path.TrimLeadingSlash()).OriginalPath);
		}

		/// <summary>
		/// Returns true if the path contains a ':' separator.
		/// </summary>
		public static bool HasVolumeSeparator(this string path) => String.IsNullOrEmpty(path) ? false : path.IndexOf(':') > -1;

		/// <summary>
		/// Removes every '/' at the start of the path.
		/// </summary>
		public static string TrimLeadingSlash(this string path) {
			if (path == null) {
				throw new ArgumentNullException(nameof(path));
			}

			return path.TrimStart('/');
		}

		/// <summary>
		/// Removes every '/' at the end of the path.
		/// </summary>
		public static string TrimTrailingSlash(this string path) {
			if (path == null) {
				throw new ArgumentNullException(nameof(path));
			}

			return path.TrimEnd('/');
		}


		public static Stream OpenStream(this VirtualPath path) => ((string)path).ToStream();

		/// <summary>
		/// Converts string to a stream.
		/// </summary>
		public static Stream ToStream(this string path) {
			if (path == null) {
				throw new ArgumentNullException(nameof(path));
			}

			byte[] bytes = Encoding.UTF8.GetBytes(path);
			return new MemoryStream(bytes);
		}


		/// <summary>
		/// Replaces all Windows-style directory separators ('\') in the path with '/' separators
		/// </summary>
		public static string NormalizeSeparators(this string originalPath) {
			if (originalPath == null) {
				throw new ArgumentNullException(nameof(originalPath));
			}

			return originalPath.Replace('\\', '/');
		}


		/// <summary>
		/// Gets the extension of a path
		/// </summary>
		public static string GetExtension(this string sourcePath) {
			if (String.IsNullOrEmpty(sourcePath)) {
				return String.Empty;
			}

			string path = sourcePath.TrimTrailingSlash();

			int extIndex = path.LastIndexOf('.');
			int dirIndex = path.LastIndexOf('/');

			return (extIndex != -1 && !EndsWithDot(path))
				? (dirIndex > extIndex)
					? String.Empty
					: path.Substring(extIndex)
				: String.Empty;
		}


		/// <summary>
		/// Returns true if the path is a valid absolute path that points to a volume root.
		/// </summary>
		public static bool IsVolumeRoot(this string path) => (IsValidAbsolutePath(path)) ? path.EndsWith(RootSeparator) : false;


		/// <summary>
		/// Returns the entry name without the extension of the path.
		/// </summary>
		public static string GetNameWithoutExtension(this string absolutePath) {
			string path = absolutePath.GetEntryName();

			if (String.IsNullOrEmpty(path)) {
				return String.Empty;
			}


			string ext = absolutePath.GetExtension();

			return (!String.IsNullOrEmpty(ext))
				? path.Substring(0, path.Length - ext.Length)
				: path;
		}


		/// <summary>
		/// Determines whether the index points to the last path part.
		/// </summary>
		static bool IsLastIndex(this string[] pathParts, int index) => index == pathParts.Length - 1;

		static IEnumerable<T> FilterByName<T>(this IEnumerable<T> source, Func<T, string> nameSelector, string mask) {
			Regex regex = MaskToRegex(mask);

			foreach (T obj in source) {
				string name = nameSelector(obj);

				if (!regex.IsMatch(name)) {
					continue;
				}
				yield return obj;
			}
		}

		/// <summary>
		/// Determines whether the value ends with a dot.
		/// </summary>
		static bool EndsWithDot(string value) => value.Last().Equals('.');

		static bool EndsWithSlash(string path) => path[path.Length - 1] == '/';

		static IEnumerable<string> MatchNames(this IEnumerable<string> names, string mask) {
			Regex regex = MaskToRegex(mask);

			foreach (string name in names) {
				if (!regex.IsMatch(name)) {
					continue;
				}
				yield return name;
			}
		}


		/// <summary>
		/// Converts a mask to a valid regular expression.
		/// </summary>
		static Regex MaskToRegex(string mask) {
			string pattern = Regex.Escape(mask);

			pattern = "^" + pattern.Replace(EscapedQuestionMark, ".").Replace(EscapedAsterisk, ".*") + "$";

			return new Regex(pattern);
		}

		/// <summary>
		/// Returns the name if it isn't blank and doesn't start with ':'; otherwise returns the end-of-file marker.
		/// </summary>
		static string ValidateEntryName(string name) {
			return (!StringFormatter.IsNullOrBlank(name) && !name[0].Equals(':'))
				? name
				: EndOfFileMarker;
		}

		/// <summary>
		/// Determines if the path points to a root directory.
		/// </summary>
		static bool IsRootPath(string path) => path.EndsWith($":{'/'}");
	}

	#endregion PathUtilities
