/*
 * Declares a service that compiles script code against the given referenced assemblies into an
 * assembly. On compile errors it returns null or throws ScriptCompilationException, depending on
 * the ErrorBehavior the caller passes.
 */
namespace Torrovio.Scripting.Services
{
    using System.Collections.Generic;

    using Torrovio.RaltaRix.Services;

    public interface IRuntimeScriptService
    {
        /// <summary>
        /// Creates an assembly out of the code
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="referencedAssemblies">The referenced assemblies.</param>
        /// <param name="errorBehavior">Flag indicating how to handle compile errors</param>
        /// <returns>The assembly that was created or null</returns>
        /// <exception cref="ScriptCompilationException">When there is a compile error (and ErrorBehavior is set to throw).</exception>
        IAssembly? GetScriptAssembly(string code, IEnumerable<IAssembly> referencedAssemblies, ErrorBehavior errorBehavior);
    }
}
