/*
 * Base for whole-project upgraders. Initialize rejects a null version or a null or empty path,
 * then records both so that derived Upgrade methods can read ProjectVersion and ProjectPath.
 */
using System;

namespace Torrovio.Upgrade.Upgraders
{
    public abstract class BaseProjectUpgrader : BaseUpgrader, IProjectUpgrader
    {
        #region Constructors
        protected BaseProjectUpgrader() { }
        #endregion
 
        #region Interface members
        #region IProjectUpgrader
        /// <summary>
        /// Current project version.
        /// </summary>
        public Version ProjectVersion { get; private set; }

        /// <summary>
        /// This method is virtual. An override that does not call it leaves both properties null.
        /// </summary>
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
            ProjectVersion = version;
            ProjectPath = path;
        }
        #endregion
        #endregion
    }
}
