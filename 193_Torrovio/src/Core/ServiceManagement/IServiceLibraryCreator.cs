using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.ServiceManagement.Models;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Core.ServiceManagement
{
    public interface IServiceLibraryCreator
    {
        ServiceLibrary CreateLibrary(string directory);
        ServiceLibrary CreateLibraryForAssembly(string assemblyName);
        ServiceLibrary CreateLibraryForAssembly(IReflectionOnlyAssembly assembly);
    }
}
