/*
 * Declares a progress callback type and an interface for creating an AppDomain with an instance.
 */
using System;

namespace RaltaRix.Adapters.Design
{
    public delegate void GeneratingCallback(int index, int total, string file, string name);

    public interface IAppDomainService
    {
        bool CreateDomain(string domainName, string instanceAssemblyName, string instanceTypeName, out AppDomain appDomain, out object instance);
    }
}
