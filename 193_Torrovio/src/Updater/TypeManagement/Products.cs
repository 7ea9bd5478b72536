namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// Defines constants for product names used by the loader.
/// </summary>
internal static class Products
{
    /// <summary>
    /// Product name for the Updater.
    /// </summary>
    public const string UPDATER = "Updater";

    /// <summary>
    /// Product name for the Runtime V1.
    /// </summary>
    public const string RUNTIME = "Runtime";

    /// <summary>
    /// Product name for the Runtime V2.
    /// </summary>
    public const string RUNTIME2 = "Runtime2";

    /// <summary>
    /// Product name for the Runtime V3.
    /// </summary>
    public const string RUNTIME3 = "Runtime3";

    /// <summary>
    /// Product name for Native Foundation.
    /// </summary>
    public const string NATIVE_FOUNDATION = "NativeFoundation";
}
