using System;

namespace Torrovio.Upgrade.Upgraders
{
    public abstract class BaseUpgradeConfirmer : IUpgradeConfirmer
    {
        #region Interface members
        #region IUpgradeConfirmer

        /// <summary>
        /// The current product version.
        /// </summary>
        public Version ProductVersion { get; private set; }

        /// <summary>
        /// The current project version.
        /// </summary>
        public Version ProjectVersion { get; private set; }

        /// <summary>
        /// The path of the current project.
        /// </summary>
        public string ProjectPath { get; private set; }
 
        /// <summary>
        /// Initializes the confirmer.
        /// </summary>
        public void Initialize(Version productVersion, Version projectVersion, string path)
        {
            // Only productVersion and path are checked. A null projectVersion is accepted and
            // stored as null.
            if (productVersion == null)
            {
                throw new ArgumentNullException("productVersion");
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            // Nothing is stored unless both checks pass, so a failed call leaves the previous
            // state.
            ProductVersion = productVersion;
            ProjectVersion = projectVersion;
            ProjectPath = path;
        }

        /// <summary>
        /// Returns whether the project should be upgraded.
        /// </summary>
        /// <param name="newPath">Sets the new path if returning ConfirmerResult.ConfirmWithChanges. If it is empty or null, it will use the old value.</param>
        public abstract ConfirmerResult ShouldUpgrade(out string newPath);

        #endregion
        #endregion
    }
}
