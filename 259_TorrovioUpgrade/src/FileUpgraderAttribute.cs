/*
 * Attribute that tags a class with one or more file extensions. The constructor rejects a null or
 * empty list and stores the values in a new list of its own.
 */
using System;
using System.Collections.Generic;
 
namespace Torrovio.Upgrade
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class FileUpgraderAttribute : Attribute
    {
        #region Constructors
        public FileUpgraderAttribute(params string[] extensions)
        {
            // A call with no arguments passes an empty array, so it is rejected here as well.
            if (extensions == null || extensions.Length == 0)
            {
                throw new ArgumentNullException("extensions");
            }
            Extensions = new List<string>(extensions);
        }
        #endregion
 
        #region Properties
        public IEnumerable<string> Extensions { get; }
        #endregion
    }
}
