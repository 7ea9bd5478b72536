namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Sets up the services and views of assemblies as they are loaded.
/// </summary>
public interface IAssemblyLoadedService
{
    /// <summary>
    /// Starts watching the assemblies loaded into the application domain.
    /// </summary>
    void Start();
}
