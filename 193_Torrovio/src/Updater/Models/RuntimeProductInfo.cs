using System;

namespace Torrovio.Updater.Models
{
    /// <summary>
    /// Information container for a product to be updated via a runtime package.
    /// </summary>
    internal class RuntimeProductInfo
    {
        #region Public properties
        /// <summary>
        /// The product name.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// The highest allowed version to be updated.
        /// If specified this is the version of the product that will be 
        /// present after running the update.
        /// </summary>
        public Version HighestVersion { get; set; }
        
        /// <summary>
        /// The lowest allowed version to be updated.
        /// If a product already meets the requirement to run 
        /// the package then then no update is performed.
        /// </summary>
        public Version LowestVersion { get; set; }

        /// <summary>
        /// The type to be used for the package manifest to be used for this product.
        /// This must be set if from a command line so that the command line tool known what package manifest to be populated with.
        /// It is also possible this is set by the client as any deserialization will use the set values.
        /// </summary>
        public Type PackageManifestType { get; set; }

		/// <summary>
		/// The name of the package manifest.
		/// </summary>
		public string PackageManifestName { get; set; }
		#endregion
    }
}
