using Torrovio.Studio.Exports;
using System.Collections.Generic;

namespace Torrovio.Upgrade.Upgraders
{
    /// <summary>
    /// Derived Initialize methods set ProjectPath. Upgrade may return true and still report errors:
    /// ProjectAssemblyReferencesUpgrader does this when it removes references.
    /// </summary>
    public abstract class BaseUpgrader : IUpgrader
    {
        #region Constructors
        protected BaseUpgrader() { }
        #endregion
 
        #region Interface members
        #region IUpgrader        
        /// <summary>
        /// The path of the current project
        /// </summary>
        public string ProjectPath { get; protected internal set; }

        /// <summary>
        /// Returns true if an upgrade is required, false otherwise.
        /// </summary>
        public abstract bool ShouldUpgrade();

        /// <summary>
        /// Performs the upgrade. This should only be called if ShouldUpgrade returns true.
        /// </summary>
        /// <param name="errors">Should return null or IEnumerable&lt;ProjectUpgradeError&gt; if errors are encountered.</param>
        /// <returns>Should return true if the upgrade succeeded, false otherwise.</returns>
        public abstract bool Upgrade(out IEnumerable<ProjectUpgradeError> errors);
        #endregion
        #endregion
    }
}
