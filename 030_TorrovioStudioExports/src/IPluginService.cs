using System;
using System.Collections.Generic;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Registers and initializes the services plugins export, and registers the services. The plug-in's entry point,
    /// found in its assembly and made by the studio, not one of its exports (ServiceExport(false)).
    /// </summary>
    [ServiceExport(false)]
    public interface IPluginService
    {
        void RegisterExports(IEnumerable<Type> exports);

        void InitializeExports(IEnumerable<Type> exports);

        void RegisterServices();
    }
}
