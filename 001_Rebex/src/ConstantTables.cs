/*
 * Holds twenty-five static lookup tables from string to int, shared through the type itself rather
 * than through instances. No field has an initializer here, so each reads as null until a
 * dictionary is assigned to it, and a lookup before that throws NullReferenceException.
 */
using System.Collections.Generic;

internal class ConstantTables
{
	/// <summary>
	/// These are plain writable statics, so assigning a new dictionary replaces the whole table for
	/// later readers, while code that already holds the old reference keeps using the old table.
	/// </summary>
	internal static Dictionary<string, int> FirstLookup;

	internal static Dictionary<string, int> SecondLookup;

	internal static Dictionary<string, int> ThirdLookup;

	internal static Dictionary<string, int> FourthLookup;

	internal static Dictionary<string, int> FifthLookup;

	internal static Dictionary<string, int> SixthLookup;

	internal static Dictionary<string, int> SeventhLookup;

	internal static Dictionary<string, int> EighthLookup;

	internal static Dictionary<string, int> NinthLookup;

	internal static Dictionary<string, int> TenthLookup;

	internal static Dictionary<string, int> EleventhLookup;

	internal static Dictionary<string, int> TwelfthLookup;

	internal static Dictionary<string, int> ThirteenthLookup;

	internal static Dictionary<string, int> FourteenthLookup;

	internal static Dictionary<string, int> FifteenthLookup;

	internal static Dictionary<string, int> SixteenthLookup;

	internal static Dictionary<string, int> SeventeenthLookup;

	internal static Dictionary<string, int> EighteenthLookup;

	internal static Dictionary<string, int> NineteenthLookup;

	internal static Dictionary<string, int> TwentiethLookup;

	internal static Dictionary<string, int> TwentyFirstLookup;

	internal static Dictionary<string, int> TwentySecondLookup;

	internal static Dictionary<string, int> TwentyThirdLookup;

	internal static Dictionary<string, int> TwentyFourthLookup;

	internal static Dictionary<string, int> TwentyFifthLookup;
}
