/// <summary>
/// Constant string identifiers for known products, gathered in one static class for shared use.
/// </summary>
public static class KnownProducts
{
    #region Fields

    public const string UPDATER = "Updater";
    public const string RUNTIME3 = "Runtime3";
    public const string NATIVE_FOUNDATION = "NativeFoundation";
    public const string AGILE_DESKTOP3 = "AgileDesktop3";

    #endregion Fields
}
