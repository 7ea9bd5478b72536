using Torrovio.RaltaRix.Services;
using Torrovio.Scripting.Services;
using System;
using System.Collections.Generic;

namespace Torrovio.Scripting.Design.Services
{
    /// <summary>
    /// Defines the service for C# scripts of various kind. This service is used by tools
    /// and utilities to interact with the scripts.
    /// </summary>
    public interface IScriptService : IScriptTypeLoader
    {
        /// <summary>
        /// This event is fired when script text is changed.
        /// </summary>
        new event EventHandler<ScriptChangeEventArgs> ScriptModified;

        /// <summary>
        /// Initialize script option.
        /// </summary>
        /// <param name="scriptId">The script id.</param>
        /// <param name="code">The script text.</param>
        void InitializeScript(string scriptId, string code);

        /// <summary>
        /// Checks if the given script code is valid by compiling it.
        /// </summary>
        /// <param name="scriptId">The script id</param>
        /// <param name="code">The code to validate</param>
        /// <param name="diagnosticInfos">Output parameter containing all the diagnostic information</param>
        /// <returns>True if the code is valid, false otherwise</returns>
        bool Validate(string scriptId, string code, out IEnumerable<IDiagnosticInfo> diagnosticInfos, out bool warnings);

        /// <summary>
        /// Checks if the given script has an assembly data from compilation.
        /// </summary>
        bool HasAssemblyData(string scriptId, out bool uncommittedChanges);

        /// <summary>
        /// Checks if the given script has uncommitted code changes from compilation.
        /// </summary>
        bool HasUncommittedChanges(string scriptId);

        /// <summary>
        /// Saves the uncommitted changes.
        /// </summary>
        void CommitValidatedChanges(string scriptId);

        /// <summary>
        /// Removes uncommitted changes.
        /// </summary>
        void DiscardValidatedChanges(string scriptId);

        /// <summary>
        /// Discard script by removing compiled code and uncommitted changes.
        /// </summary>
        void DiscardScript(string scriptId);

        /// <summary>
        /// Referenced assemblies of this script.
        /// </summary>
        IEnumerable<string> GetReferencedAssemblies();
    }
}
