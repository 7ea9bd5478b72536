/*
 * Base for upgraders that work on a single file within a project. Initialize rejects a null or
 * empty value for either argument, then stores the project path in the inherited ProjectPath and
 * the file path in FilePath. Until Initialize has run, both properties are null.
 */
using System;

namespace Torrovio.Upgrade.Upgraders
{
    public abstract class BaseFileUpgrader : BaseUpgrader, IFileUpgrader
    {
        #region Constructors
        protected BaseFileUpgrader()
        {
        }
        #endregion
 
        #region Interface members
        #region IFileUpgrader
        public string FilePath { get; private set; }

        public virtual void Initialize(string path, string filePath)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }
            ProjectPath = path;
            FilePath = filePath;
        }
        #endregion
        #endregion
    }
}
