/*
 * Lists every configured factory, or only those matching a module name and version.
 */
using System.Collections.Generic;

namespace RaltaRix.Adapters
{
    public interface ITargetFactoryConfigurationService
    {
        IList<ITargetFactoryConfigurationData> AllFactories { get; }
        IList<ITargetFactoryConfigurationData> SearchFactories(string moduleName, System.Version version);
    }
}
