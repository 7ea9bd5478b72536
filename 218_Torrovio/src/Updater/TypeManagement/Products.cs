/*
 * Holds the fixed product names shared across the code; RuntimeLoader looks up RUNTIME.
 */
namespace Torrovio.Updater.TypeManagement
{
    public static class Products
    {
        public const string UPDATER = "Updater";
        public const string RUNTIME = "Runtime";
        public const string NATIVE_FOUNDATION = "NativeFoundation";
        public const string RUNTIME2 = "Runtime2";
    }
}
