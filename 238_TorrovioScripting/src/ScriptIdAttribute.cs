/*
 * Declares a class-level attribute that tags a class with a script identifier. The constructor
 * rejects null, empty or whitespace identifiers with ArgumentNullException, so ScriptId is never
 * blank.
 */
using System;

namespace Torrovio.Scripting
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptIdAttribute : Attribute
    {
        #region Properties

        /// <summary>
        /// Gets the Script ID
        /// </summary>
        public string ScriptId { get; }

        #endregion Properties

        public ScriptIdAttribute(string scriptId)
        {
            if (String.IsNullOrWhiteSpace(scriptId))
            {
                throw new ArgumentNullException("scriptId");
            }
            ScriptId = scriptId;
        }
    }
}
