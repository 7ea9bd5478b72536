/*
 * Holds the product name strings shared by the updater code, so callers use one constant for each
 * product.
 */
namespace Torrovio.Updater.TypeManagement;

internal static class Products
{
    public const string UPDATER = "Updater";
    public const string RUNTIME = "Runtime";
    public const string RUNTIME2 = "Runtime2";
    public const string RUNTIME3 = "Runtime3";
    public const string NATIVE_FOUNDATION = "NativeFoundation";
}
