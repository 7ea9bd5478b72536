namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Fixed product name strings. RUNTIME2 and RUNTIME3 name the products whose project types
    /// Runtime2ProjectType and Runtime3ProjectType define; RUNTIME is a separate name.
    /// </summary>
    internal static class Products
    {
        /// <summary>
        /// A constant holding the name of the Updater.
        /// </summary>
        public const string UPDATER = "Updater";

        /// <summary>
        /// A constant holding the name of the runtime.
        /// </summary>
        public const string RUNTIME = "Runtime";
        
        /// <summary>
        /// A constant holding the name of the runtime 2.
        /// </summary>
        public const string RUNTIME2 = "Runtime2";
        
        /// <summary>
        /// A constant holding the name of the runtime 3.
        /// </summary>
        public const string RUNTIME3 = "Runtime3";
       
        /// <summary>
        /// A constant holding the name of the NativeFoundation.
        /// </summary>
        public const string NATIVE_FOUNDATION = "NativeFoundation";
    }
}
