/*
 * Contract for wrapping assemblies, listing their resolvable references directly or recursively,
 * sorting assemblies by name into product, design or framework ones, and giving the entry
 * assembly's name.
 */
using System.Collections.Generic;
using System.Reflection;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.AssemblyServices
{
    public interface IAssemblyHelperService
    {
        IAssembly CreateWrapper(Assembly assembly);

        IEnumerable<AssemblyName> GetReferences(IAssembly assembly, bool recursive= false);

        bool IsTorrovioAssembly(IAssembly assembly);

        bool IsTorrovioAssembly(string name);

        bool IsDesignAssembly(IAssembly assembly);

        bool IsFrameworkAssembly(Assembly assembly);

        bool IsFrameworkAssembly(string name);

        string GetEntryAssemblyName();
    }
}
