namespace Torrovio.Scripting.Services
{
    using Torrovio.RaltaRix.Services;

    /// <summary>
    /// Register a 'in-memory' assembly with the assembly resolver
    /// </summary>
    public interface IInMemoryAssemblyRegistrationService
    {
        /// <summary>
        /// Registers the assembly
        /// </summary>
        void RegisterInMemoryAssembly(string assemblyName, byte[] assemblyData);

        /// <summary>
        /// Registers the assembly
        /// </summary>
        void RegisterInMemoryAssembly(IAssembly assembly, byte[] assemblyData);

        /// <summary>
        /// Determines whether the specified assembly is in memory or not. In memory assemblies are ones that have been compiled by the
        /// script editor, the user did not supply the assembly as a separate file.
        /// </summary>
        bool IsRegistered(IAssembly assembly);

        /// <summary>
        /// Gets the bytes of the specified in memory assembly.
        /// </summary>
        byte[] GetAssemblyBytes(IAssembly assembly);
    }
}
