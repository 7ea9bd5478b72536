using System.Reflection;

namespace Torrovio.Core.Shared.Services;

/// <summary>
/// Interface to provide a way to load an assembly strictly by filename
/// </summary>
public interface IAssemblyLoadByNameService
{
    /// <summary>
    /// Loads the assembly strictly by filename
    /// </summary>
    /// <param name="assemblyName">name of the the assembly file</param>
    /// <returns>Assembly instance of the loaded assembly</returns>
    /// <remarks>
    /// If impementation provides versions checking for strong named assembly,
    /// those verions will be ignored and the only version attempted is the one
    /// present in the file name.
    /// </remarks>
    Assembly Load(string assemblyName);
} // end interface IAssemblyLoadByNameService
