using System.Reflection;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// For AssemblyLoadContext.LoadFromName - this intentionally does not work at the process level,
    /// because there is a risk that different product assemblies would be loaded each with their own version of OpenMCM.Core.
    /// The workaround is that each AssemblyLoadContext implementation would have their own implementation of load by name.
    /// </summary>
    public interface IAssemblyLoadByNameService
    {
        /// <summary>
        /// Loads the assembly.
        /// </summary>
        /// <param name="assemblyName">assembly name.</param>
        /// <returns>loaded assembly.</returns>
        Assembly Load(string assemblyName);
    }
}
