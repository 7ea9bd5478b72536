using System;
using System.Collections.Generic;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Registers and initializes the services plugins export, and registers the services.
    /// </summary>
    public interface IPluginService
    {
        void RegisterExports(IEnumerable<Type> exports);

        void InitializeExports(IEnumerable<Type> exports);

        void RegisterServices();
    }
}
