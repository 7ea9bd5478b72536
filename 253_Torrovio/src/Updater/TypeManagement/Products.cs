namespace Torrovio.Updater.TypeManagement
{
    /// <summary>Product names.</summary>
    internal static class Products
    {
        /// <summary>Updater product.</summary>
        public const string UPDATER = "Updater";

        /// <summary>Runtime product.</summary>
        public const string RUNTIME = "Runtime";

        /// <summary>Runtime 2 product.</summary>
        public const string RUNTIME2 = "Runtime2";

        /// <summary>Runtime 3 product.</summary>
        public const string RUNTIME3 = "Runtime3";

        /// <summary>Native Foundation product.</summary>
        public const string NATIVE_FOUNDATION = "NativeFoundation";
    }
}
