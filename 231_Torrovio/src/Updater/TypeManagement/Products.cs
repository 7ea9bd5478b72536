/*
 * Product name constants; RuntimeProgram passes RUNTIME3 and NATIVE_FOUNDATION to its assembly
 * resolver.
 */
namespace Torrovio.Updater.TypeManagement
{
    internal static class Products
    {
        public const string UPDATER = "Updater";
        public const string RUNTIME = "Runtime";
        public const string RUNTIME2 = "Runtime2";
        public const string RUNTIME3 = "Runtime3";
        public const string NATIVE_FOUNDATION = "NativeFoundation";
    }
}
