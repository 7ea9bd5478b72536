namespace Torrovio.Scripting.Services;

using System.Collections.Generic;

using Torrovio.RaltaRix.Services;

/// <summary>
/// Gets a list of assemblies referenced by the 'script project'
/// </summary>
public interface IScriptProjectReferencesService
{
    /// <summary>
    /// Gets the referenced assemblies.
    /// </summary>
    /// <returns>A list of assemblies that are used when the 'script project' is compiled.</returns>
    IEnumerable<IAssembly> GetReferencedAssemblies();
}
