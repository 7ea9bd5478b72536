namespace Torrovio.Scripting.Services
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides 'script' assemblies. Each script generally relates to a rule. The
    /// rule Id is the assembly id.
    /// </summary>
    public interface IScriptAssemblyProvider
    {
        /// <summary>
        /// Gets all script assemblies
        /// </summary>
        List<string> GetAssemblyIds();

        /// <summary>
        /// Gets the script assembly
        /// </summary>
        /// <param name="assemblyId">The Id of the assembly</param>
        byte[] GetAssemblyData(string assemblyId);
    }
}
