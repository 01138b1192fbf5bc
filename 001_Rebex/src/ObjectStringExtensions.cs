/// <summary>
/// Gives any object a display string, with a fixed marker for null.
/// </summary>
internal static class ObjectStringExtensions {

	public static string ToDisplayString(this object value) {
		if (value == null) return "<Null>";
		return value.ToString();
	}

}
