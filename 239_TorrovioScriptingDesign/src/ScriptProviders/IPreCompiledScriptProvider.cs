using System;
using System.Collections.Generic;

namespace Torrovio.Scripting.Design.ScriptProviders
{
    /// <summary>
    /// Defines the service for compiled C# scripts of various kind.
    /// </summary>
    public interface IPreCompiledScriptProvider
    {
        /// <summary>
        /// Checks to see if the given script id is owned by this provider
        /// </summary>
        /// <param name="scriptId">The script id</param>
        /// <returns>True if owned, false otherwise</returns>
        bool OwnsScript(string scriptId);

        /// <summary>
        /// Checks to see if the given container id is owned by this provider
        /// </summary>
        /// <param name="containerId">The container id</param>
        /// <returns>True if owned, false otherwise</returns>
        bool OwnsContainerScripts(string containerId);

        /// <summary>
        /// Gets the script type for the given script.
        /// </summary>
        /// <param name="scriptId">The script id.</param>
        /// <returns>The script type.</returns>
        Type GetScriptType(string scriptId);

        /// <summary>
        /// Gets all script types.
        /// </summary>
        /// <returns>All various scripts.</returns>
        IEnumerable<Type> GetScriptTypes();

        /// <summary>
        /// Gets all script types for the given container.
        /// </summary>
        /// <param name="containerId">The container id.</param>
        /// <returns>All various scripts for the given container</returns>
        IEnumerable<Type> GetScriptTypes(string containerId);
    }
}
