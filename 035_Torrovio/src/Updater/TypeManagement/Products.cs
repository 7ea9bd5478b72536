namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Identifies the known Torrovio products.
    /// </summary>
    public static class Products
    {
        /// <summary>
        /// The Torrovio Updater.
        /// </summary>
        public const string UPDATER = "Updater";
        /// <summary>
        /// The Torrovio Runtime.
        /// </summary>
        public const string RUNTIME = "Runtime";
        /// <summary>
        /// The Torrovio Runtime 2.
        /// </summary>
        public const string RUNTIME2 = "Runtime2";
        /// <summary>
        /// The Torrovio Runtime 3.
        /// </summary>
        public const string RUNTIME3 = "Runtime3";
        /// <summary>
        /// The Torrovio Native Foundation.
        /// </summary>
        public const string NATIVE_FOUNDATION = "NativeFoundation";
        /// <summary>
        /// The Torrovio Browser Extension Installer.
        /// </summary>
        public const string BROWSER_EXTENSION = "BrowserExtension";
    }
}
