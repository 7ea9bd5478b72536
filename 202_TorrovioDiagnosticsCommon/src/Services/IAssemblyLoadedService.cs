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

    /// <summary>
    /// Sets up the services of an assembly loaded already, as its load would, of the classes in the namespace given
    /// (the namespace of an assembly of the product whose classes now stand in the one library).
    /// </summary>
    void LoadServices(System.Reflection.Assembly assembly, string namespaceName);
}
