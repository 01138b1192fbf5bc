/// <summary>
/// Feature that reports through IsEnabled whether it is switched on.
/// </summary>
internal interface IOptionalFeature {
    bool IsEnabled {
        get;
    }

}
