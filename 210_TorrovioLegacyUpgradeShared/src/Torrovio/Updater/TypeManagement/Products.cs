/*
 * The product names are compile-time string constants, so each use is copied into the calling
 * assembly when it is built. Changing a value therefore needs those callers to be rebuilt.
 */
namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// A list of installed products in priority order, from primary
    /// to most generic runtime directory.
    /// </summary>
    internal static class Products
    {
        public const string UPDATER = "Updater";
        public const string RUNTIME = "Runtime";
        //the below are identical to RUNTIME but are necessary to differentiate from the main RUNTIME
        public const string RUNTIME2 = "Runtime2";
        public const string RUNTIME3 = "Runtime3";
        public const string NATIVE_FOUNDATION = "NativeFoundation";
    }
}
