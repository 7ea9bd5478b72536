/*
 * Contract for testing whether an assembly is public and for collecting the public references of a
 * component file.
 */
using System.Collections.Generic;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.AssemblyServices
{
    public interface IPublicAssemblyHelperService
    {
        IEnumerable<string> GetPublicReferences(string designCompFile);

        bool IsPublicAssembly(IAssembly assembly);

        bool IsPublicAssembly(string name);
    }
}
