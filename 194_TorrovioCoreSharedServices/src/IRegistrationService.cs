/*
 * Declares setup steps over an IDIContainer: startup services from arguments and options of type
 * T, required services and UI from assemblies, a plugin with an out error string, and monitor
 * services.
 */
using System.Reflection;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Services
{
    public interface IRegistrationService<T>
    {
        IDIContainer Container { get; }

        void RegisterStartupServices(string[] arguments, T options);

        void RegisterRequiredServices(params Assembly[] assemblies);

        void RegisterUI(params Assembly[] assemblies);

        bool RegisterPlugin(out string error);

        void CreateMonitorServices();
    }
}
