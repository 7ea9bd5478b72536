using Torrovio.Shared;

namespace Torrovio.Core.Contexts
{
    /// <summary>
    /// Adds to a runtime container the services that stand in for those of a remote (context) host.
    /// </summary>
    public interface IRemoteServiceLoader
    {
        void LoadRemoteServices(IDIContainer runtimeContainer);
    }

    /// <summary>
    /// Starts and stops the runtime that serves one context.
    /// </summary>
    public interface IContextController
    {
        void Start(string contextId);

        void Stop(string contextId);
    }
}
