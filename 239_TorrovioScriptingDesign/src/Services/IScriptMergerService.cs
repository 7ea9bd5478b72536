using System.Collections.Generic;

namespace Torrovio.Scripting.Design.Services
{
    /// <summary>
    /// Service for merging script methods from different code files.
    /// </summary>
    public interface IScriptMergerService
    {
        /// <summary>
        /// Merge script methods.
        /// </summary>
        /// <param name="parentCode">The parent code.</param>
        /// <param name="newCode">A new code.</param>
        /// <param name="newMethodNames">The names of new methods found after merge.</param>
        /// <returns>Merged code.</returns>
        string MergeScriptMethods(string parentCode, string newCode, out List<string> newMethodNames);
    }
}
