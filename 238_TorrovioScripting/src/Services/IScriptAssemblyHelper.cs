namespace Torrovio.Scripting.Services
{
    using System;

    using Torrovio.RaltaRix.Services;

    /// <summary>
    /// assists with getting the type for a script assembly.
    /// </summary>
    public interface IScriptAssemblyHelper
    {
        /// <summary>
        /// Gets the type of the contained in the script assemnbly
        /// </summary>
        /// <param name="scriptId">script id to get the type for</param>
        /// <param name="assembly">The assembly.</param>
        Type GetScriptType(string scriptId, IAssembly assembly);

        /// <summary>
        /// Attempts to reverse lookup a script id from the mapping.
        /// </summary>
        bool TryGetScriptIdForType(Type type, out string scriptId);
    }
}
