/*
 * Contract for reading component metadata from a file name, from a ComponentIdentity or from raw
 * file content. It covers dependencies, assembly references, type and assembly names, the external
 * flag and an optional start-at-runtime setting returned through TryGet.
 */
using RaltaRix.Design;
using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.Core.ComponentServices
{
    public interface IComponentInfoReader
    {
        IEnumerable<ComponentIdentity> GetContentDependencies(string fileContent);

        IEnumerable<ComponentIdentity> GetDependencies(string fileName);

        IEnumerable<AssemblyName> GetAssemblyReferences(string fileName);

        bool TryGetStartAtRuntime(string fileName, out bool startAtRuntime);

        string GetTypeName(string fileName);

        string GetTypeName(ComponentIdentity designCompId);

        string GetAssemblyName(string fileName);

        string GetAssemblyName(ComponentIdentity designCompId);

        bool GetIsExternal(string fileName);

        bool GetIsExternal(ComponentIdentity designComponentId);
    }
}
