/*
 * Base for finalizer upgraders. Initialize rejects a null version or a null or empty path, then
 * records both. Until it runs, ProjectVersion and ProjectPath are null. Its shape matches the
 * project upgrader base, but it implements the finalizer interface.
 */
using System;

namespace Torrovio.Upgrade.Upgraders
{
    public abstract class BaseProjectFinalizerUpgrader : BaseUpgrader, IProjectFinalizerUpgrader
    {
        #region Constructors
        protected BaseProjectFinalizerUpgrader()
        {
        }
        #endregion
 
        #region Interface members
        #region IProjectFinalizerUpgrader
        /// <summary>
        /// Current project version.
        /// </summary>
        public Version ProjectVersion { get; private set; }

        public virtual void Initialize(Version version, string path)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            // ProjectPath has a protected internal setter on the shared base, which lets it be
            // assigned here.
            ProjectVersion = version;
            ProjectPath = path;
        }
        #endregion
        #endregion
    }
}
