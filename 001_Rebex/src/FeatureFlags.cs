/// <summary>
/// Holds five mutable static switches that are shared process-wide by every caller; the values
/// shown here are only their starting values.
/// </summary>
internal class FeatureFlags {

	public static bool IsEnabledByDefault = true;
	public static bool IsDisabledForLegacy = false;
	public static bool AllowsRenegotiation = true;
	public static bool RequiresAuthentication = true;
	public static bool IsDiagnosticsOn = false;

}
