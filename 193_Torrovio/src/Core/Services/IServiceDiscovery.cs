using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Core.AssemblyServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Core.Services
{
    public interface IServiceDiscovery
    {
        IEnumerable<T> GetServices<T>(string assemblyName, bool descendants = true);
        IEnumerable GetServices(string assemblyName, bool descendants, IEnumerable<Type> baseInterfaceTypes);
        IEnumerable GetServices(string assemblyName, bool descendants, IEnumerable<Type> baseInterfaceTypes, Func<Type, bool> func);
    }
}
